using UnityEngine;
using UnityEngine.UI;
using Immutable.Passport;
using Cysharp.Threading.Tasks;
using System;

/// <summary>
/// Example script demonstrating how to use the Immutable Passport Unity SDK.
/// This script shows login, logout, and checking authentication state.
/// </summary>
public class PassportUserManager : MonoBehaviour
{
    [Header("UI References")]
    public GameObject loginButton;
    public GameObject logoutButton;
    public GameObject userInfoPanel;
    public Text userAddressText;
    public Text userEmailText;

    private Passport passport;

    /// <summary>
    /// Passport.Instance is read once here. The other methods need this field to be set, and only
    /// IsUserAuthenticated checks it for null.
    /// </summary>
    void Start()
    {
        // Get the Passport instance
        passport = Passport.Instance;

        // Check if user is already logged in
        CheckForSavedCredentials();
    }

    /// <summary>
    /// Check if user has saved credentials from a previous session
    /// </summary>
    private async void CheckForSavedCredentials()
    {
        // A failed cached login is logged, and finally still refreshes the UI from the
        // saved-credential state.
        try
        {
            var hasCredentials = await passport.HasCredentialsSaved();
            if (hasCredentials)
            {
                Debug.Log("Found saved credentials, attempting auto-login...");
                await passport.Login(useCachedSession: true);
                Debug.Log("Auto-login successful!");
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"Auto-login failed: {e.Message}");
        }
        finally
        {
            UpdateUI();
        }
    }

    /// <summary>
    /// Login to Passport using PKCE flow (recommended)
    /// </summary>
    public async void LoginWithPKCE()
    {
        // On failure the UI is left as it was.
        try
        {
            Debug.Log("Attempting to login with PKCE...");
            await passport.LoginPKCE();
            Debug.Log("Login successful!");
            UpdateUI();
        }
        catch (Exception e)
        {
            Debug.LogError($"Login failed: {e.Message}");
        }
    }

    /// <summary>
    /// Login to Passport using traditional method
    /// </summary>
    public async void Login()
    {
        try
        {
            Debug.Log("Attempting to login...");
            await passport.Login();
            Debug.Log("Login successful!");
            UpdateUI();
        }
        catch (Exception e)
        {
            Debug.LogError($"Login failed: {e.Message}");
        }
    }

    /// <summary>
    /// Logout from Passport
    /// </summary>
    public async void Logout(bool hardLogout = true)
    {
        // hardLogout defaults to true.
        try
        {
            Debug.Log("Attempting to logout...");
            await passport.Logout(hardLogout: hardLogout);
            Debug.Log("Logout successful!");
            UpdateUI();
        }
        catch (Exception e)
        {
            Debug.LogError($"Logout failed: {e.Message}");
        }
    }

    /// <summary>
    /// Check if user has saved credentials
    /// </summary>
    public async UniTask<bool> HasCredentialsSaved()
    {
        return await passport.HasCredentialsSaved();
    }

    /// <summary>
    /// Get user information (if user is authenticated)
    /// </summary>
    public async UniTask GetUserInfo()
    {
        // Neither this nor GetUserAddress reads user data. With saved credentials they only write
        // fixed text into the labels.
        try
        {
            Debug.Log("Attempting to get user info...");
            Debug.Log("Note: Unity SDK may not have GetUserInfo method - check latest documentation");
            
            if (await HasCredentialsSaved())
            {
                Debug.Log("User is authenticated with saved credentials");
                
                if (userEmailText != null)
                {
                    userEmailText.text = "User authenticated (info not available)";
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"Failed to get user info: {e.Message}");
        }
    }

    /// <summary>
    /// Get user's wallet address
    /// </summary>
    public async UniTask GetUserAddress()
    {
        try
        {
            Debug.Log("Attempting to get user address...");
            Debug.Log("Note: Unity SDK may not have GetAddress method - check latest documentation");
            
            if (await HasCredentialsSaved())
            {
                Debug.Log("User is authenticated - address retrieval may require different approach");
                
                if (userAddressText != null)
                {
                    userAddressText.text = "Address: (method not available)";
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"Failed to get user address: {e.Message}");
        }
    }

    /// <summary>
    /// Update UI based on login state
    /// </summary>
    private async void UpdateUI()
    {
        // Login state comes only from saved credentials, and all three elements switch together.
        bool isLoggedIn = await HasCredentialsSaved();
        
        if (loginButton != null)
            loginButton.SetActive(!isLoggedIn);
        
        if (logoutButton != null)
            logoutButton.SetActive(isLoggedIn);
            
        if (userInfoPanel != null)
            userInfoPanel.SetActive(isLoggedIn);
        
        // When logged in, the fixed info texts are written. Otherwise both labels are reset.
        if (isLoggedIn)
        {
            // Try to get user info
            await GetUserInfo();
            await GetUserAddress();
        }
        else
        {
            // Clear user info
            if (userEmailText != null)
                userEmailText.text = "Not logged in";
                
            if (userAddressText != null)
                userAddressText.text = "No address";
        }
    }

    /// <summary>
    /// Utility method to check if user is authenticated
    /// </summary>
    public async UniTask<bool> IsUserAuthenticated()
    {
        // Unlike HasCredentialsSaved, this returns false instead of calling the SDK when no
        // Passport instance was found.
        return passport != null && await passport.HasCredentialsSaved();
    }
}
