/*
 * Fetches a wallet's ERC-20 token balances on the BSC chain from the Moralis deep-index REST
 * endpoint and reduces them to a whole-number CHMB balance. Both fetch methods build the same URL,
 * send the API key header, wait for the UnityWebRequest to finish, then wrap the returned JSON
 * array in an object so JsonUtility can fill TokenBalanceArrayWrapper. GetCHMBWalletBalance calls
 * the static fetch, picks the CHMB entry and stores the result in a static cache that holds one
 * wallet address.
 */
using System;
using System.Threading.Tasks;
using Immutable.Passport;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// JsonUtility matches these public fields to JSON keys by exact name, which is why they keep the
/// API's snake_case; keys missing from the response leave fields at their defaults.
/// </summary>
[System.Serializable]
public class TokenBalance
{
    public string token_address;
    public string symbol;
    public string name;
    public string balance;
    public int decimals;
    public string balance_formatted;
    public bool possible_spam;
    public bool verified_contract;
    public float usd_price;
    public float usd_price_24hr_percent_change;
    public float usd_price_24hr_usd_change;
    public float usd_value;
    public float usd_value_24hr_usd_change;
    public float native_token;
    public float portfolio_percentage;
}
[System.Serializable]
public class TokenBalanceArrayWrapper
{
    public TokenBalance[] items;
}

public class MoralisAPI:MonoBehaviour
{
    private const string MORALIS_API_KEY = "YOUR_MORALIS_API_KEY";
    private const string MORALIS_BASE_URL = "https://deep-index.moralis.io/api/v2.2/";

    /// <summary>
    /// Shared by every caller, this holds only the most recent wallet's balance, and a value of 0
    /// counts as empty, so a zero balance is fetched again on every call.
    /// </summary>
    private static float chmbCache = 0;
    private static string chmbCacheWallet;

    public static async Task<TokenBalance[]> GetBSCTokenBalance(string walletAddress)
    {
        // A null or empty address returns null without sending a request, the same null that
        // signals a failed request or bad JSON.
        if (walletAddress.IsNullOrDefault() || walletAddress == "")
        {
            return null;
        }

        string url = $"{MORALIS_BASE_URL}{walletAddress}/erc20?chain=bsc";

        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            request.SetRequestHeader("accept", "application/json");
            request.SetRequestHeader("X-API-Key", MORALIS_API_KEY);

            var operation = request.SendWebRequest();

            // Yields between checks of isDone, so the awaiting caller is suspended rather than
            // blocked while the request runs.
            while (!operation.isDone)
            {
                await Task.Yield();
            }

            // Connection, protocol and HTTP error statuses all end here, logging the error and
            // returning null.
            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.Log($"Error fetching token balance: {request.error}");
                return null;
            }

            string jsonResponse = request.downloadHandler.text;
            
            Debug.Log(("Raw Response: " + jsonResponse));

            // The API returns an array directly, so we need to wrap it
            string wrappedJson = "{\"items\":" + jsonResponse + "}";
            
            try
            {
                // The wrapper's field is named items to match the key added in the wrapped string
                // above.
                var wrapper = JsonUtility.FromJson<TokenBalanceArrayWrapper>(wrappedJson);
                return wrapper.items;
            }
            catch (System.Exception e)
            {
                Debug.LogError($"Error parsing JSON response: {e.Message}");
                return null;
            }
        }
    }

    /// <summary>
    /// Sends the same request as GetBSCTokenBalance, but as an instance method that also logs the
    /// status code and response body on failure; it neither reads nor writes the CHMB cache.
    /// </summary>
    public async Task<TokenBalance[]> GetBSCTokenBalanceAlternative(string walletAddress)
    {
        if (walletAddress.IsNullOrDefault() || walletAddress == "")
        {
            return null;
        }
        
        string url = $"{MORALIS_BASE_URL}{walletAddress}/erc20?chain=bsc";
        
        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            request.SetRequestHeader("accept", "application/json");
            request.SetRequestHeader("X-API-Key", MORALIS_API_KEY);
            
            var operation = request.SendWebRequest();

            while (!operation.isDone)
            {
                await Task.Yield();
            }
            
            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError($"Error fetching token balance: {request.error}");
                Debug.LogError($"Response Code: {request.responseCode}");
                Debug.LogError($"Response: {request.downloadHandler.text}");
                return null;
            }

            string jsonResponse = request.downloadHandler.text;
            
            Debug.Log(("Raw Response: " + jsonResponse));

            // The API returns an array directly, so we need to wrap it
            string wrappedJson = "{\"items\":" + jsonResponse + "}";
            
            try
            {
                var wrapper = JsonUtility.FromJson<TokenBalanceArrayWrapper>(wrappedJson);
                return wrapper.items;
            }
            catch (System.Exception e)
            {
                Debug.LogError($"Error parsing JSON response: {e.Message}");
                return null;
            }
        }
    }

    public static async Task<float> GetCHMBWalletBalance(string walletAddress)
    {
        // The cache holds the last wallet's balance, so it is served only for that same wallet.
        if (chmbCache > 0 && chmbCacheWallet == walletAddress)
        {
            return chmbCache;
        }

        var tokenBalances = await GetBSCTokenBalance(walletAddress);
        
        // A failed fetch returns 0 before the cache is written, so the previously cached wallet
        // and value stay in place.
        if (tokenBalances.IsNullOrDefault()) return 0;

        var chmbTokenBalance = 0f;

        if (tokenBalances != null && tokenBalances.Length > 0)
        {
            Debug.Log($"Found {tokenBalances.Length} tokens");
            foreach (var token in tokenBalances)
            {
                // If several entries have the CHMB symbol, the last one in the array wins, because
                // each match overwrites the value.
                if (token.symbol == "CHMB")
                {
                    // Scales the raw integer string by 10^18 whatever the decimals field says,
                    // e.g. "2500000000000000000000" becomes 2500; a float keeps only about seven
                    // significant digits.
                    chmbTokenBalance = float.Parse(token.balance) / 1000000000000000000;
                    Debug.Log($"Token: {token.symbol} ({token.name})");
                    Debug.Log($"Balance: {token.balance}");
                    Debug.Log($"USD Value: ${token.usd_value:F2}");
                    Debug.Log("---");
                }
            }
        }
        else
        {
            Debug.Log("No tokens found or error occurred");
        }


        // Truncates toward zero before caching and returning, so 2500.9 gives 2500 and any balance
        // under 1 gives 0, which the cache check treats as not cached.
        chmbCache = (int)chmbTokenBalance;
        chmbCacheWallet = walletAddress;
        return (int)chmbTokenBalance;
    }
}
