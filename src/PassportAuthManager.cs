/*
 * Keeps one persistent object that listens for deep links and starts a Passport PKCE login on
 * request, ignoring a second request while one is pending. Deep links are only logged, whether
 * they arrive while the app is running or launched it.
 */
using System;
using System.Threading.Tasks;
using Immutable.Passport;
using UnityEngine;

public class PassportAuthManager : MonoBehaviour
{
    public static PassportAuthManager I { get; private set; }

    public Passport passport;

    private bool loginInProgress;

    void Awake()
    {
        // Returning early keeps a duplicate from subscribing to deepLinkActivated.
        if (I != null) { Destroy(gameObject); return; }
        I = this;
        DontDestroyOnLoad(gameObject);

        // Receive deep links from Unity (Universal/App Links on iOS/Android)
        Application.deepLinkActivated += OnDeepLink;
    }

    async void Start()
    {
        // Cold-start deep link (launched by tapping jellyjump://authcallback)
        if (!string.IsNullOrEmpty(Application.absoluteURL))
            OnDeepLink(Application.absoluteURL);
    }

    void OnDestroy()
    {
        Application.deepLinkActivated -= OnDeepLink;
    }

    private void OnDeepLink(string url)
    {
        Debug.Log($"[PassportAuth] Deep link: {url}");
    }

    public async Task LoginAsync()
    {
        // Exceptions are logged and not rethrown, so a caller's await completes normally even when
        // login fails; the finally block clears the guard in every case.
        if (loginInProgress) return;
        loginInProgress = true;
        try
        {
            Debug.Log("[PassportAuth] Calling LoginPKCE...");
            await passport.LoginPKCE();
            Debug.Log("[PassportAuth] LoginPKCE completed");
        }
        catch (Exception e)
        {
            Debug.LogError("[PassportAuth] Login failed: " + e);
        }
        finally { loginInProgress = false; }
    }
}
