/*
 * Reads a wallet's token balance with a JSON-RPC eth_call to a fixed endpoint and contract, then
 * logs it. CheckBalance starts the coroutine, which builds the call data from the address, posts
 * the request and waits for the reply. It then parses the hex result as a big integer and scales
 * it down by 10^18 before logging. Failures are logged as errors, and a successful reply with no
 * result logs nothing.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using System.Text;
using System;
using System.Numerics;
using Newtonsoft.Json;


public class TokenBalanceCoroutine : MonoBehaviour
{
    private const string BSC_RPC = "https://bsc-dataseed.binance.org/";

    

    public void CheckBalance(string walletAddress)
    {
        StartCoroutine(GetTokenBalance(walletAddress));
    }

    IEnumerator GetTokenBalance(string walletAddress)
    {
        string methodId = "0x70a08231";
        // The first two characters are dropped as the 0x prefix and the rest is left-padded with
        // zeros to 64 hex digits; an address shorter than two characters makes Substring throw.
        string paddedAddress = walletAddress.Substring(2).PadLeft(64, '0');
        string data = methodId + paddedAddress;

        var jsonRpcRequest = new
        {
            jsonrpc = "2.0",
            method = "eth_call",
            @params = new object[]
            {
                new
                {
                    to = "0x5492Ef6aEebA1A3896357359eF039a8B11621b45",
                    data = data
                },
                "latest"
            },
            id = 1
        };

        // The @ only escapes the C# keyword, so the JSON property is written as "params".
        string json = JsonConvert.SerializeObject(jsonRpcRequest);

        byte[] jsonToSend = new UTF8Encoding().GetBytes(json);
        using (UnityWebRequest request = new UnityWebRequest(BSC_RPC, "POST"))
        {
            request.uploadHandler = new UploadHandlerRaw(jsonToSend);
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Content-Type", "application/json");

            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                // JsonUtility fills only the fields declared in JsonRpcResponse.
                JsonRpcResponse response = JsonUtility.FromJson<JsonRpcResponse>(request.downloadHandler.text);



                if (!string.IsNullOrEmpty(response.result))
                {
                    BigInteger balance = BigInteger.Parse(response.result.Replace("0x", ""), System.Globalization.NumberStyles.HexNumber);

                    // A raw value of 2500000000000000000 becomes 2.5; the conversion to double
                    // keeps only about 15 to 17 significant digits.
                    double value = (double)balance / Math.Pow(10, 18);

                    Debug.Log(string.Format("CHMB Balance: {0}", value));
                }
            }
            else
            {
                // Covers connection failures and HTTP error statuses alike.
                Debug.LogError("Request failed: " + request.error);
            }
        }
    }

    [System.Serializable]
    public class JsonRpcResponse
    {
        public string jsonrpc;
        public int id;
        public string result;
    }
}
