// Stand-in for the Immutable Passport SDK (a sign-in service): one stand-in user (env PASSPORT_USER_ID, PASSPORT_WALLET); login always succeeds; Instance is set as soon as Init is called; answers arrive on a later frame.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Immutable.Passport
{
    public class Passport
    {
        public static Passport Instance { get; private set; }
        static bool credentialsSaved;
        bool loggedIn;

        static string UserId => Environment.GetEnvironmentVariable("PASSPORT_USER_ID") is string s && s != "" ? s : "passport-user-1";
        static string Wallet => Environment.GetEnvironmentVariable("PASSPORT_WALLET") is string s && s != "" ? s : "0x5e5e5e5e5e5e5e5e5e5e5e5e5e5e5e5e5e5e5e5e";

        public static UniTask<Passport> Init(string clientId, string environment, string redirectUri = null, string logoutRedirectUri = null,
            int engineStartupTimeoutMs = 60000, object windowsWebBrowserClient = null)
        {
            Debug.Log($"[Passport stand-in] Init {environment}");
            var passport = Instance ??= new Passport();
            return new UniTask<Passport>(Later(() => passport));
        }

        /// <summary>Stand-in only: forgets the saved credentials and the instance.</summary>
        public static void ResetStandIn() { credentialsSaved = false; Instance = null; }

        public UniTask LoginPKCE() => new UniTask(Later(() => SignIn(true)));

        /// <summary>With useCachedSession, false when no credentials are saved; otherwise the stand-in user signs in.</summary>
        public UniTask<bool> Login(bool useCachedSession = false) => new UniTask<bool>(Later(() => SignIn(!useCachedSession || credentialsSaved)));

        public UniTask Logout(bool hardLogout = true) => new UniTask(Later(() => loggedIn = credentialsSaved = false));

        public UniTask<bool> HasCredentialsSaved() => new UniTask<bool>(Later(() => credentialsSaved));

        public UniTask<string> GetPassportId() => new UniTask<string>(Later(() => User(UserId)));

        public UniTask<List<string>> GetLinkedAddresses() => new UniTask<List<string>>(Later(() => User(new List<string> { Wallet })));

        bool SignIn(bool ok)
        {
            if (ok) loggedIn = credentialsSaved = true;
            Debug.Log($"[Passport stand-in] login {(ok ? "succeeded" : "found no saved session")}");
            return ok;
        }

        T User<T>(T value) => loggedIn ? value : throw new InvalidOperationException("Passport: no user is logged in");

        static Task<T> Later<T>(Func<T> answer)
        {
            var tcs = new TaskCompletionSource<T>();
            PlayerLoop.Post(() => { try { tcs.SetResult(answer()); } catch (Exception e) { tcs.SetException(e); } });
            return tcs.Task;
        }
    }
}
