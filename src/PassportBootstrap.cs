/*
 * Creates one persistent object that initializes the Passport SDK at startup and exposes the
 * result through a static property. Start validates the three configured strings, awaits
 * Passport.Init in the production environment, logs any failure instead of throwing, and then logs
 * deep links.
 */
using System;
using UnityEngine;
using Immutable.Passport;

public class PassportBootstrap : MonoBehaviour
{
    public static PassportBootstrap I { get; private set; }
    public static Immutable.Passport.Passport Passport { get; private set; }

    [SerializeField] private string clientId = "YOUR_PASSPORT_CLIENT_ID";
    [SerializeField] private string redirectUri = "jellyjump://authcallback";
    [SerializeField] private string logoutRedirectUri = "jellyjump://logout";

    void Awake()
    {
        if (I != null) { Destroy(gameObject); return; }
        I = this;
        DontDestroyOnLoad(gameObject);
    }

    async void Start()
    {
        try
        {
            // An empty or whitespace value throws into the catch below, so Init is never called
            // and the Passport property stays unset.
            if (string.IsNullOrWhiteSpace(clientId)) throw new Exception("clientId is empty");
            if (string.IsNullOrWhiteSpace(redirectUri)) throw new Exception("redirectUri is empty");
            if (string.IsNullOrWhiteSpace(logoutRedirectUri)) throw new Exception("logoutRedirectUri is empty");

            Debug.Log($"[PassportBootstrap] Init with env=production, redirect={redirectUri}");
            Passport = await Immutable.Passport.Passport.Init(clientId, "production", redirectUri, logoutRedirectUri);
            Debug.Log("[PassportBootstrap] Init OK");
        }
        catch (Exception ex)
        {
            Debug.LogError($"[PassportBootstrap] Failed to initialize Passport: {ex}\n{ex.StackTrace}");
        }

        // Log deep links received while the app is running
        if (!string.IsNullOrEmpty(Application.absoluteURL))
            Debug.Log($"[PassportBootstrap] absoluteURL on start: {Application.absoluteURL}");

        // This subscription is made whether or not Init succeeded.
        Application.deepLinkActivated += (url) =>
        {
            Debug.Log($"[PassportBootstrap] deepLinkActivated: {url}");
        };
    }

    /// <summary>
    /// Returns null until Init has finished, and stays null if Init failed.
    /// </summary>
    public static Immutable.Passport.Passport GetPassport()
    {
        return Passport;
    }
}
