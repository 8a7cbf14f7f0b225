/*
 * Declares serializable shapes for a Moralis NFT list response and for NFT metadata, plus an
 * awaitable wrapper around UnityWebRequest. NFTData keeps metadata and normalized_metadata as raw
 * strings rather than nested objects.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Immutable.Passport;
using UnityEngine;
using UnityEngine.Networking;

#region Data Classes

/// <summary>
/// Field names mirror the response keys for JsonUtility; the NFT entries are read from the result
/// array.
/// </summary>
[Serializable]
public class MoralisNFTResponse
{
    public List<NFTData> result;
    public string cursor;
    public int page;
    public int page_size;
    public string status;
}

[Serializable]
public class NFTData
{
    public string token_address;
    public string token_id;
    public string owner_of;
    public string token_hash;
    public string amount;
    public string contract_type;
    public string name;
    public string symbol;
    public string token_uri;
    public string metadata;
    public string normalized_metadata;
    public string minter_address;
}



#endregion
[Serializable] public class NFTMetadata
{
    public string name;
    public string description;
    public string image;
    public List<NFTAttribute> attributes;
}

[Serializable] public class NFTAttribute
{
    public string trait_type;
    public string value;
    public string display_type;
}
public static class UnityWebRequestExtensions
{
    /// <summary>
    /// Polls isDone with Task.Yield, like the loops in MoralisAPI, and returns the same request, so
    /// the caller still checks its result and disposes it.
    /// </summary>
    public static async Task<UnityWebRequest> SendWebRequestAsync(this UnityWebRequest request)
    {
        var operation = request.SendWebRequest();
        while (!operation.isDone)
        {
            await Task.Yield();
        }
        return request;
    }
}
