/*
 * Controls a popup that logs the player in to Passport, either through PKCE or through a Login
 * call without the cached session, and that also logs the player out and shows the result. Start
 * wires the buttons, begins an unawaited check that resumes any saved session, and hides the
 * panel. Each action follows the same path: SetLoadingState disables the action buttons,
 * UpdateStatus writes the text and the log, the Passport call is awaited, UpdateLoginState swaps
 * the logged-in and logged-out groups, and on success the panel closes after a short pause. Show
 * and hide use scale coroutines that cancel each other.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Immutable.Passport;
using Cysharp.Threading.Tasks;

/// <summary>
/// A popup UI controller that handles Immutable Passport login, logout, and status display.
/// </summary>
public class PassportLoginPopup : MonoBehaviour
{
    [Header("UI Components")]
    [SerializeField] private GameObject popupPanel;
    [SerializeField] private Button pkceLoginButton;
    [SerializeField] private Button deviceCodeLoginButton;
    [SerializeField] private Button closeButton;
    [SerializeField] private Button logoutButton;
    [SerializeField] private Text statusText;
    [SerializeField] private Text userStatusText;
    [SerializeField] private GameObject loadingSpinner;
    [SerializeField] private GameObject loginButtonsGroup;
    [SerializeField] private GameObject loggedInGroup;
    
    [Header("Animation Settings")]
    [SerializeField] private float animationDuration = 0.3f;
    
    private Passport passport;
    /// <summary>
    /// Guards both login methods against overlapping attempts; logout does not check it.
    /// </summary>
    private bool isLoggingIn = false;
    
    /// <summary>
    /// CheckInitialLoginState returns at its first await, so the panel is hidden in the same frame
    /// while the credential check continues.
    /// </summary>
    void Start()
    {
        // Get Passport instance
        passport = Passport.Instance;
        
        // Setup button listeners
        SetupButtons();
        
        // Check initial login state
        CheckInitialLoginState();
        
        // Hide popup initially
        if (popupPanel != null)
        {
            popupPanel.SetActive(false);
        }
    }
    
    private void SetupButtons()
    {
        if (pkceLoginButton != null)
            pkceLoginButton.onClick.AddListener(() => LoginWithPKCE());
            
        if (deviceCodeLoginButton != null)
            deviceCodeLoginButton.onClick.AddListener(() => LoginWithDeviceCode());
            
        if (closeButton != null)
            closeButton.onClick.AddListener(() => HidePopup());
            
        if (logoutButton != null)
            logoutButton.onClick.AddListener(() => LogoutUser());
    }
    
    /// <summary>
    /// A null passport is treated as logged out without raising an exception. If the cached login
    /// throws, the catch resets the UI to logged out.
    /// </summary>
    private async void CheckInitialLoginState()
    {
        try
        {
            // Check if user has saved credentials
            if (passport != null && await passport.HasCredentialsSaved())
            {
                UpdateStatus("Checking saved login...");
                await passport.Login(useCachedSession: true);
                UpdateLoginState(true);
                UpdateStatus("Logged in automatically");
            }
            else
            {
                UpdateLoginState(false);
                UpdateStatus("Ready to login");
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"Auto-login failed: {e.Message}");
            UpdateLoginState(false);
            UpdateStatus("Auto-login failed");
        }
    }
    
    /// <summary>
    /// Shows the login popup with smooth animation
    /// </summary>
    public void ShowPopup()
    {
        if (popupPanel != null)
        {
            popupPanel.SetActive(true);
            // Stopping running coroutines first lets a show interrupt a hide in progress, and the
            // reverse, so the two never animate the scale at once.
            StopAllCoroutines();
            StartCoroutine(AnimatePopupIn());
        }
    }
    
    /// <summary>
    /// Hides the login popup with smooth animation
    /// </summary>
    public void HidePopup()
    {
        if (popupPanel != null)
        {
            StopAllCoroutines();
            // There is no check for an already hidden panel; AnimatePopupOut deactivates the panel
            // when it finishes.
            StartCoroutine(AnimatePopupOut());
        }
    }
    
    private IEnumerator AnimatePopupIn()
    {
        if (popupPanel == null)
            yield break;
            
        // Start from zero scale
        popupPanel.transform.localScale = Vector3.zero;
        
        float elapsedTime = 0f;
        // With the default 0.3 s duration, at 0.15 s t is 0.5 and the eased value is 1 - 0.5^3 =
        // 0.875, so most of the growth happens early. A duration of zero or less skips the loop
        // and snaps straight to full size.
        while (elapsedTime < animationDuration)
        {
            float t = elapsedTime / animationDuration;
            float easedT = 1f - Mathf.Pow(1f - t, 3f); // Cubic ease out
            popupPanel.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, easedT);
            elapsedTime += Time.deltaTime;
            yield return null;
        }
        
        // The last frame's t is below 1, so the scale is set to exactly one after the loop.
        popupPanel.transform.localScale = Vector3.one;
    }
    
    private IEnumerator AnimatePopupOut()
    {
        if (popupPanel == null)
            yield break;
            
        float elapsedTime = 0f;
        // Starting from the current scale lets a hide that interrupts AnimatePopupIn shrink from
        // wherever the panel had reached.
        Vector3 startScale = popupPanel.transform.localScale;
        
        while (elapsedTime < animationDuration)
        {
            float t = elapsedTime / animationDuration;
            // At t = 0.5 this gives 0.125, so the panel shrinks slowly at first and quickly at the
            // end.
            float easedT = Mathf.Pow(t, 3f); // Cubic ease in
            popupPanel.transform.localScale = Vector3.Lerp(startScale, Vector3.zero, easedT);
            elapsedTime += Time.deltaTime;
            yield return null;
        }
        
        popupPanel.transform.localScale = Vector3.zero;
        // Deactivation happens only after the scale reaches zero; a ShowPopup in the meantime
        // stops this coroutine before it gets here.
        popupPanel.SetActive(false);
    }
    
    private async void LoginWithPKCE()
    {
        if (isLoggingIn) return;
        
        try
        {
            // The guard is set inside try so that the finally block always clears it.
            isLoggingIn = true;
            SetLoadingState(true);
            UpdateStatus("Logging in with PKCE...");
            
            await passport.LoginPKCE();
            
            UpdateLoginState(true);
            UpdateStatus("Login successful!");
            
            // Hide popup after successful login
            await UniTask.Delay(1500);
            // The finally block runs only after this delay and the start of the hide, so the
            // spinner stays up and the buttons stay disabled through the 1.5 s pause.
            HidePopup();
        }
        catch (Exception e)
        {
            Debug.LogError($"PKCE Login failed: {e.Message}");
            UpdateStatus($"Login failed: {e.Message}");
            // On failure the error message is shown, the UI returns to the logged-out group and
            // the popup stays open.
            UpdateLoginState(false);
        }
        finally
        {
            isLoggingIn = false;
            SetLoadingState(false);
        }
    }
    
    private async void LoginWithDeviceCode()
    {
        if (isLoggingIn) return;
        
        try
        {
            isLoggingIn = true;
            SetLoadingState(true);
            UpdateStatus("Opening browser for login...");
            
            // Unlike the cached check at startup, this call does not reuse a saved session.
            await passport.Login(useCachedSession: false);
            
            UpdateLoginState(true);
            UpdateStatus("Login successful!");
            
            // Hide popup after successful login
            await UniTask.Delay(1500);
            HidePopup();
        }
        catch (Exception e)
        {
            Debug.LogError($"Device Code Login failed: {e.Message}");
            UpdateStatus($"Login failed: {e.Message}");
            UpdateLoginState(false);
        }
        finally
        {
            isLoggingIn = false;
            SetLoadingState(false);
        }
    }
    
    /// <summary>
    /// On failure the login state is left unchanged, and only the status text reports the error.
    /// </summary>
    private async void LogoutUser()
    {
        try
        {
            SetLoadingState(true);
            UpdateStatus("Logging out...");
            
            await passport.Logout(hardLogout: true);
            
            UpdateLoginState(false);
            UpdateStatus("Logged out successfully");
            
            // Close popup after logout
            await UniTask.Delay(1000);
            HidePopup();
        }
        catch (Exception e)
        {
            Debug.LogError($"Logout failed: {e.Message}");
            UpdateStatus($"Logout failed: {e.Message}");
        }
        finally
        {
            SetLoadingState(false);
        }
    }
    
    private void UpdateLoginState(bool isLoggedIn)
    {
        // Update UI based on login state
        if (loginButtonsGroup != null)
            loginButtonsGroup.SetActive(!isLoggedIn);
            
        if (loggedInGroup != null)
            loggedInGroup.SetActive(isLoggedIn);
            
        if (userStatusText != null)
            userStatusText.text = isLoggedIn ? "✓ Logged into Passport" : "Not logged in";
    }
    
    /// <summary>
    /// closeButton is not touched here, so the popup can still be closed while a request is
    /// pending.
    /// </summary>
    private void SetLoadingState(bool isLoading)
    {
        // Update loading spinner
        if (loadingSpinner != null)
            loadingSpinner.SetActive(isLoading);
            
        // Disable buttons during loading
        if (pkceLoginButton != null)
            pkceLoginButton.interactable = !isLoading;
            
        if (deviceCodeLoginButton != null)
            deviceCodeLoginButton.interactable = !isLoading;
            
        if (logoutButton != null)
            logoutButton.interactable = !isLoading;
    }
    
    private void UpdateStatus(string message)
    {
        if (statusText != null)
            statusText.text = message;
            
        // The message is logged even when statusText is missing.
        Debug.Log($"Passport Status: {message}");
    }
    
    /// <summary>
    /// Utility method to check if user is currently logged in
    /// </summary>
    public async UniTask<bool> IsUserLoggedIn()
    {
        // This only reports whether credentials are stored, not whether a session is live. It
        // returns false when no Passport instance was found at Start.
        return passport != null && await passport.HasCredentialsSaved();
    }
    
    /// <summary>
    /// Utility method to toggle popup visibility
    /// </summary>
    public void TogglePopup()
    {
        if (popupPanel != null)
        {
            // activeInHierarchy is false when a parent is inactive, so in that case this calls
            // ShowPopup even if the panel itself is active.
            if (popupPanel.activeInHierarchy)
                HidePopup();
            else
                ShowPopup();
        }
    }
}
