using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The LinkNFT popup's gallery and the loader of NFT images. A plain class, since RankManager
/// also creates its own; coroutines run on the kept UIManager. The popup's "Content" holds an
/// inactive "NFTItem" template: a Button with an "NFTImage" Image and an inactive "Selected" child.
/// </summary>
public class NFTGalleryManager
{
    public static NFTGalleryManager Instance = new NFTGalleryManager();

    // The same web3 API and key as MoralisAPI.
    private const string MORALIS_API_KEY = "YOUR_MORALIS_API_KEY";
    private const string MORALIS_BASE_URL = "https://deep-index.moralis.io/api/v2.2/";
    private const int MAX_PAGES = 10;

    /// <summary>
    /// Lists the wallet's NFTs in the gallery, one item each. A tap marks that item only as
    /// "Selected", which RankManager's LinkButton reads. No wallet empties the gallery. The
    /// refresh button is disabled meanwhile when the player asked for it.
    /// </summary>
    public async Task RefreshNFTs(string wallet, bool playerAsked = true)
    {
        Button refreshButton = UIManager.Instance && UIManager.Instance.LinkNFTPopup ?
            GameTools.GetComponentByName<Button>(UIManager.Instance.LinkNFTPopup, "RefreshButton") : null;
        if (playerAsked && refreshButton) refreshButton.interactable = false;

        List<NFTData> nfts = null;
        try { nfts = await GetWalletNFTs(wallet); }
        catch (Exception e) { Debug.Log("Error fetching NFTs: " + e.Message); }

        if (playerAsked && refreshButton) refreshButton.interactable = true;
        if (nfts != null && UIManager.Instance && UIManager.Instance.LinkNFTPopup) FillGallery(nfts);
    }

    private static async Task<List<NFTData>> GetWalletNFTs(string wallet)
    {
        List<NFTData> nfts = new List<NFTData>();
        if (string.IsNullOrEmpty(wallet)) return nfts;

        string cursor = "";
        for (int page = 0; page < MAX_PAGES; page++)
        {
            string url = $"{MORALIS_BASE_URL}{wallet}/nft?chain=bsc&format=decimal" + (cursor != "" ? "&cursor=" + Uri.EscapeDataString(cursor) : "");
            using (UnityWebRequest request = UnityWebRequest.Get(url))
            {
                request.SetRequestHeader("accept", "application/json");
                request.SetRequestHeader("X-API-Key", MORALIS_API_KEY);
                await request.SendWebRequestAsync();

                // A failed request leaves the gallery as it was.
                if (request.result != UnityWebRequest.Result.Success)
                {
                    Debug.Log($"Error fetching NFTs: {request.error}");
                    return null;
                }
                MoralisNFTResponse response = JsonUtility.FromJson<MoralisNFTResponse>(request.downloadHandler.text);
                if (response.result != null) nfts.AddRange(response.result);
                cursor = response.cursor ?? "";
            }
            if (cursor == "") break;
        }
        return nfts;
    }

    private void FillGallery(List<NFTData> nfts)
    {
        RectTransform content = GameTools.GetComponentByName<RectTransform>(UIManager.Instance.LinkNFTPopup, "Content");
        Transform template = content ? content.Find("NFTItem") : null;
        if (!template)
        {
            Debug.Log("LinkNFT popup has no NFTItem template");
            return;
        }

        foreach (Transform old in content)
        {
            if (old == template) continue;
            old.gameObject.SetActive(false);
            UnityEngine.Object.Destroy(old.gameObject);
        }

        foreach (NFTData nft in nfts)
        {
            NFTMetadata metadata = string.IsNullOrEmpty(nft.metadata) ? null : JsonUtility.FromJson<NFTMetadata>(nft.metadata);
            if (metadata == null) metadata = new NFTMetadata();

            GameObject item = UnityEngine.Object.Instantiate(template.gameObject, content);
            item.SetActive(true);
            _Data data = item.GetComponent<_Data>();
            if (!data) data = item.AddComponent<_Data>();
            data.ID = nft.token_id;
            // [image, shiny label, size, chest flag], as the LinkButton reads them.
            data.OtherData = new string[] {
                metadata.image ?? "", Attribute(metadata, "Shiny"), Attribute(metadata, "Size"),
                (Attribute(metadata, "Chest").ToLower() == "true").ToString().ToLower()
            };

            GameTools.GetComponentByName<RectTransform>(item, "Selected").gameObject.SetActive(false);
            UIManager.Instance.OnClick(item.GetComponent<Button>(), delegate
            {
                foreach (Transform other in content)
                {
                    RectTransform selected = GameTools.GetComponentByName<RectTransform>(other.gameObject, "Selected");
                    if (selected) selected.gameObject.SetActive(other == item.transform);
                }
            });

            UIManager.Instance.StartCoroutine(
                LoadNFTImage(metadata.image, GameTools.GetComponentByName<Image>(item, "NFTImage"), null, false, false, "", true, false)
            );
        }
    }

    private static string Attribute(NFTMetadata metadata, string traitType)
    {
        if (metadata.attributes != null)
            foreach (NFTAttribute attribute in metadata.attributes)
                if (string.Equals(attribute.trait_type, traitType, StringComparison.OrdinalIgnoreCase))
                    return attribute.value ?? "";
        return "";
    }

    /// <summary>
    /// Loads the image at url and shows it in image and/or spriteRenderer. linkedNFT keeps it as
    /// RankManager's LinkedNFTSprite (shown on the profile chumbi of Profile and Home);
    /// leaderboard keeps it in LeaderboardLinkedNFTs under leaderboardID. A failure is logged.
    /// </summary>
    public IEnumerator LoadNFTImage(string url, Image image, SpriteRenderer spriteRenderer, bool linkedNFT,
        bool leaderboard, string leaderboardID, bool preserveAspect, bool fadeIn)
    {
        Task<Sprite> load = LoadNFTImageAsync(url);
        yield return new WaitUntil(() => load.IsCompleted);
        if (load.IsFaulted)
        {
            Debug.Log("NFT image load failed: " + load.Exception.GetBaseException().Message);
            yield break;
        }
        Sprite sprite = load.Result;

        if (image)
        {
            image.sprite = sprite;
            image.preserveAspect = preserveAspect;
            if (fadeIn) GameTools.FadeIn(image.gameObject, 0.4f);
        }
        if (spriteRenderer) spriteRenderer.sprite = sprite;
        if (leaderboard) RankManager.Instance.LeaderboardLinkedNFTs[leaderboardID] = sprite;
        if (linkedNFT)
        {
            RankManager.Instance.LinkedNFTSprite = sprite;
            // LinkedNFTUpdateAsync may have run before the sprite was here, so it is shown now.
            string scene = SceneManager.GetActiveScene().name;
            SpriteRenderer pdpSprite = (scene == "Profile" || scene == "Home") && UIManager.Instance.UI ?
                GameTools.GetComponentByName<SpriteRenderer>(UIManager.Instance.UI, "ProfileChumbi") : null;
            if (pdpSprite)
            {
                pdpSprite.sprite = sprite;
                pdpSprite.GetComponentInParent<RectTransform>().sizeDelta = new Vector2(1024f, 1024f);
                pdpSprite.GetComponentInParent<RectTransform>().localScale = new Vector2(1.2f, 1.2f);
            }
        }
    }

    /// <summary>
    /// Throws when the image cannot be had, so callers keep what they showed before.
    /// </summary>
    public async Task<Sprite> LoadNFTImageAsync(string url)
    {
        if (string.IsNullOrEmpty(url)) throw new ArgumentException("No NFT image address");
        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            await request.SendWebRequestAsync();
            if (request.result != UnityWebRequest.Result.Success) throw new Exception($"NFT image {url}: {request.error}");

            Texture2D texture = new Texture2D(2, 2);
            if (!texture.LoadImage(request.downloadHandler.data)) throw new Exception($"NFT image {url}: not an image");
            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        }
    }
}
