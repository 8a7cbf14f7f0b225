/*
 * Keeps a persistent skin manager that decides which skin the player wears, tracks owned skins,
 * and drives the shiny-skin wheel and the slime-god crown. Ownership lives in an in-memory list
 * mirrored to a comma-joined PlayerPrefs string, and the equipped name lives in a field backed by
 * PlayerPrefs. GetCurrentSkinName checks these against the Skins array, the valley pass and
 * ownership, and falls back to the starter skin. Shiny state comes from the "shinySkins" player
 * data, whose comma-separated entries hold id, retry count and a won flag split by '|'. ShinyPopup
 * stages the wheel through chained delayed callbacks.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.Audio;

public class SkinManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake; later copies destroy their own GameObject.
    /// </summary>
    public static SkinManager Instance;
    /// <summary>
    /// Skin prefabs looked up by their Player.ItemID; GetCurrentSkin falls back to the first entry,
    /// so the array must not be empty.
    /// </summary>
    public GameObject[] Skins;
    public GameObject GodSparklesPrefab, ShinySparklesPrefab;
    public RuntimeAnimatorController ShinyAnimator;
    public Material ShinyMaterial;

    /// <summary>
    /// Skin chosen this session; empty means none yet, so GetCurrentSkinName reads
    /// "current-skin-name" from PlayerPrefs instead.
    /// </summary>
    private string CurrentSkin = "";
    /// <summary>
    /// In-memory owned ids, added only through AddOwnedSkin; GetOwnedSkins hands out this same
    /// list.
    /// </summary>
    private List<string> OwnedSkins = new List<string>();
    /// <summary>
    /// Handles of the running crown fades, kept so SlimeGodCrown can stop one before starting the
    /// other.
    /// </summary>
    private Coroutine crownFadeIn, crownFadeOut;
    public GameObject ShinyPopupObj;
    private bool ShinyPopupInit;
    /// <summary>
    /// Live wheel popup; ShinyPopup rebuilds it on first load or retry and otherwise updates the
    /// existing one.
    /// </summary>
    private GameObject _ShinyPopup;
    public Material DefaultSkinMaterial;
    /// <summary>
    /// Result of the last EnableShiny call, read by IsShiny.
    /// </summary>
    private bool isShiny;

    #region ============> SKIN INFO

    /// <summary>
    /// Fixed ids matched exactly by IsInstagramSkin, IsInviteSkin and IsVideoSkin.
    /// </summary>
    public const string INSTA_SKIN_ID = "cat";
    public const string INVITE_SKIN_ID = "slime";
    public const string VIDEO_SKIN_ID = "pumpkin";

    #endregion

    private void Awake()
    {
        // The first instance claims the singleton; any later one destroys its own GameObject.
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }
        // DontDestroyOnLoad only keeps root objects alive, so the manager is detached from any
        // parent first.
        transform.parent = null;
        DontDestroyOnLoad(gameObject);
    }

    #region ============> OWNED SKINS

    /// <summary>
    /// Returns the live list, not a copy, so a caller that edits it changes ownership for every
    /// later check.
    /// </summary>
    public List<string> GetOwnedSkins()
    {
        return OwnedSkins;
    }

    /// <summary>
    /// Empty, null/default and duplicate names are ignored. The comma-joined PlayerPrefs copy is
    /// checked entry by entry, so a name already stored is not appended again.
    /// </summary>
    public void AddOwnedSkin(string name)
    {
        if (OwnedSkins.Contains(name) || (GameTools.IsNullOrDefault(name) || name == ""))
            return;
        OwnedSkins.Add(name);

        // Alternate ownership string stored in playerprefs
        string ownedSkinsAlt = PlayerPrefs.HasKey("owned-skins-pref") ? PlayerPrefs.GetString("owned-skins-pref") : "";
        if (!ownedSkinsAlt.Split(',').Contains(name))
        {
            // The comma is added only when the key already exists, so the first save stores "cat"
            // and a later one turns it into "cat,slime".
            PlayerPrefs.SetString("owned-skins-pref", ownedSkinsAlt + (PlayerPrefs.HasKey("owned-skins-pref") ? "," : "") + name);
        }
    }

    #endregion

    #region ============> SLIME GOD

    /// <summary>
    /// Shows or hides the slime-god crown, glow and sparkles on the given skin or, when none is
    /// passed, on the gameplay player.
    /// </summary>
    public void SlimeGodCrown(bool activate, GameObject skin = null)
    {
        GameObject playerSkin = skin != null ? skin : GameController.Instance.Player;
        Player playerScript = playerSkin.GetComponent<Player>();
        SpriteRenderer crownSprite = GameTools.GetComponentByName<SpriteRenderer>(playerSkin, "Crown");
        // Coroutine host used to stop an earlier fade: GameController in gameplay, UIManager when
        // no GameController exists.
        MonoBehaviour monoToRunCoroutine = GameController.Instance != null ? (MonoBehaviour)GameController.Instance : UIManager.Instance;
        // Reuses a sparkles child found by its "(Clone)" name from an earlier call and
        // instantiates one only when none exists, so repeated calls don't stack copies.
        GameObject godSparkles = GameTools.GetComponentByName<Transform>(playerSkin, "GodSparkles(Clone)") != null ? GameTools.GetComponentByName<Transform>(playerSkin, "GodSparkles(Clone)").gameObject : Instantiate(GodSparklesPrefab, playerSkin.transform);

        // In the shop screens the crown sorts on the "Pickups" layer; the Home scene overrides the
        // layer on activation.
        if (SceneManager.GetActiveScene().name == "Shop" || SceneManager.GetActiveScene().name == "MySkins"){
            crownSprite.sortingLayerName = "Pickups";
        }

        // Activation only acts while the crown is hidden, so a second activate call doesn't
        // restart the fade or rewrite the flag.
        if (activate && crownSprite != null && !crownSprite.gameObject.activeSelf)
        {
            // Stops a running fade-out first so the two 0.4 s fades don't both drive the crown at
            // once.
            if (crownFadeOut != null)
            {
                monoToRunCoroutine.StopCoroutine(crownFadeOut);
            }
            crownFadeIn = GameTools.FadeIn(crownSprite.gameObject, 0.4f, false, true);
            // The GodGlow light is toggled only when a GameController exists.
            if (GameController.Instance != null)
            {
                GameTools.GetComponentByName<Light>(playerSkin, "GodGlow").gameObject.SetActive(true);
            }
            // Sparkles stay hidden in the Shop scene but are still reparented and centred below.
            if (SceneManager.GetActiveScene().name != "Shop")
            {
                godSparkles.SetActive(true);
            }
            godSparkles.transform.parent = playerSkin.transform;
            godSparkles.transform.localPosition = Vector3.zero;
            // Persists the crown per skin id; hasHeadpiece reads this key back for the current
            // skin.
            PlayerPrefs.SetString(playerScript.ItemID + "-slime-god-reached", "true");
            UserTools.UpdateAvatarAndLevelAsync();
            if(SceneManager.GetActiveScene().name == "Home"){
                crownSprite.sortingLayerName = "Default";
                crownSprite.sortingOrder = 100;
            }
            
        }
        else if (crownSprite != null && !activate)
        {
            // Deactivation runs whether or not the crown is visible, stopping any fade-in before
            // fading out.
            if (crownFadeIn != null)
            {
                monoToRunCoroutine.StopCoroutine(crownFadeIn);
            }
            crownFadeOut = GameTools.FadeOut(crownSprite.gameObject, 0.4f, false);
            if (GameController.Instance != null)
            {
                GameTools.GetComponentByName<Light>(playerSkin, "GodGlow").gameObject.SetActive(false);
            }
            // Hidden sparkles stay parented to the skin so the next activation finds them by name.
            godSparkles.gameObject.SetActive(false);
        }
    }

    #endregion

    #region ============> SKINS METHODS

    /// <summary>
    /// Keeps the session or saved name only if it exists in Skins and is owned (non-golden) or
    /// backed by the valley pass (golden); otherwise returns the "starter" skin. A saved golden
    /// skin without "has-valley-pass" set to "true" yields the starter.
    /// </summary>
    public string GetCurrentSkinName()
    {
        if (!UserTools.UserReady())
        {
            return PlayerPrefs.GetString("starter");
        }
        string currentSkinName = CurrentSkin != "" ? CurrentSkin : PlayerPrefs.GetString("current-skin-name");
        bool hasFreeSkin = false;
        // GetSkin returns an object named "null" on a miss, so an unknown name falls back to the
        // starter.
        if(GetSkin(currentSkinName).name == "null"){
            return PlayerPrefs.GetString("starter");
        }
        // Matches on the lower-cased ItemID; a golden match counts only with the valley pass.
        foreach (GameObject skin in Skins)
        {
            if (skin.GetComponent<Player>().ItemID.ToLower() == currentSkinName)
            {
                hasFreeSkin = true;
                if (skin.GetComponent<Player>().Rarity == "golden" && PlayerPrefs.GetString("has-valley-pass") != "true"){
                    hasFreeSkin = false;
                    break;
                }
                
                break;
            }
        }
        // Non-golden skins also need an entry in OwnedSkins; golden ones are settled by the pass
        // check above.
        if (GetSkin(currentSkinName) != null && GetSkin(currentSkinName).GetComponent<Player>().Rarity != "golden" && !OwnedSkins.Contains(currentSkinName))
        {
            hasFreeSkin = false;
        }
        if (!hasFreeSkin)
        {
            currentSkinName = PlayerPrefs.GetString("starter");
        }
        return currentSkinName;
    }

    /// <summary>
    /// Returns the sprite of the current skin, or of the named skin when currentSkin is false; null
    /// before the user is ready or for an unknown name.
    /// </summary>
    public Sprite GetSkinImage(bool currentSkin = true, string name = "")
    {
        if (!UserTools.UserReady())
        {
            return null;
        }
        string skinName = currentSkin ? GetCurrentSkinName() : name;
        if(GetSkin(skinName).name == "null"){
            return null;
        }
        skinName = GetSkin(skinName) == null ? PlayerPrefs.GetString("starter") : skinName;
        // Takes the first SpriteRenderer in the skin's hierarchy, checking the root before its
        // children.
        return GetSkin(skinName).GetComponentInChildren<SpriteRenderer>().sprite;
    }

    /// <summary>
    /// Saves the name under two PlayerPrefs keys without checking ownership; GetCurrentSkinName
    /// applies that check when reading.
    /// </summary>
    public void SetCurrentSkin(string name)
    {
        CurrentSkin = name;
        PlayerPrefs.SetString("Current_Skin", name);
        PlayerPrefs.SetString("current-skin-name", name);
        UserTools.UpdateAvatarAndLevelAsync();
    }

    /// <summary>
    /// Grants the item, records ownership and equips it; with shinySpin the wheel opens 1.75 s
    /// later as a freshly created first-load popup.
    /// </summary>
    public void GrantSkin(string ID, bool shinySpin = true)
    {
        UserTools.GrantItem(ID, null, 1);
        AddOwnedSkin(ID);
        SetCurrentSkin(ID);
        PlayerPrefs.SetString("current-skin-name", ID);
        if(shinySpin)
            GameTools.DoAfter(() => { ShinyPopup(false, ID, true); }, 1.75f);
        // In the shop the purchase button and purchase animation are refreshed for the new skin.
        if (SceneManager.GetActiveScene().name == "Shop")
        {
            ShopManager.Instance.SkinPurchaseButton(ID);
            ShopManager.Instance.PurchaseItemAnimation(true);
        }
    }

    #endregion

    #region ============> SHINY CHANCE

    /// <summary>
    /// The retry cost is the "shinyRetryBaseCost" title value doubled once per recorded retry. With
    /// an entry "cat|3|false" and a base of 500, the cost is 500 × 2³ = 4000. No shinySkins data,
    /// or no entry for the skin, gives the base cost.
    /// </summary>
    private int GetShinyRetryCost(string skinID)
    {
        int baseCost = int.Parse(UserTools.TitleDataValue("shinyRetryBaseCost"));
        if (GameTools.IsNullOrDefault(UserTools.PlayerDataValue("shinySkins")))
        {
            return baseCost;
        }
        else
        {
            int finalCost = baseCost;
            int numOfRetries = 0;
            string[] ownedShinySkins = UserTools.PlayerDataValue("shinySkins").Split(',');
            for(int i = 0; i < ownedShinySkins.Length; i++)
            {
                // Entries are "id|retries|won"; only the first matching id is used.
                if(ownedShinySkins[i].Split('|')[0] == skinID)
                {
                    numOfRetries = int.Parse(ownedShinySkins[i].Split('|')[1]);
                    break;
                }
            }
            for (int i = 0; i < numOfRetries; i++)
            {
                finalCost *= 2;
            }
            return finalCost;
        }
    }

    /// <summary>
    /// With firstLoad or retryOnly it creates a fresh popup; other calls update the existing one.
    /// Spin and charm buttons are bound on every call, retry and give-up only after first load, and
    /// spinning animates the arrow to a win or a loss.
    /// </summary>
    public void ShinyPopup(bool win, string skinName, bool firstLoad = false, bool spinning = false, bool retryOnly = false)
    {
        // Any older popup is destroyed before the new instance is created, so only one exists at a
        // time.
        if ((firstLoad || retryOnly) && _ShinyPopup != null)
        {
            Destroy(_ShinyPopup);
            _ShinyPopup = Instantiate(ShinyPopupObj, UIManager.Instance.UI.transform);
        }
        else if(firstLoad || retryOnly)
        {
            _ShinyPopup = Instantiate(ShinyPopupObj, UIManager.Instance.UI.transform);
        }
        // Child parts are found by name, so the popup prefab must contain each of these names.
        GameObject effects = GameTools.GetComponentByName<RectTransform>(_ShinyPopup, "Effects").gameObject;
        Text wheelHeading = GameTools.GetComponentByName<Text>(_ShinyPopup, "WheelHeading");
        GameObject mainLoading = GameTools.GetComponentByName<RectTransform>(_ShinyPopup, "MainLoading").gameObject;
        GameObject wheelCont = GameTools.GetComponentByName<RectTransform>(_ShinyPopup, "WheelCont").gameObject;
        GameObject buttonCont = GameTools.GetComponentByName<RectTransform>(_ShinyPopup, "ButtonCont").gameObject;
        Button spinButton = GameTools.GetComponentByName<Button>(wheelCont, "SpinButton");
        Button retryButton = GameTools.GetComponentByName<Button>(buttonCont, "RetryButton");
        Button charmButton = GameTools.GetComponentByName<Button>(buttonCont, "CharmButton");
        Button giveUpButton = GameTools.GetComponentByName<Button>(buttonCont, "GiveUpButton");
        Transform arrow = GameTools.GetComponentByName<RectTransform>(_ShinyPopup, "Arrow").transform;
        UIManager.Instance.OnClick(GameTools.GetComponentByName<Button>(_ShinyPopup, "CloseBtn"), () =>
        {
            GameTools.FadeOut(_ShinyPopup, 0.4f, false);
        });
        // Only a newly created popup is shown; updates to an existing one leave its visibility
        // alone.
        if (firstLoad || retryOnly)
        {
            UIManager.Instance.ShowPopup(_ShinyPopup, true, 0.06f);
        }
        
        // A visible wheel, or a retry-only popup, slides down 360 units over 1 s while zooming; if
        // the buttons are showing instead, the wheel fades in and the buttons fade out.
        if ((spinning && wheelCont.activeSelf) || retryOnly)
        {
            Vector3 targetPos = new Vector3(wheelCont.transform.localPosition.x, wheelCont.transform.localPosition.y - 360, wheelCont.transform.localPosition.z);
            GameTools.LerpTransUsingTime(wheelCont.transform, wheelCont.transform.localPosition, targetPos, 1f, 1, 0f, true, true);
            StartCoroutine(GameTools.ZoomObject(wheelCont, 1f, 1f, 1.2f, true));
        }
        else if (spinning && buttonCont.activeSelf)
        {
            GameTools.FadeInUp(wheelCont, 0.4f, 2.0f, false);
            GameTools.FadeOutDown(buttonCont, 0.4f, 2.0f, false);
        }

        // Retry-only opens straight onto the button panel with the current retry price, formatted
        // with thousands separators.
        if(retryOnly){
            GameTools.GetComponentByName<Text>(_ShinyPopup, "RetryCost").text = GetShinyRetryCost(skinName).ToString("n0");
            wheelCont.SetActive(false);
            buttonCont.SetActive(true);
        }
        
        if (!firstLoad && spinning)
        {
            GameTools.FadeOut(spinButton.gameObject, 0.4f, false);
        }
        // Spinning starts the wheel sound 0.25 s in, swaps the label for a loading indicator and
        // hands the roll to UserTools.ShinyChance.
        UIManager.Instance.OnClick(spinButton, () =>
        {
            GameTools.DoAfter(() => { AudioManager.Instance.FadeIn("wheel", 0.75f); }, 0.25f);
            GameTools.GetComponentByName<Text>(spinButton.gameObject, "Text").gameObject.SetActive(false);
            GameTools.GetComponentByName<RectTransform>(spinButton.gameObject, "Loading").gameObject.SetActive(true);
            UserTools.ShinyChance(skinName, true);
        });
        UIManager.Instance.OnClick(charmButton, () =>
        {
            ShopManager.Instance.UseShinyCharm(skinName, charmButton);
        });
        // First load stops here, leaving retry and give-up unbound.
        if (firstLoad)
        {
            return;
        }
        UIManager.Instance.OnClick(retryButton, () =>
        {
            // Give-up is disabled when the player's coins cover the retry cost and enabled
            // otherwise.
            giveUpButton.interactable = UserTools.Coins >= GetShinyRetryCost(skinName) ? false : true;
            UserTools.RetryShinyChance(GetShinyRetryCost(skinName), skinName, retryButton);
        });
        UIManager.Instance.OnClick(giveUpButton, () =>
        {
            // Giving up hides the popup and re-enables equipping in the shop screens.
            UIManager.Instance.ShowPopup(_ShinyPopup, false, 0.06f);
            if(SceneManager.GetActiveScene().name == "Shop" || SceneManager.GetActiveScene().name == "MySkins")
                ShopManager.Instance.EnableEquipButton(true);
        });
       
        // The arrow starts at 2520° (seven full turns) and eases to its final angle over 4.5 s; a
        // win lands between −17° and 17°, inside the −27..27 range.
        if (spinning)
        {
            float timeToWin = 4.5f;
            float minRotation = -27;
            float maxRotation = 27;
            float startRotation = 2520.0f;
            float randomRotation = win ? Random.Range(minRotation + 10f, maxRotation - 10) : minRotation + 1f;
            // A loss starts at −26°, inside the range, so the loop always rerolls integers from
            // −70 to 69 until one falls outside −27..27, such as −40 or 31.
            while(!win && (randomRotation >= minRotation && randomRotation <= maxRotation)){
                randomRotation = Random.Range(-70, 70);
            }
            arrow.eulerAngles = new Vector3(0.0f, 0.0f, startRotation);
            GameTools.LerpRotationUsingTime(arrow, new Vector3(0.0f, 0.0f, startRotation), new Vector3(0.0f, 0.0f, randomRotation), timeToWin, 1, 0f);

            if (win)
            {
                // At 3.8 s (4.5 − 0.7) the win is saved and celebrated. The popup closes 2.5 s
                // later, and 0.2 s after that the Shop loads; when already in the shop screens,
                // the selected skin bounces and turns shiny instead.
                GameTools.DoAfter(() =>
                {
                    PlayerPrefs.SetString(skinName + "-shiny-enabled", "true");
                    UserTools.UpdateAvatarAndLevelAsync(true);
                    if (SceneManager.GetActiveScene().name == "Shop" || SceneManager.GetActiveScene().name == "MySkins")
                        ShopManager.Instance.SkinPurchaseButton(skinName);
                    effects.SetActive(true);
                    UIManager.Instance.PulseObject(wheelHeading.gameObject, 0.25f, 1.22f, 1);
                    UIManager.Instance.PulseObject(wheelCont, 0.25f, 1.22f, 1);
                    AudioManager.Instance.PlaySound("xp");
                    AudioManager.Instance.PlaySound("doubleSlurp");
                    AudioManager.Instance.ChumbiVoice();
                    GameTools.DoAfter(() => {
                        UIManager.Instance.ShowPopup(_ShinyPopup, false, 0.06f);
                        if (SceneManager.GetActiveScene().name == "Shop" || SceneManager.GetActiveScene().name == "MySkins")
                            ShopManager.Instance.EnableEquipButton(true);
                        GameTools.DoAfter(() => {
                            if (SceneManager.GetActiveScene().name != "Shop" && SceneManager.GetActiveScene().name != "MySkins")
                            {
                                SceneManager.LoadScene("Shop");
                            }
                                
                            else
                            {
                                ShopManager.Instance.SlimeBounce(ShopManager.Instance.GetSelectedSkinObject());
                                EnableShiny(ShopManager.Instance.GetSelectedSkinObject(), true);
                                UIManager.Instance.SpawnGoldConfetti(true);
                            }
                        }, 0.2f);
                    }, 2.5f);
                }, timeToWin - 0.7f);
            }
            else if (!win)
            {
                // At 4.35 s the failure plays and the retry price is refreshed; 0.2 s later the
                // wheel gives way to the retry and give-up buttons.
                GameTools.DoAfter(() =>
                {
                    AudioManager.Instance.PlaySound("fail");
                    UIManager.Instance.ShakeObject(wheelCont, 0.30f);
                    GameTools.GetComponentByName<Text>(_ShinyPopup, "RetryCost").text = GetShinyRetryCost(skinName).ToString("n0");
                    GameTools.DoAfter(() => {
                        giveUpButton.interactable = true;
                        GameTools.GetComponentByName<Text>(retryButton.gameObject, "Text").gameObject.SetActive(true);
                        GameTools.GetComponentByName<RectTransform>(retryButton.gameObject, "Loading").gameObject.SetActive(false);
                        GameTools.FadeOutDown(wheelCont, 0.4f, 2.0f, false);
                        GameTools.FadeInUp(buttonCont, 0.4f, 2.0f, false);
                    }, 0.2f);
                }, timeToWin - 0.15f);
            }
        }
    }

    #endregion

    #region ============> SHINY SKIN

    /// <summary>
    /// Forces enable off unless the shiny was won and the skin is owned, or when the player
    /// switched it off. toggle instead flips based on whether the shiny material is already
    /// applied, and buttonPress saves the result.
    /// </summary>
    public void EnableShiny(GameObject skin, bool enable = true, bool toggle = false, bool buttonPress = false)
    {
        string skinID = skin.GetComponent<Player>().ItemID;
        if (!HasShiny(skinID) || !OwnsSkin(skinID))
        {
            enable = false;
        }
        if (PlayerPrefs.GetString(skinID + "-shiny-enabled") == "false")
        {
            enable = false;
        }
        // Recorded before toggling, so IsShiny reports the gated value, not the toggled one.
        isShiny = enable;
        if (toggle)
        {
            // Renderer.material returns an instance whose name has extra text appended, so the
            // check uses Contains rather than equality.
            enable = skin.GetComponent<SpriteRenderer>().material.name.Contains(ShinyMaterial.name) ? false : true;
            if(enable)
                AudioManager.Instance.PlaySound("shinyOn");
            else
                AudioManager.Instance.PlaySound("shinyOff");
        }
        if (buttonPress)
        {
            // Saved as "false" when switched off, which the check above then honours on later
            // calls.
            PlayerPrefs.SetString(skinID + "-shiny-enabled", enable ? "true" : "false");
        }
        skin.GetComponent<SpriteRenderer>().material = enable ? ShinyMaterial : DefaultSkinMaterial;
        // An Animator is added when missing; it runs the shiny controller only while enabled.
        Animator animator = skin.GetComponent<Animator>() ? skin.GetComponent<Animator>() : skin.AddComponent(typeof(Animator)) as Animator;
        animator.runtimeAnimatorController = ShinyAnimator;
        animator.enabled = enable;

        GameObject shinySparkles;
        // A missing sparkles child makes .gameObject throw NullReferenceException, which is caught
        // to instantiate a fresh copy under the skin.
        try
        {
            shinySparkles = GameTools.GetComponentByName<ParticleSystem>(skin, "ShinySparkles(Clone)").gameObject;
        }
        catch (System.NullReferenceException)
        {
            shinySparkles = Instantiate(ShinySparklesPrefab, skin.transform);
        }
        // In the Main scene sparkles are scaled to half their current size and drawn on the
        // "Player" layer at order 10000.
        if (SceneManager.GetActiveScene().name == "Main")
        {
            shinySparkles.transform.localScale = new Vector3(shinySparkles.transform.localScale.x * 0.5f, shinySparkles.transform.localScale.y * 0.5f, shinySparkles.transform.localScale.z * 0.5f);
            shinySparkles.GetComponent<ParticleSystemRenderer>().sortingLayerName = "Player";
            shinySparkles.GetComponent<ParticleSystemRenderer>().sortingOrder = 10000;
        }
        shinySparkles.SetActive(enable);
    }

    public bool IsShiny()
    {
        return isShiny;
    }

    /// <summary>
    /// True only when a "shinySkins" entry for this id has "true" in its third field; that field is
    /// read only for a matching id.
    /// </summary>
    public bool HasShiny(string id)
    {
        if (GameTools.IsNullOrDefault(UserTools.PlayerDataValue("shinySkins")))
        {
            return false;
        }
        bool wonShiny = false;
        var ownedSkinsList = UserTools.PlayerDataValue("shinySkins").Split(',').ToList();
        for(int i = 0; i < ownedSkinsList.Count; i++)
        {
            if (ownedSkinsList[i].Split('|')[0] == id && ownedSkinsList[i].Split('|')[2] == "true")
            {
                wonShiny = true;
                break;
            }
        }
        return wonShiny;
    }

    #endregion

    #region ============> UTILITIES

    /// <summary>
    /// Reads the crown flag SlimeGodCrown saved for the lower-cased current skin name.
    /// </summary>
    public bool hasHeadpiece()
    {
        return PlayerPrefs.GetString(GetCurrentSkinName().ToLower() + "-slime-god-reached") == "true" ? true : false;
    }

    /// <summary>
    /// Owned means listed in OwnedSkins, or golden while the valley pass is active; an unknown id
    /// yields the "null" object, which has no Player and fails the pass test.
    /// </summary>
    public bool OwnsSkin(string id)
    {
        bool wonSkin = false;
        OwnedSkins.Contains(id);
        if (OwnedSkins.Contains(id))
        {
            wonSkin = true;
        }
        if (UserTools.HasValleyPass() && UserTools.HasValleyPass() && GetSkin(id).GetComponentInChildren<Player>() && GetSkin(id).GetComponentInChildren<Player>().Rarity != null && GetSkin(id).GetComponentInChildren<Player>().Rarity == "golden")
        {
            wonSkin = true;
        }
        return wonSkin;
    }

    /// <summary>
    /// Empty id means the starter skin. A miss returns a new scene object named "null", destroyed
    /// at the end of the frame.
    /// </summary>
    public GameObject GetSkin(string id)
    {
        if (id == "")
        {
            id = PlayerPrefs.GetString("starter");
        }
        foreach (var skin in Skins)
        {
            if (skin.GetComponentInChildren<Player>().ItemID == id)
            {
                return skin;
            }
        }
        
        GameObject missing = new GameObject("null");
        Destroy(missing);
        return missing;
    }

    /// <summary>
    /// Returns the entry whose lower-cased ItemID equals the resolved current name, the last one if
    /// several match, or Skins[0] when none does.
    /// </summary>
    public GameObject GetCurrentSkin()
    {
        GameObject currentSkin = Skins[0];
        foreach (var skin in Skins)
        {
            if (skin.GetComponent<Player>().ItemID.ToLower() == GetCurrentSkinName())
            {
                currentSkin = skin;
            }
        }
        return currentSkin;
    }

    /// <summary>
    /// Quest skins are the ids stored under "starter2", "starter3" and "starter4".
    /// </summary>
    public bool IsQuestSkin(string id)
    {
        return (id == PlayerPrefs.GetString("starter2") ||
               id == PlayerPrefs.GetString("starter3") ||
               id == PlayerPrefs.GetString("starter4"));
    }

    public bool IsInstagramSkin(string id)
    {
        return id == INSTA_SKIN_ID;
    }

    public bool IsInviteSkin(string id)
    {
        return id == INVITE_SKIN_ID;
    }

    public bool IsVideoSkin(string id)
    {
        return id == VIDEO_SKIN_ID;
    }

    #endregion
}
