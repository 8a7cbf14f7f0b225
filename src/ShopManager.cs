/*
 * Runs several shop scenes from one Update loop: the skin pages ("Shop", "MySkins"), the coin,
 * chest and item shops, and the "OpenChest" prize roll. Start picks the branch for the active
 * scene, fills or reads the HorizontalScrollSnap pages into Skins, and wires the purchase button.
 * Each routine called from Update returns early unless its scene is active. The selection routines
 * share previousSkinIndex so they act only when the page changes, and share
 * currentTime/previousTime to time the bobbing of the selected and the previously selected page.
 * Purchases and equips go through UserTools and SkinManager, while the chest scene builds a strip
 * of loot, scrolls it onto a prize chosen in advance, then shows and grants it.
 */
using System.Collections;
using System.Collections.Generic;
using MoreMountains.NiceVibrations;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using UnityEngine.Events;

/// <summary>
/// One instance per scene drives both the UI state and the per-frame animation of the scroller
/// pages. Most UI is found by object name under the "MainUI"-tagged object on each call, so
/// renaming a child in a scene breaks the lookup rather than the compile.
/// </summary>
public class ShopManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to run Awake. Any later instance destroys its own GameObject, so
    /// other scripts always reach the first one.
    /// </summary>
    public static ShopManager Instance = null;
    /// <summary>
    /// Prefabs for the chest roll. Each needs a _Data whose Percent is its integer weight in the
    /// draw and whose OtherData holds the display name at DisplayNameIndex and the rarity at
    /// RarityIndex.
    /// </summary>
    public GameObject[] Loot;
    public Sprite[] RarityBadges;
    public GameObject Sparkles;
    /// <summary>
    /// Indexed by the rarity index worked out in PrizeResult (0 to 4), so at least five prefabs are
    /// needed for every rarity to spawn confetti.
    /// </summary>
    public GameObject[] Confetti;
    /// <summary>
    /// Applied to every skin sprite by InitSkin.
    /// </summary>
    public Material SpriteMaterial;
    /// <summary>
    /// Page index of the winning item in the chest strip. InitChestLoot sets it to 24 with its
    /// 28-page strip; until then it is -1, and GetCurrentPrize would index out of range.
    /// </summary>
    private int PrizeIndex = -1;
    private float ChestItemSpeed = 60f;
    /// <summary>
    /// Positions inside _Data.OtherData: the display name at 0 and the rarity string at 1.
    /// </summary>
    private int DisplayNameIndex = 0;
    private int RarityIndex = 1;
    /// <summary>
    /// Last scroller page that a selection routine handled. The starting -1 never matches a page,
    /// so the first Update always runs the page-change work once.
    /// </summary>
    private int previousSkinIndex = -1;
    /// <summary>
    /// Separate page memory for TapToNextItem, so its listener rewiring is not skipped when a
    /// selection routine has already recorded the same page.
    /// </summary>
    private int tapToNextPrevIndex = -1;
    private GameObject MainUI;
    private HorizontalScrollSnap SkinScroller;
    private GameObject[] Skins;
    /// <summary>
    /// Lets ConnectionAndSignIn refresh the purchase button a single time once the user is signed
    /// in.
    /// </summary>
    private bool checkSignIn = true;
    private float skinZoomedInScale = 55f;
    private float skinZoomedOutScale = 30f;
    /// <summary>
    /// When true, tapping equip on the skin that is already current starts a game instead of
    /// re-equipping. UseShinyCharm and PurchaseItem set it back to true.
    /// </summary>
    private bool EquipButtonEnabled = true;

    /// <summary>
    /// Taken from the "Player"-tagged object at Start in the skin scenes, and used as the vertical
    /// baseline for the bobbing of both skins and shop items.
    /// </summary>
    private Vector3 initialPlayerPosition;
    /// <summary>
    /// currentTime is when the current page became selected and previousTime is when the page
    /// before it was. The sine bobbing of each page is phased from these.
    /// </summary>
    private float currentTime;
    private float previousTime;
    /// <summary>
    /// False until the first page change, so the initial page setup does not play the click sound.
    /// </summary>
    private bool canTapToNextClick = false;

    // Chests Stuff
    private bool chestsGalacticPassChecked = false;

    /// <summary>
    /// Cleared in PrizeResult.
    /// </summary>
    private string ongoingSounds;

    /// <summary>
    /// Enforces the single Instance. Because the duplicate destroys itself in Awake, its Start and
    /// Update never run.
    /// </summary>
    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }
    }

    // Use this for initialization
    void Start()
    {
        // Reset cool stuffs
        GameTools.ResetGameTools();

        // Start fetches MainUI first because every later lookup searches under it. The scene name
        // then decides which pages exist and what the purchase button does.
        MainUI = GameObject.FindGameObjectWithTag("MainUI");

        string sceneName = SceneManager.GetActiveScene().name;
        // Skin scenes build their pages at runtime from SkinManager.Instance.Skins, unlike the
        // other shop scenes whose pages already sit in the scroller.
        if (sceneName == "Shop" || sceneName == "MySkins")
        {
            // The scroller is found by the child name "SkinScroller" and must exist before
            // LoadSkins, which adds pages to it.
            SkinScroller = GameTools.GetComponentByName<RectTransform>(MainUI, "SkinScroller", true).GetComponent<HorizontalScrollSnap>();
            LoadSkins();
            // Read after LoadSkins so Skins holds the newly added pages. Every routine indexes
            // Skins with SkinScroller.CurrentPage, so the two must stay in step.
            Skins = SkinScroller.ChildObjects;
            foreach (GameObject Skin in Skins)
            {
                if (Skin.name != null)
                {
                    // Puts each skin into its shop state: static body, zoomed-out scale, particles
                    // off. SkinSelection later turns the selected skin's particles back on.
                    InitSkin(Skin);
                }
            }
            
            // Needs a "Player"-tagged object in the scene. Only its y value is used, as the centre
            // line of the bobbing in SkinTransforms and ItemTransforms.
            initialPlayerPosition = GameObject.FindGameObjectWithTag("Player").transform.position;
            
            // The button may be missing in a scene, hence the null check before wiring it to load
            // "Quests".
            if (GameTools.GetComponentByName<Button>(MainUI, "QuestSkinsButton", true) != null)
            {
                GameTools.GetComponentByName<Button>(MainUI, "QuestSkinsButton", true).onClick.AddListener(() => {
                    UIManager.Instance.AsyncLoad("QuestSkinsButton", "Quests");
                });
            }

            // Every skin page gets the same 500 by 980 rect, which is the size tapped by
            // TapToNextItem's page buttons.
            foreach (GameObject skin in Skins)
            {
                 skin.GetComponent<RectTransform>().sizeDelta = new Vector2(500f, 980f);
            }
        }

        // The three item shops use pages already present in the scene, so Skins is read straight
        // from the scroller without LoadSkins.
        if (sceneName == "ShopCoins" || sceneName == "ShopChests" || sceneName == "ShopItems")
        {
            SkinScroller = GameTools.GetComponentByName<RectTransform>(MainUI, "SkinScroller", true).GetComponent<HorizontalScrollSnap>();
            bool isCoinShop = sceneName == "ShopCoins";
            Skins = SkinScroller.ChildObjects;

            Button PurchaseButton = GameTools.GetComponentByName<Button>(MainUI, "PurchaseButton", true);
            Button WatchAdButton = GameTools.GetComponentByName<Button>(MainUI, "WatchAdButton", true);
            // Listeners set in the scene are dropped first, so each click runs exactly one handler
            // picked by scene.
            PurchaseButton.onClick.RemoveAllListeners();

            if (sceneName == "ShopCoins")
            {
                PurchaseButton.onClick.AddListener(() => {
                    // CoinSelection re-registers this button through UIManager.OnClick whenever
                    // the coin page changes.
                    GrantCoins();
                });
            }

            if (sceneName == "ShopChests" || sceneName == "ShopItems")
            {
                PurchaseButton.onClick.AddListener(() => {
                    PurchaseItem();
                });
            }

            // Chest pages are given a shorter rect (860 high) than coin and item pages (980 high).
            if (sceneName == "ShopChests")
            {
                foreach (GameObject skin in Skins)
                {
                    skin.GetComponent<RectTransform>().sizeDelta = new Vector2(500f, 860f);
                }
            }
            else
            {
                foreach (GameObject skin in Skins)
                {
                    skin.GetComponent<RectTransform>().sizeDelta = new Vector2(500f, 980f);
                }
            }
        }

        if (SceneManager.GetActiveScene().name == "OpenChest")
        {
            SkinScroller = GameTools.GetComponentByName<RectTransform>(MainUI, "SkinScroller", true).GetComponent<HorizontalScrollSnap>();
            // InitChestLoot fills the scroller with the 28-page strip, so Skins must be read after
            // it.
            InitChestLoot();
            Skins = SkinScroller.ChildObjects;
        }
               
        // Sounds
        AudioManager.Instance.StopOngoingSounds();
        // Gameplay music fades out in every scene other than "Main", and menu music starts unless
        // it is already playing or the scene is "Home".
        if (SceneManager.GetActiveScene().name != "Main")
        {
            AudioManager.Instance.FadeOut("music-gameplay");
        }
        if (SceneManager.GetActiveScene().name != "Home" && !AudioManager.Instance.IsPlaying("music-menu"))
        {
            AudioManager.Instance.PlayMusic("music-menu");
        }

        // Clears any pending ad reward, then starts both bobbing clocks at the same moment so the
        // first page begins at the baseline.
        AdTools.ResetReward();
        currentTime = Time.time;
        previousTime = Time.time;
    }

    // Update is called once per frame
    void Update()
    {
        // SkinSelection runs before SkinTransforms and the item selectors run before
        // TapToNextItem, so a page change updates currentTime and the button state in the same
        // frame the animation and the tap wiring use them. ConnectionAndSignIn runs in every scene
        // and reads Skins at the current page.
        SkinSelection();
        SkinTransforms();
        ItemTransforms();
        CoinSelection();
        ChestSelection();
        ItemSelection();
        OpenChestItemRoll();
        TapToNextItem();
        ConnectionAndSignIn();
    }

    /// <summary>
    /// Builds one skin page per SkinManager skin, from UIManager.SkinPagePrefab, with the skin
    /// placed under the page's "SkinContainer". In "Shop" every skin gets a page. In "MySkins" only
    /// owned skins get one, in list order.
    /// </summary>
    private void LoadSkins()
    {
        // Counts the pages created so far, starting at 1, so the first four Shop pages can be
        // reordered by the starter choice.
        int i = 1;
        foreach (GameObject Skin in SkinManager.Instance.Skins)
        {
            GameObject SkinObj = null;
            int OwnedSkinCount = SkinManager.Instance.GetOwnedSkins().Count;

            // Ownership is checked against the lower-cased ItemID, which is the form SkinManager
            // is given everywhere in this class.
            if (SceneManager.GetActiveScene().name != "MySkins" || SkinManager.Instance.OwnsSkin(Skin.GetComponent<Player>().ItemID.ToLower()))
            {
                // Fixed positions of the four starter skins in SkinManager.Instance.Skins.
                int raiden = 0;
                int atsu = 1;
                int nami = 2;
                int moku = 3;

                // Instantiate Skin
                if (SceneManager.GetActiveScene().name != "MySkins")
                {
                    // The starter saved under the "starter" preference comes first and the other
                    // three follow. With "nami" the pages are nami, raiden, atsu, moku; with
                    // "moku" they are moku, raiden, atsu, nami. If the preference matches none of
                    // the four names, SkinObj stays null and the page is added empty.
                    if (i == 1)
                    {
                        if (PlayerPrefs.GetString("starter") == "raiden")
                        {
                            SkinObj = Instantiate(SkinManager.Instance.Skins[raiden]);
                        }
                        else if (PlayerPrefs.GetString("starter") == "atsu")
                        {
                            SkinObj = Instantiate(SkinManager.Instance.Skins[atsu]);
                        }
                        else if (PlayerPrefs.GetString("starter") == "nami")
                        {
                            SkinObj = Instantiate(SkinManager.Instance.Skins[nami]);
                        }
                        else if (PlayerPrefs.GetString("starter") == "moku")
                        {
                            SkinObj = Instantiate(SkinManager.Instance.Skins[moku]);
                        }
                    }
                    else if (i == 2)
                    {
                        if (PlayerPrefs.GetString("starter") == "raiden")
                        {
                            SkinObj = Instantiate(SkinManager.Instance.Skins[atsu]);
                        }
                        else if (PlayerPrefs.GetString("starter") == "atsu")
                        {
                            SkinObj = Instantiate(SkinManager.Instance.Skins[raiden]);
                        }
                        else if (PlayerPrefs.GetString("starter") == "nami")
                        {
                            SkinObj = Instantiate(SkinManager.Instance.Skins[raiden]);
                        }
                        else if (PlayerPrefs.GetString("starter") == "moku")
                        {
                            SkinObj = Instantiate(SkinManager.Instance.Skins[raiden]);
                        }
                    }
                    else if (i == 3)
                    {
                        if (PlayerPrefs.GetString("starter") == "raiden")
                        {
                            SkinObj = Instantiate(SkinManager.Instance.Skins[nami]);
                        }
                        else if (PlayerPrefs.GetString("starter") == "atsu")
                        {
                            SkinObj = Instantiate(SkinManager.Instance.Skins[nami]);
                        }
                        else if (PlayerPrefs.GetString("starter") == "nami")
                        {
                            SkinObj = Instantiate(SkinManager.Instance.Skins[atsu]);
                        }
                        else if (PlayerPrefs.GetString("starter") == "moku")
                        {
                            SkinObj = Instantiate(SkinManager.Instance.Skins[atsu]);
                        }
                    }
                    else if (i == 4)
                    {
                        if (PlayerPrefs.GetString("starter") == "raiden")
                        {
                            SkinObj = Instantiate(SkinManager.Instance.Skins[moku]);
                        }
                        else if (PlayerPrefs.GetString("starter") == "atsu")
                        {
                            SkinObj = Instantiate(SkinManager.Instance.Skins[moku]);
                        }
                        else if (PlayerPrefs.GetString("starter") == "nami")
                        {
                            SkinObj = Instantiate(SkinManager.Instance.Skins[moku]);
                        }
                        else if (PlayerPrefs.GetString("starter") == "moku")
                        {
                            SkinObj = Instantiate(SkinManager.Instance.Skins[nami]);
                        }
                    }
                    else
                    {
                        // From the fifth page on, the loop's own skin is used. In "Shop" no skin
                        // is filtered out, so page i holds list entry i - 1.
                        SkinObj = Instantiate(Skin);
                    }
                }
                else
                {
                    SkinObj = Instantiate(Skin);
                }

                // Create Vessel and Assign Skin
                GameObject SkinPage = Instantiate(UIManager.Instance.SkinPagePrefab);
                if (SkinObj && GameTools.GetComponentByName<RectTransform>(SkinPage, "SkinContainer", true).gameObject)
                {
                    // The skin becomes a child of the page's "SkinContainer", which is where
                    // GetComponentInChildren<Player> later finds it.
                    SkinObj.transform.parent = GameTools.GetComponentByName<RectTransform>(SkinPage, "SkinContainer", true).gameObject.transform;
                }
                SkinScroller.AddChild(SkinPage);
                i = i + 1;
            }
        }

        // Runs after all pages exist so the equipped skin's index is valid.
        GoToEquippedSkin();
    }

    /// <summary>
    /// Chooses the starting page. While the shop tutorial flag is set it jumps to page 4 and clears
    /// the flag. Otherwise it scans every page and keeps the last one whose Player ItemID exactly
    /// matches the current skin name; a match on page 0, or no match at all, leaves the scroller
    /// where it is.
    /// </summary>
    private void GoToEquippedSkin()
    {
        if (UIManager.Instance.ShopTutActive)
        {
            SkinScroller.GoToScreen(4);
            UIManager.Instance.ShopTutActive = false;
        }
        else
        {
            int OwnedSkinCount = SkinManager.Instance.GetOwnedSkins().Count;
            int currentSkinIndex = 0;
            for (int i = 0; i < SkinScroller.ChildObjects.Length; i++)
            {
                if (SkinScroller.ChildObjects[i].GetComponentInChildren<Player>())
                {
                    if (SkinScroller.ChildObjects[i].GetComponentInChildren<Player>().ItemID == SkinManager.Instance.GetCurrentSkinName())
                    {
                        currentSkinIndex = i;
                    }
                }
            }

            if (currentSkinIndex != 0)
            {
                SkinScroller.GoToScreen(currentSkinIndex);
            }

        }
    }

    /// <summary>
    /// Two jobs run each frame. While the device reports no network, one delayed check is kept
    /// pending under the "shop-net-check" DoOnce key. It leaves for "Home" if the device is still
    /// offline after 0.5 s, or clears the key so a later loss is checked again. Separately, after
    /// sign-in the button for the current skin is rebuilt once.
    /// </summary>
    private void ConnectionAndSignIn()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            if (GameTools.DoOnce("shop-net-check"))
            {
                GameTools.DoAfter(() =>
                {
                    if (Application.internetReachability == NetworkReachability.NotReachable)
                    {
                        SceneManager.LoadScene("Home");
                    }
                    else
                    {
                        GameTools.RemoveFromDoOnce("shop-net-check");
                    }
                }, 0.5f, false);
            }
        }

        // The current page must hold a Player, so this part does nothing on empty or non-skin
        // pages.
        if (Skins[SkinScroller.CurrentPage].GetComponentInChildren<Player>() != null)
        {

            if (SceneManager.GetActiveScene().name == "Shop" || SceneManager.GetActiveScene().name == "MySkins")
            {
                // checkSignIn is cleared after the first refresh, so the sign-in refresh is not
                // repeated while the user stays signed in.
                if (UserTools.UserSignedIn && checkSignIn)
                {
                    SkinPurchaseButton(Skins[SkinScroller.CurrentPage].GetComponentInChildren<Player>().ItemID);
                    checkSignIn = false;
                }
            }
        }
    }

    /// <summary>
    /// Shiny is applied to the selected skin every frame. The rest runs once per page change: it
    /// rebuilds the purchase button, swaps the heading, hides unowned chest prizes, moves the
    /// crown, switches shiny and particles from the old page to the new one, and sets blink and
    /// slime colour. It ends by storing the page in previousSkinIndex.
    /// </summary>
    private void SkinSelection()
    {
        // Do not execute this function if not within a skins page
        if (SceneManager.GetActiveScene().name != "Shop" && SceneManager.GetActiveScene().name != "MySkins") { return; }

        // GetSelectedSkinObject returns an object named "null" when the page has no Player, and
        // this name test filters that case out.
        if (GetSelectedSkinObject().name != "null")
        {
            SkinManager.Instance.EnableShiny(GetSelectedSkinObject(), true);
        }

        // Do not execute the rest unless necessary
        if (SkinScroller.CurrentPage == previousSkinIndex) { return; }

        // Shifts the bobbing clocks. If page 2 was chosen at 10 s and page 3 at 14 s, page 3 now
        // bobs from 14 s and page 2 keeps its phase from 10 s while it settles.
        previousTime = currentTime;
        currentTime = Time.time;

        Player selectedSkin = Skins[SkinScroller.CurrentPage].GetComponentInChildren<Player>();
        // _previousPage is the scroller's own record of the page before; with a single page there
        // is no previous skin.
        Player skinBefore = Skins.Length > 1 ? Skins[SkinScroller._previousPage].GetComponentInChildren<Player>() : null;

        // Purcase Button Config
        if (selectedSkin) { SkinPurchaseButton(selectedSkin.ItemID); }

        // Received Skin
        // Remove Previous Header
        if (GameTools.GetComponentByName<RectTransform>(MainUI, "SkinDetails", true) != null)
        {
            if (selectedSkin && selectedSkin.Heading != null)
            {
                // Any object named "SkinHeading", anywhere in the loaded scenes, is destroyed
                // before the new heading is added, so only one heading exists.
                GameObject[] allObjects = FindObjectsOfType<GameObject>();
                foreach (GameObject obj in allObjects)
                {
                    if (obj.name == "SkinHeading")
                    {
                        Destroy(obj);
                    }
                }
                // The heading prefab comes from the selected Player and is parented under
                // "SkinDetails".
                GameObject heading = Instantiate(selectedSkin.Heading, GameTools.GetComponentByName<RectTransform>(MainUI, "SkinDetails", true).transform);
                heading.name = "SkinHeading";

                // Hide name and particles
                if (selectedSkin.Rarity == "chest-prize" && !SkinManager.Instance.OwnsSkin(selectedSkin.ItemID))
                {
                    // An unowned chest prize keeps its name hidden as "???" and its particles at
                    // zero; the particle code further down then sets those rates again.
                    heading.GetComponent<Text>().text = "???";
                    ParticleSystem[] pss = selectedSkin.GetComponentsInChildren<ParticleSystem>();
                    foreach (ParticleSystem ps in pss)
                    {
                        ParticleSystem.EmissionModule emission = ps.emission;
                        emission.rateOverTime = new ParticleSystem.MinMaxCurve(0f);
                    }
                }

            }
        }

        // Slime God Crown
        foreach (GameObject skin in Skins)
        {
            // Only skins other than the selected one have the crown removed here.
            if (selectedSkin != null && skin.GetComponentInChildren<Player>() != null && skin.GetComponentInChildren<Player>().ItemID != selectedSkin.ItemID)
            {
                SkinManager.Instance.SlimeGodCrown(false, skin);
            }
        }
        // The crown shows when the preference key "<ItemID>-slime-god-reached" holds "true". It is
        // applied again after 0.5 s.
        if (selectedSkin != null && PlayerPrefs.GetString(selectedSkin.ItemID + "-slime-god-reached") == "true")
        {
            SkinManager.Instance.SlimeGodCrown(true, selectedSkin.gameObject);
            GameTools.DoAfter(() =>
            {
                SkinManager.Instance.SlimeGodCrown(true, selectedSkin.gameObject);
            }, 0.5f, false);
        }

        // Enable/Disable Shiny on current/previous skins respectively
        if (GetSelectedSkinObject().name != "null")
        {
            SkinManager.Instance.EnableShiny(GetSelectedSkinObject(), true);
        }
        if (skinBefore != null)
        {
            SkinManager.Instance.EnableShiny(skinBefore.gameObject, false);
        }

        // Skin Tail Settings
        if (selectedSkin)
        {
            // The true argument includes particle systems on inactive children, so disabled
            // effects also get their rates set.
            ParticleSystem[] pss = selectedSkin.gameObject.GetComponentsInChildren<ParticleSystem>(true);
            foreach (ParticleSystem ps in pss)
            {
                ParticleSystem.EmissionModule emission = ps.emission;
                ParticleSystem.MainModule main = ps.main;
                // The effective rate comes from the order of these steps: "SlimeTrail" keeps
                // trailRate, "ShinySparkles(Clone)" ends at 20, and every other system ends at
                // ShopParticleRate, since the later assignments overwrite subTrailRate.
                if (ps.gameObject.name == "SlimeTrail")
                {
                    emission.rateOverTime = new ParticleSystem.MinMaxCurve(selectedSkin.trailRate);
                }
                else
                {
                    emission.rateOverTime = new ParticleSystem.MinMaxCurve(selectedSkin.subTrailRate);
                }

                if (selectedSkin.ItemID.ToLower().Contains("-mi") && ps.name != "SlimeTrail")
                {
                    // Skins whose lower-cased ID contains "-mi" get their non-trail particles'
                    // maximum start size scaled by 0.75, with the minimum unchanged.
                    main.startSize = new ParticleSystem.MinMaxCurve(main.startSize.constantMin, main.startSize.constantMax * 0.75f);
                }

                if (ps.gameObject.name != "SlimeTrail")
                {
                    emission.rateOverTime = selectedSkin.ShopParticleRate;
                }

                // Shiny Stuff
                if (ps.gameObject.name == "ShinySparkles(Clone)")
                {
                    emission.rateOverTime = 20f;
                }
            }
        }

        // Turns off every particle system on the page left behind. The previousSkinIndex check
        // skips this on the first selection.
        if (Skins.Length > 1 && previousSkinIndex != -1 && skinBefore != null)
        {
            ParticleSystem.EmissionModule emission;
            foreach (ParticleSystem ps in skinBefore.gameObject.GetComponentsInChildren<ParticleSystem>())
            {
                emission = ps.emission;
                emission.rateOverTime = new ParticleSystem.MinMaxCurve(0f);
            }
        }

        if (selectedSkin)
        {
            // SkinBlink
            if (selectedSkin.gameObject.GetComponentInChildren<SkinBlink>())
            {
                // Blinking runs only on the selected skin and is stopped on the one left behind.
                selectedSkin.gameObject.GetComponentInChildren<SkinBlink>().canAnimate = true;
            }
            if (Skins.Length > 1 && skinBefore != null && skinBefore.gameObject.GetComponentInChildren<SkinBlink>())
            {
                skinBefore.gameObject.GetComponentInChildren<SkinBlink>().canAnimate = false;
            }
        }

        if (selectedSkin)
        {
            // The slime colour follows the selected skin's ItemID.
            SlimeManager.Instance.SkinBasedColor(selectedSkin.ItemID);
        }

        // Stored last so the next frame's early return sees this page as handled.
        previousSkinIndex = SkinScroller.CurrentPage;
    }

    /// <summary>
    /// Rewires the page buttons whenever the page changes, except in "OpenChest". Every page's
    /// listeners are cleared; the neighbouring pages then scroll to themselves when tapped, and in
    /// the skin scenes an owned current skin equips when tapped.
    /// </summary>
    public void TapToNextItem()
    {
        // Do not excute when deceasing skins (previousSkinIndex = currentSkinIndex)
        // Do not execute when counting down on open chest animation
        if (tapToNextPrevIndex == SkinScroller.CurrentPage || SceneManager.GetActiveScene().name == "OpenChest") { return; }
        tapToNextPrevIndex = SkinScroller.CurrentPage;

        if (canTapToNextClick)
        {
            // No click is played for the first call, when canTapToNextClick is still false, so
            // opening the scene is silent.
            AudioManager.Instance.PlaySound("click");
        }
        canTapToNextClick = true;

        foreach (GameObject skin in Skins)
        {
            skin.GetComponent<Button>().onClick.RemoveAllListeners();
        }

        // On page 3 of 6, page 2 is wired to GoToScreen(2) and page 4 to GoToScreen(4). On page 0
        // there is no left neighbour and on the last page there is no right neighbour.
        int prevSkinIndex = SkinScroller.CurrentPage - 1;
        int nextSkinIndex = SkinScroller.CurrentPage + 1;

        // Prev skin listener
        if (prevSkinIndex != -1)
        {
            // The lambda captures the local index, so a tap later goes to the page that was the
            // neighbour when it was wired.
            Skins[prevSkinIndex].GetComponent<Button>().onClick.AddListener(() => {
                SkinScroller.GoToScreen(prevSkinIndex);
            });
        }

        // Next skin listener
        if (nextSkinIndex < Skins.Length)
        {
            Skins[nextSkinIndex].GetComponent<Button>().onClick.AddListener(() => {
                SkinScroller.GoToScreen(nextSkinIndex);
            });
        }

        // Equip Skin Listener
        if (SceneManager.GetActiveScene().name == "Shop" || SceneManager.GetActiveScene().name == "MySkins")
        {
            // Ownership is checked on the lower-cased ID from GetSelectedSkinID.
            if (SkinManager.Instance.OwnsSkin(GetSelectedSkinID().ToLower()))
            {
                Skins[SkinScroller.CurrentPage].GetComponent<Button>().onClick.AddListener(() => {
                    EquipSkin();
                });
            }
        }
    }

    /// <summary>
    /// Sets up the purchase area for one skin: price or "EQUIP", the shiny buttons, and which
    /// special button replaces the purchase button. A null itemID means the selected skin. Skin
    /// itself is always read from the current page, not from itemID.
    /// </summary>
    public void SkinPurchaseButton(string itemID = null)
    {
        if (SceneManager.GetActiveScene().name != "Shop" && SceneManager.GetActiveScene().name != "MySkins") { return; }

        if (itemID == null)
        {
            itemID = GetSelectedSkinID();
        }
        // Every button is looked up by its child name under MainUI. The shiny and purchase buttons
        // are used without null checks, so they must exist in both skin scenes.
        Button PurchaseButton = GameTools.GetComponentByName<Button>(MainUI, "PurchaseButton", true);
        
        Button SparklyButton = GameTools.GetComponentByName<Button>(MainUI, "SparklyButton", true);
        Button NoSparklyButton = GameTools.GetComponentByName<Button>(MainUI, "NoSparklyButton", true);

        Button HowToGetButton = GameTools.GetComponentByName<Button>(MainUI, "FoundInChestsButton", true);
        Button QuestButton = GameTools.GetComponentByName<Button>(MainUI, "QuestSkinsButton", true);
        Button GalacticPassButton = GameTools.GetComponentByName<Button>(MainUI, "GalacticPass", true);
        Button InstagramSkin = GameTools.GetComponentByName<Button>(MainUI, "InstagramButton", true);
        Button Invite = GameTools.GetComponentByName<Button>(MainUI, "InviteButton", true);
        Button VideoSkin = GameTools.GetComponentByName<Button>(MainUI, "VideoSkinButton", true);
        // The purchase button's listeners and the current page's listeners are both cleared so
        // repeated calls do not stack handlers. TapToNextItem adds the page's equip tap back on
        // the next page change.
        PurchaseButton.onClick.RemoveAllListeners();
        Skins[SkinScroller.CurrentPage].GetComponent<Button>().onClick.RemoveAllListeners();
        Player Skin = Skins[SkinScroller.CurrentPage].GetComponentInChildren<Player>();
        // Ownership uses the lower-cased ID, but the current-skin comparison below lower-cases
        // only the right side.
        bool ownsSkin = SkinManager.Instance.OwnsSkin(itemID.ToLower());
        Text Price = GameTools.GetComponentByName<Text>(PurchaseButton.gameObject, "Price", true);
        RectTransform PriceTransform = Price.GetComponent<RectTransform>();
        Image Icon = GameTools.GetComponentByName<Image>(PurchaseButton.gameObject, "Icon", true);

        // Only "Shop" wires the Galactic Pass button, which fades in two sounds and opens the
        // Valley Pass popup.
        if (SceneManager.GetActiveScene().name == "Shop")
        {
            GalacticPassButton.onClick.AddListener(() =>
            {
                AudioManager.Instance.FadeIn("angels3", 0.6f);
                AudioManager.Instance.FadeIn("forest", 0.6f);
                UIManager.Instance.ShowPopup(UIManager.Instance.ValleyPassPopup, true);
            });
        }

        // Social and prize skins need to meet specific requirements
        Price.gameObject.SetActive(true);
        GameTools.GetComponentByName<Image>(PurchaseButton.gameObject, "Tick", true).gameObject.SetActive(false);
        GameTools.GetComponentByName<Text>(PurchaseButton.gameObject, "Play", true).gameObject.SetActive(false);
        if (HowToGetButton != null) { HowToGetButton.gameObject.SetActive(false); }
        if (GalacticPassButton != null) { GalacticPassButton.gameObject.SetActive(false); }
        if (QuestButton != null) { QuestButton.gameObject.SetActive(false); }
        if (InstagramSkin != null) { InstagramSkin.gameObject.SetActive(false); }
        if (Invite != null) { Invite.gameObject.SetActive(false); }
        if (VideoSkin != null) { VideoSkin.gameObject.SetActive(false); }
        if (PurchaseButton != null) { PurchaseButton.gameObject.SetActive(true); }

        // For the equipped skin the price is swapped for the tick and the "Play" label, and
        // EquipSkin then starts the game from the same button.
        if (SkinManager.Instance.GetCurrentSkinName() == itemID.ToLower())
        {
            ShowButtonTick();
        }

        // Owned skins turn the purchase button into an equip button with the label "EQUIP" centred
        // and the currency icon hidden.
        if (ownsSkin)
        {
            PurchaseButton.onClick.AddListener(() => {
                EquipSkin();
               
            });

            // Account for play button
            PurchaseButton.gameObject.GetComponent<Image>().sprite = UIManager.Instance.Buttons[6];

            Price.text = "EQUIP";
            // x is reset to 0 because the icon is hidden. The unowned branch moves the label 55.5
            // to the right to make room for it.
            PriceTransform.localPosition = new Vector3(0f, PriceTransform.localPosition.y, PriceTransform.localPosition.z);
            Icon.gameObject.SetActive(false);
            SparklyButton.gameObject.SetActive(true);

            // Without the shiny version, NoSparklyButton is shown and active, and tapping it
            // equips if needed, then opens the shiny popup for this skin.
            if (!SkinManager.Instance.HasShiny(Skin.ItemID))
            {
                UIManager.Instance.OnClick(NoSparklyButton, () =>
                {
                    if (SkinManager.Instance.GetCurrentSkinName() != itemID.ToLower())
                    {
                        EquipSkin();
                    }


                    SkinManager.Instance.ShinyPopup(false, Skin.ItemID, false, false, true);
                });

                SparklyButton.gameObject.SetActive(false);
                NoSparklyButton.gameObject.SetActive(true);
                NoSparklyButton.enabled = true;
                NoSparklyButton.image.color = GameTools.CreateColor(255, 255, 255, 255);
            }
            else
            {
                // With the shiny version, SparklyButton is shown. Tapping it equips if needed,
                // turns the shiny on through SkinManager, and pushes the avatar update.
                UIManager.Instance.OnClick(SparklyButton, () =>
                {
                    if (SkinManager.Instance.GetCurrentSkinName() != itemID.ToLower())
                    {
                        EquipSkin();
                    }

                    SkinManager.Instance.EnableShiny(Skin.gameObject, true, true, true);
                    UserTools.UpdateAvatarAndLevelAsync(true);
                });

                SparklyButton.gameObject.SetActive(true);
                NoSparklyButton.gameObject.SetActive(false);
                NoSparklyButton.enabled = false;
                NoSparklyButton.image.color = GameTools.CreateColor(255, 255, 255, 255);
            }
        }
        else
        {
            // Unowned skins get a buy action, the price sprite (index 3) and the price from
            // UserTools.
            PurchaseButton.onClick.AddListener(() => {
                PurchaseItem();
            });

            // Account for play button
            PurchaseButton.gameObject.GetComponent<Image>().sprite = UIManager.Instance.Buttons[3];

            // The "n0" format adds group separators and no decimals, so 12500 shows as "12,500" in
            // a culture that uses commas.
            Price.text = UserTools.GetItemPrice(itemID).ToString("n0");
            PriceTransform.localPosition = new Vector3(55.5f, PriceTransform.localPosition.y, PriceTransform.localPosition.z);
            Icon.gameObject.SetActive(true);
            NoSparklyButton.gameObject.SetActive(true);
            // The no-shiny button stays visible but disabled at alpha 104 of 255, about 41
            // percent, to show the option exists once the skin is bought.
            NoSparklyButton.image.color = GameTools.CreateColor(255, 255, 255, 104);
            NoSparklyButton.enabled = false;
            SparklyButton.gameObject.SetActive(false);
        }

        // Golden skins need the pass
        if (!UserTools.HasValleyPass() && Skin.Rarity == "golden" && SceneManager.GetActiveScene().name == "Shop")
        {
            // Golden skins in "Shop" need the Valley Pass; without it the pass button replaces the
            // purchase button, even for an owned skin.
            GalacticPassButton.gameObject.SetActive(true);
            PurchaseButton.gameObject.SetActive(false);
        }

        // Quest, Instagram, invite and video skins each replace the purchase button with their own
        // button, but only in "Shop" and only while unowned.
        if (SkinManager.Instance.IsQuestSkin(itemID))
        {
            if (SceneManager.GetActiveScene().name == "Shop" && !ownsSkin)
            {
                QuestButton.gameObject.SetActive(true);
                PurchaseButton.gameObject.SetActive(false);
            }
        }

        if (SkinManager.Instance.IsInstagramSkin(itemID))
        {
            if (SceneManager.GetActiveScene().name == "Shop" && !ownsSkin)
            {
                InstagramSkin.gameObject.SetActive(true);
                PurchaseButton.gameObject.SetActive(false);
            }
        }

        if (SkinManager.Instance.IsInviteSkin(itemID))
        {
            if (SceneManager.GetActiveScene().name == "Shop" && !ownsSkin)
            {
                Invite.gameObject.SetActive(true);
                PurchaseButton.gameObject.SetActive(false);
            }
        }

        if (SkinManager.Instance.IsVideoSkin(itemID))
        {
            if (SceneManager.GetActiveScene().name == "Shop" && !ownsSkin)
            {
                VideoSkin.gameObject.SetActive(true);
                // Fills the video button's "watched / needed" label.
                UpdateVideoSkinButton();
                PurchaseButton.gameObject.SetActive(false);
            }
        }

        // An unowned chest prize in "Shop" only shows the "found in chests" hint. This check uses
        // the ID without lower-casing.
        if (SceneManager.GetActiveScene().name == "Shop" && !SkinManager.Instance.OwnsSkin(itemID) && Skin.Rarity == "chest-prize")
        {
            HowToGetButton.gameObject.SetActive(true);
            PurchaseButton.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Consumes one shiny charm on the named skin. With none in stock it goes to "ShopItems".
    /// Otherwise it uses the charm, sets "&lt;name&gt;-shiny-enabled" to "true", refreshes the
    /// avatar and the button, then runs two delayed steps: at 0.1 s it rolls the shiny and closes
    /// the popup, and 0.5 s later it shows the effect on the selected skin.
    /// </summary>
    public void UseShinyCharm(string norlerexName, Button button)
    {
        // The popup clone must already be open under MainUI; its "Effects" child is held for the
        // second delayed step.
        GameObject ShinyPopup = GameTools.GetComponentByName<RectTransform>(MainUI, "ShinyPopup(Clone)", true).gameObject;
        GameObject effects = GameTools.GetComponentByName<RectTransform>(ShinyPopup, "Effects", true).gameObject;

        if (UserTools.GetItemCount("shiny-charm") < 1)
        {
            SceneManager.LoadScene("ShopItems");
            return;
        } 
        
        UserTools.ConsumeItem("shiny-charm", 1);
        PlayerPrefs.SetString(norlerexName + "-shiny-enabled", "true");
        UserTools.UpdateAvatarAndLevelAsync(true);
        SkinPurchaseButton(norlerexName);

        GameTools.DoAfter(() =>
        {
            UserTools.ShinyChance(norlerexName, false, true);
            UIManager.Instance.ShowPopup(GameTools.GetComponentByName<RectTransform>(MainUI, "ShinyPopup(Clone)", true).gameObject, false);

            if (SceneManager.GetActiveScene().name == "Shop" || SceneManager.GetActiveScene().name == "MySkins")
            {
                // Restores the start-game behaviour of the equip button in the skin scenes.
                EnableEquipButton();
            }

            GameTools.DoAfter(() =>
            {
                // If the player left the skin scenes during the delay, "Shop" is loaded instead of
                // touching objects from the old scene.
                if (SceneManager.GetActiveScene().name != "Shop" && SceneManager.GetActiveScene().name != "MySkins")
                {
                    SceneManager.LoadScene("Shop");
                    return;
                }

                effects.SetActive(true);
                SlimeBounce(GetSelectedSkinObject());
                SkinManager.Instance.EnableShiny(GetSelectedSkinObject(), true);
                // The sparkly and no-sparkly buttons are switched by hand here, and the sparkly
                // tap is re-registered to turn the shiny on for the selected skin.
                GameTools.GetComponentByName<Button>(MainUI, "SparklyButton", true).gameObject.SetActive(true);
                GameTools.GetComponentByName<Button>(MainUI, "NoSparklyButton", true).gameObject.SetActive(false);

                UIManager.Instance.OnClick(GameTools.GetComponentByName<Button>(MainUI, "SparklyButton", true), () =>
                {
                    SkinManager.Instance.EnableShiny(GetSelectedSkinObject(), true, true, true);
                });
            }, 0.5f, false);

        }, 0.1f, false);
    }

    /// <summary>
    /// A count of 0 reads the stored "video-skin-watch" count, so an explicit zero is never shown
    /// from the argument. With 3 watches stored and 5 needed, the label reads "3/5".
    /// </summary>
    public void UpdateVideoSkinButton(int count = 0)
    {
        Button VideoSkin = GameTools.GetComponentByName<Button>(MainUI, "VideoSkinButton", true);
        int currentCount = count == 0 ? UserTools.GetItemCount("video-skin-watch") : count;
        GameTools.GetComponentByName<Text>(VideoSkin.gameObject, "Price", true).text = currentCount.ToString() + "/" + AdTools.NumSkinVideoWatchesNeeded.ToString();
    }

    /// <summary>
    /// Returns the first page whose Player has exactly this ItemID, or null when none matches. It
    /// assumes every page holds a Player.
    /// </summary>
    private GameObject GetSkin(string id)
    {
        foreach (GameObject skin in SkinScroller.ChildObjects)
        {
            if (skin.GetComponentInChildren<Player>().ItemID == id)
            {
                return skin;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the selected Player's ItemID, or "" when Skins is unset or the page holds no Player.
    /// </summary>
    public string GetSelectedSkinID()
    {
        Player selectedSkin;
        if (Skins != null)
        {
            if (Skins[SkinScroller.CurrentPage] != null && Skins[SkinScroller.CurrentPage].GetComponentInChildren<Player>())
            {
                selectedSkin = Skins[SkinScroller.CurrentPage].GetComponentInChildren<Player>();
                return selectedSkin.ItemID;
            }
        }
        return "";
    }

    /// <summary>
    /// Returns the selected Player's object. Otherwise it returns a new object named "null" with
    /// destruction queued; Unity destroys it after the current frame's update, so callers can still
    /// read its name this frame.
    /// </summary>
    public GameObject GetSelectedSkinObject()
    {
        Player selectedSkin;
        if (Skins != null)
        {
            if (Skins[SkinScroller.CurrentPage] != null && Skins[SkinScroller.CurrentPage].GetComponentInChildren<Player>())
            {
                selectedSkin = Skins[SkinScroller.CurrentPage].GetComponentInChildren<Player>();
                return selectedSkin.gameObject;
            }
        }

        GameObject missing = new GameObject("null");
        Destroy(missing);
        return missing;
    }

    /// <summary>
    /// UseShinyCharm calls this with the default true, and PurchaseItem sets the same field
    /// directly.
    /// </summary>
    public void EnableEquipButton(bool enable = true)
    {
        EquipButtonEnabled = enable;
    }

    /// <summary>
    /// Handles a tap on the equip button. It always plays the select sound and a voice, and gives a
    /// haptic when vibration is on. If the selected skin is already current and the button is
    /// enabled, it starts a game. Otherwise an owned skin becomes current and gets the tick and a
    /// bounce.
    /// </summary>
    public void EquipSkin()
    {
        Player selectedSkin = Skins[SkinScroller.CurrentPage].GetComponentInChildren<Player>();
        string itemID = selectedSkin.GetComponent<Player>().ItemID;
        Button PurchaseButton = GameTools.GetComponentByName<Button>(MainUI, "PurchaseButton", true);

        // Always play the click sound
        AudioManager.Instance.PlaySound("selectItem");

        // Skins whose lower-cased ID contains "-mi" use the mini voice.
        if (itemID.ToLower().Contains("-mi"))
        {
            AudioManager.Instance.PlaySound("miniNorlerexVoice");
        }
        else
        {
            AudioManager.Instance.PlaySound("norlerexVoice");

        }

        // HAPTIC EQUIP SKIN
        if (UIManager.Instance.Vibrate)
			MMVibrationManager.Haptic(HapticTypes.Selection);

        // A second tap on the equipped skin goes to the loading screen and loads "Main". Returning
        // here skips the re-equip below.
        if (EquipButtonEnabled && selectedSkin.ItemID.ToLower() == SkinManager.Instance.GetCurrentSkinName())
        {
            UIManager.Instance.ToGameLoadingScreen();
            UIManager.Instance.AsyncLoad("PurchaseButton", "Main", false);
            return;
        }

        // The lower-cased ID is stored as the current skin, matching the comparison above.
        if (SkinManager.Instance.OwnsSkin(selectedSkin.ItemID.ToLower()))
        {
            SkinManager.Instance.SetCurrentSkin(selectedSkin.ItemID.ToLower());
            Debug.Log("####: " + selectedSkin.ItemID.ToLower());
            Debug.Log("####: " + SkinManager.Instance.GetCurrentSkinName());
            ShowButtonTick();
            SlimeBounce(selectedSkin.gameObject);
        }
    }

    /// <summary>
    /// Hides the price and shows the tick and "Play" on the purchase button. SkinPurchaseButton
    /// turns the price back on on its next call.
    /// </summary>
    private void ShowButtonTick()
    {
        Button PurchaseButton = GameTools.GetComponentByName<Button>(MainUI, "PurchaseButton", true);
        GameTools.GetComponentByName<Text>(PurchaseButton.gameObject, "Price", true).gameObject.SetActive(false);
        GameTools.GetComponentByName<Image>(PurchaseButton.gameObject, "Tick", true).gameObject.SetActive(true);
        GameTools.GetComponentByName<Text>(PurchaseButton.gameObject, "Play", true).gameObject.SetActive(true);
    }

    /// <summary>
    /// Animates every skin page each frame. The selected page grows to its Player's
    /// ShopZoomedInScale, gains 0.1 alpha per frame up to 1, and bobs. Other pages shrink to
    /// ShopZoomedOutScale, lose alpha down to 0.5, and settle from their last bob.
    /// </summary>
    private void SkinTransforms()
    {
        // Only execute in shop and my skins scenes
        if (SceneManager.GetActiveScene().name != "Shop" && SceneManager.GetActiveScene().name != "MySkins") { return; }

        // The bob is 30 * sin(3 * t), with t counted from when the page was selected: amplitude 30
        // units and a period of 2π/3, about 2.1 s. Since sin(0) is 0, a newly selected page starts
        // at the baseline.
        float yValue = 30f;
        float speed = 3f;

        int index = 0;
        foreach (GameObject skin in Skins)
        {
            // Pages without a Player still advance index, so index keeps matching the scroller
            // page number.
            if (skin.GetComponentInChildren<Player>() == null) { index += 1; continue; }

            Player playerComponent = skin.GetComponentInChildren<Player>();
            GameObject player = skin.GetComponentInChildren<Player>().gameObject;
            Color playerColor = player.GetComponent<SpriteRenderer>().color;

            if (index == SkinScroller.CurrentPage)
            {
                // Zooming
                if (player.transform.localScale.x < playerComponent.ShopZoomedInScale)
                {
                    // Growth is ShopZoomSpeed per second using Time.deltaTime, so the speed does
                    // not depend on frame rate. The last step can pass the target by less than one
                    // frame's growth.
                    player.transform.localScale = new Vector3(player.transform.localScale.x + playerComponent.ShopZoomSpeed * Time.deltaTime, player.transform.localScale.y + playerComponent.ShopZoomSpeed * Time.deltaTime, 1f);
                }

                // Fading In
                if (playerColor.a < 1f)
                {
                    // The fade steps by 0.1 per frame rather than per second, so it takes ten
                    // frames from 0 to 1. The ternary clamps it at 1.
                    player.GetComponent<SpriteRenderer>().color = playerColor.a + 0.1f <= 1f ? 
                        new Color(playerColor.r, playerColor.g, playerColor.b, playerColor.a + 0.1f) : new Color(playerColor.r, playerColor.g, playerColor.b, 1f);
                }

                // Up and down
                player.transform.localPosition = new Vector3(player.transform.localPosition.x, initialPlayerPosition.y + (yValue * Mathf.Sin(speed * (Time.time - currentTime))), player.transform.localPosition.z);
            }
            else
            {
                // Zooming
                if (player.transform.localScale.x > playerComponent.ShopZoomedOutScale)
                {
                    player.transform.localScale = new Vector3(
                        player.transform.localScale.x - playerComponent.ShopZoomSpeed * Time.deltaTime, 
                        player.transform.localScale.y - playerComponent.ShopZoomSpeed * Time.deltaTime, 1f);
                }

                // Fading out
                if (playerColor.a > 0.5f)
                {
                    player.GetComponent<SpriteRenderer>().color = playerColor.a - 0.1f >= 0.5f ? 
                        new Color(playerColor.r, playerColor.g, playerColor.b, playerColor.a - 0.1f) : new Color(playerColor.r, playerColor.g, playerColor.b, 0.5f);
                }

                // Up and down
                
                if (Mathf.Abs(player.transform.localPosition.y - initialPlayerPosition.y) > 1.5f)
                {
                    player.transform.localPosition = new Vector3(
                        player.transform.localPosition.x, 
                        initialPlayerPosition.y + yValue * Mathf.Sin(speed * (Time.time - previousTime)), 
                        player.transform.localPosition.z
                    );
                }
            }

            index += 1;
        }
    }

    /// <summary>
    /// Runs on each page change in "ShopCoins". Pages 0 to 3 each set a heading, a price label and
    /// a purchase flow: a payment-method popup with a card option and a crypto option, each of
    /// which starts currency polling and opens an external payment page for that package. Other
    /// page numbers only update previousSkinIndex.
    /// </summary>
    private void CoinSelection()
    {
        // Do not execute when not coin scene
        if (SceneManager.GetActiveScene().name != "ShopCoins") { return; }

        // Do not execute the rest unless necessary
        if (SkinScroller.CurrentPage == previousSkinIndex) { return; }

        previousTime = currentTime;
        currentTime = Time.time;

        // The 500 by 980 hit areas are set once per DoOnce key "coin-item-hitboxes", not on every
        // page change.
        if (GameTools.DoOnce("coin-item-hitboxes"))
        {
            foreach (GameObject g in Skins)
            {
                g.GetComponent<RectTransform>().sizeDelta = new Vector2(500f, 980f);
            }
        }

        // A new poller is created on each page change, and every handler registered below shares
        // the one created for that page.
        SimpleCurrencyPoller poller = new SimpleCurrencyPoller();
        int buttonSceneIndex = SkinScroller.CurrentPage;
        Button PurchaseButton = GameTools.GetComponentByName<Button>(MainUI, "PurchaseButton", true);
        Button WatchAdButton = GameTools.GetComponentByName<Button>(MainUI, "WatchAdButton", true);

        // Page 0 is 10,000 Lucky Stars; pages 1, 2 and 3 follow the same steps with their own
        // amount, price label and item name.
        if (buttonSceneIndex == 0)
        {
            PurchaseButton.gameObject.SetActive(true);
            WatchAdButton.gameObject.SetActive(false);
            GameTools.GetComponentByName<Text>(MainUI, "SkinHeading", true).text = "10,000 Lucky Stars";
            PurchaseButton.GetComponentInChildren<Text>().text = "$0.99";
            // The purchase button opens the payment-method popup through UIManager.OnClick; no
            // coins are granted here.
            UIManager.Instance.OnClick(PurchaseButton, () =>
            {
                UIManager.Instance.ShowPopup(UIManager.Instance.PaymentMethodPopup, true);
            });

            // The card option swaps the button's text for its "Loading" image, starts polling,
            // then opens the external card page. The stored "playfab-id" preference and the
            // package name are appended as its reference.
            UIManager.Instance.OnClick(GameTools.GetComponentByName<Button>(UIManager.Instance.PaymentMethodPopup, "CardButton", true), () =>
            {
                GameTools.GetComponentByName<Text>(GameTools.GetComponentByName<Button>(UIManager.Instance.PaymentMethodPopup, "CardButton", true).gameObject, "Text", true).gameObject.SetActive(false);
                GameTools.GetComponentByName<Image>(GameTools.GetComponentByName<Button>(UIManager.Instance.PaymentMethodPopup, "CardButton", true).gameObject, "Loading", true).gameObject.SetActive(true);
                poller.StartPollingAfterPurchase();
                Application.OpenURL("https://buy.stripe.com/PAYMENT_LINK_ID_1?client_reference_id=" + PlayerPrefs.GetString("playfab-id") + "_10000luckystars");
            });

            // The crypto option replaces the payment-method popup with the crypto options popup
            // and registers both crypto buttons only when this handler runs.
            UIManager.Instance.OnClick(GameTools.GetComponentByName<Button>(UIManager.Instance.PaymentMethodPopup, "CryptoButton", true), () =>
            {
                UIManager.Instance.ShowPopup(UIManager.Instance.PaymentMethodPopup, false);
                UIManager.Instance.ShowPopup(UIManager.Instance.CryptoOptionsPopup, true);

                UIManager.Instance.OnClick(GameTools.GetComponentByName<Button>(UIManager.Instance.CryptoOptionsPopup, "CHMBPaymentButton", true), () =>
                {
                    poller.StartPollingAfterPurchase();
                    // The link carries the stored player id, the item name and the price, plus
                    // logo and image addresses for the external page.
                    Application.OpenURL("https://chmb-pay.example/web3/payment/CHMB.html?playfab-id=" 
                        + PlayerPrefs.GetString("playfab-id") + "&item-name=10000luckystars&item-price=0.99"
                        + "&logo-url=https://assets.example/img/jj-logo.png"
                        + "&image-url=https://assets.example/img/coins1.png");
                });

                UIManager.Instance.OnClick(GameTools.GetComponentByName<Button>(UIManager.Instance.CryptoOptionsPopup, "USDCPaymentButton", true), () =>
                {
                    poller.StartPollingAfterPurchase();
                    Application.OpenURL("https://usdc-pay.example/web3/payment/USDC.html?playfab-id="
                        + PlayerPrefs.GetString("playfab-id") + "&item-name=10000luckystars&item-price=0.99"
                        + "&logo-url=https://assets.example/img/jj-logo.png"
                        + "&image-url=https://assets.example/img/coins1.png");
                });
            });
        }
        // The 50,000 Lucky Stars package.
        if (buttonSceneIndex == 1)
        {
            PurchaseButton.gameObject.SetActive(true);
            WatchAdButton.gameObject.SetActive(false);
            GameTools.GetComponentByName<Text>(MainUI, "SkinHeading", true).text = "50,000 Lucky Stars";
            PurchaseButton.GetComponentInChildren<Text>().text = "$4.99";
            UIManager.Instance.OnClick(PurchaseButton, () =>
            {
                UIManager.Instance.ShowPopup(UIManager.Instance.PaymentMethodPopup, true);
            });

            UIManager.Instance.OnClick(GameTools.GetComponentByName<Button>(UIManager.Instance.PaymentMethodPopup, "CardButton", true), () =>
            {
                GameTools.GetComponentByName<Text>(GameTools.GetComponentByName<Button>(UIManager.Instance.PaymentMethodPopup, "CardButton", true).gameObject, "Text", true).gameObject.SetActive(false);
                GameTools.GetComponentByName<Image>(GameTools.GetComponentByName<Button>(UIManager.Instance.PaymentMethodPopup, "CardButton", true).gameObject, "Loading", true).gameObject.SetActive(true);
                poller.StartPollingAfterPurchase();
                Application.OpenURL("https://buy.stripe.com/PAYMENT_LINK_ID_2?client_reference_id=" + PlayerPrefs.GetString("playfab-id") + "_50000luckystars");
            });

            UIManager.Instance.OnClick(GameTools.GetComponentByName<Button>(UIManager.Instance.PaymentMethodPopup, "CryptoButton", true), () =>
            {
                UIManager.Instance.ShowPopup(UIManager.Instance.PaymentMethodPopup, false);
                UIManager.Instance.ShowPopup(UIManager.Instance.CryptoOptionsPopup, true);

                UIManager.Instance.OnClick(GameTools.GetComponentByName<Button>(UIManager.Instance.CryptoOptionsPopup, "CHMBPaymentButton", true), () =>
                {
                    poller.StartPollingAfterPurchase();
                    Application.OpenURL("https://chmb-pay.example/web3/payment/CHMB.html?playfab-id=" 
                        + PlayerPrefs.GetString("playfab-id") + "&item-name=50000luckystars&item-price=4.99"
                        + "&logo-url=https://assets.example/img/jj-logo.png"
                        + "&image-url=https://assets.example/img/coins2.png");
                });

                UIManager.Instance.OnClick(GameTools.GetComponentByName<Button>(UIManager.Instance.CryptoOptionsPopup, "USDCPaymentButton", true), () =>
                {
                    poller.StartPollingAfterPurchase();
                    Application.OpenURL("https://usdc-pay.example/web3/payment/USDC.html?playfab-id="
                        + PlayerPrefs.GetString("playfab-id") + "&item-name=50000luckystars&item-price=4.99"
                        + "&logo-url=https://assets.example/img/jj-logo.png"
                        + "&image-url=https://assets.example/img/coins2.png");
                });

                // This return exits only the crypto-option handler, not CoinSelection.
                return;
            });
        }
        // The 250,000 Lucky Stars package.
        if (buttonSceneIndex == 2)
        {
            PurchaseButton.gameObject.SetActive(true);
            WatchAdButton.gameObject.SetActive(false);
            GameTools.GetComponentByName<Text>(MainUI, "SkinHeading", true).text = "250,000 Lucky Stars";
            PurchaseButton.GetComponentInChildren<Text>().text = "$19.99";
            UIManager.Instance.OnClick(PurchaseButton, () =>
            {
                UIManager.Instance.ShowPopup(UIManager.Instance.PaymentMethodPopup, true);
            });

            UIManager.Instance.OnClick(GameTools.GetComponentByName<Button>(UIManager.Instance.PaymentMethodPopup, "CardButton", true), () =>
            {
                GameTools.GetComponentByName<Text>(GameTools.GetComponentByName<Button>(UIManager.Instance.PaymentMethodPopup, "CardButton", true).gameObject, "Text", true).gameObject.SetActive(false);
                GameTools.GetComponentByName<Image>(GameTools.GetComponentByName<Button>(UIManager.Instance.PaymentMethodPopup, "CardButton", true).gameObject, "Loading", true).gameObject.SetActive(true);
                poller.StartPollingAfterPurchase();
                Application.OpenURL("https://buy.stripe.com/PAYMENT_LINK_ID_3?client_reference_id=" + PlayerPrefs.GetString("playfab-id") + "_250000luckystars");
            });

            UIManager.Instance.OnClick(GameTools.GetComponentByName<Button>(UIManager.Instance.PaymentMethodPopup, "CryptoButton", true), () =>
            {
                UIManager.Instance.ShowPopup(UIManager.Instance.PaymentMethodPopup, false);
                UIManager.Instance.ShowPopup(UIManager.Instance.CryptoOptionsPopup, true);

                UIManager.Instance.OnClick(GameTools.GetComponentByName<Button>(UIManager.Instance.CryptoOptionsPopup, "CHMBPaymentButton", true), () =>
                {
                    poller.StartPollingAfterPurchase();
                    Application.OpenURL("https://chmb-pay.example/web3/payment/CHMB.html?playfab-id=" 
                        + PlayerPrefs.GetString("playfab-id") + "&item-name=250000luckystars&item-price=19.99"
                        + "&logo-url=https://assets.example/img/jj-logo.png"
                        + "&image-url=https://assets.example/img/coins3.png");
                });

                UIManager.Instance.OnClick(GameTools.GetComponentByName<Button>(UIManager.Instance.CryptoOptionsPopup, "USDCPaymentButton", true), () =>
                {
                    poller.StartPollingAfterPurchase();
                    Application.OpenURL("https://usdc-pay.example/web3/payment/USDC.html?playfab-id="
                        + PlayerPrefs.GetString("playfab-id") + "&item-name=250000luckystars&item-price=19.99"
                        + "&logo-url=https://assets.example/img/jj-logo.png"
                        + "&image-url=https://assets.example/img/coins3.png");
                });
            });
        }
        // The 500,000 Lucky Stars package.
        if (buttonSceneIndex == 3)
        {
            PurchaseButton.gameObject.SetActive(true);
            WatchAdButton.gameObject.SetActive(false);
            GameTools.GetComponentByName<Text>(MainUI, "SkinHeading", true).text = "500,000 Lucky Stars";
            PurchaseButton.GetComponentInChildren<Text>().text = "$34.99";
            UIManager.Instance.OnClick(PurchaseButton, () =>
            {
                UIManager.Instance.ShowPopup(UIManager.Instance.PaymentMethodPopup, true);
            });

            UIManager.Instance.OnClick(GameTools.GetComponentByName<Button>(UIManager.Instance.PaymentMethodPopup, "CardButton", true), () =>
            {
                GameTools.GetComponentByName<Text>(GameTools.GetComponentByName<Button>(UIManager.Instance.PaymentMethodPopup, "CardButton", true).gameObject, "Text", true).gameObject.SetActive(false);
                GameTools.GetComponentByName<Image>(GameTools.GetComponentByName<Button>(UIManager.Instance.PaymentMethodPopup, "CardButton", true).gameObject, "Loading", true).gameObject.SetActive(true);
                poller.StartPollingAfterPurchase();
                Application.OpenURL("https://buy.stripe.com/PAYMENT_LINK_ID_4?client_reference_id=" + PlayerPrefs.GetString("playfab-id") + "_500000luckystars");
            });

            UIManager.Instance.OnClick(GameTools.GetComponentByName<Button>(UIManager.Instance.PaymentMethodPopup, "CryptoButton", true), () =>
            {
                UIManager.Instance.ShowPopup(UIManager.Instance.PaymentMethodPopup, false);
                UIManager.Instance.ShowPopup(UIManager.Instance.CryptoOptionsPopup, true);

                UIManager.Instance.OnClick(GameTools.GetComponentByName<Button>(UIManager.Instance.CryptoOptionsPopup, "CHMBPaymentButton", true), () =>
                {
                    poller.StartPollingAfterPurchase();
                    Application.OpenURL("https://chmb-pay.example/web3/payment/CHMB.html?playfab-id=" 
                        + PlayerPrefs.GetString("playfab-id") + "&item-name=500000luckystars&item-price=34.99"
                        + "&logo-url=https://assets.example/img/jj-logo.png"
                        + "&image-url=https://assets.example/img/coins4.png");
                });

                UIManager.Instance.OnClick(GameTools.GetComponentByName<Button>(UIManager.Instance.CryptoOptionsPopup, "USDCPaymentButton", true), () =>
                {
                    poller.StartPollingAfterPurchase();
                    Application.OpenURL("https://usdc-pay.example/web3/payment/USDC.html?playfab-id="
                        + PlayerPrefs.GetString("playfab-id") + "&item-name=500000luckystars&item-price=34.99"
                        + "&logo-url=https://assets.example/img/jj-logo.png"
                        + "&image-url=https://assets.example/img/coins4.png");
                });
            });
        }

        // Marks this page handled so the popups are not re-registered every frame.
        previousSkinIndex = SkinScroller.CurrentPage;
    }

    private void GrantCoins()
    {
    }

    /// <summary>
    /// Buys the item on the current page through UserTools.PurchaseItem, which also receives the
    /// button. On success it updates the scene's display and plays the purchase animation. In
    /// "ShopItems" and "ShopChests" the button is disabled for 2 s whether or not the purchase went
    /// through.
    /// </summary>
    private void PurchaseItem()
    {
        Button pButton = GameTools.GetComponentByName<Button>(MainUI, "PurchaseButton", true);
        string sceneName = SceneManager.GetActiveScene().name;
        string itemName = ""; // instead of skin
        string itemRarity = "";
        // In "Shop" the item is the Player's ItemID and rarity. In the chest and item shops it is
        // the page's _Data.ID, and the rarity stays "".
        if (sceneName == "Shop")
        {
            itemName = SkinScroller.ChildObjects[SkinScroller.CurrentPage].GetComponentInChildren<Player>().ItemID;
        }

        if (sceneName == "Shop")
        {
            itemRarity = SkinScroller.ChildObjects[SkinScroller.CurrentPage].GetComponentInChildren<Player>().Rarity;
        }
        else if (sceneName == "ShopChests" || sceneName == "ShopItems")
        {
            itemName = SkinScroller.ChildObjects[SkinScroller.CurrentPage].GetComponent<_Data>().ID;
        }

        if (UserTools.PurchaseItem(itemName, pButton))
        {
            // Update Quantity
            if (!UserTools.itemIsDurable(itemName) && sceneName == "ShopItems")
            {
                // Consumable items show the stored count plus one; durable items skip the quantity
                // update.
                UpdateItemQty(true);
            }

            if (sceneName == "ShopItems")
            {
                UpdateFuelTankButtons();
            }

            if (sceneName == "Shop")
            {
                // After buying a skin the button is rebuilt as an equip button and the skin is
                // equipped straight away. EquipButtonEnabled is then set to true so the next tap
                // on it starts a game, and rank XP is granted by the skin's rarity.
                SkinPurchaseButton(itemName);
                EquipSkin();
                EquipButtonEnabled = true;
                
                RankManager.Instance.SkinXP(itemRarity);
            }

            // Buying any chest item other than "chest" disables the open-chests button through
            // UIManager and scrolls back to page 0 after 1 s.
            if (sceneName == "ShopChests" && itemName != "chest")
            {
                // Condition to remove chest home popup
                UIManager.Instance.EnableOpenChestsButton(false);
                
                GameTools.DoAfter(() =>
                {
                    SkinScroller.GoToScreen(0);
                }, 1f, false);
            }

            PurchaseItemAnimation();
        }

        // Recently added
        if (sceneName == "ShopItems" || sceneName == "ShopChests")
        {
            // The 2-second lock blocks repeated taps during the purchase animation.
            pButton.interactable = false;
            GameTools.DoAfter(() =>
            {
                ActivateButton(pButton);
            }, 2f, false);
        }
    }

    /// <summary>
    /// The button may be destroyed by a scene change during the delay. Unity's overloaded null
    /// check also treats destroyed objects as null.
    /// </summary>
    public void ActivateButton(Button button)
    {
        if (button != null)
        {
            button.interactable = true;
        }
    }

    /// <summary>
    /// Writes "You own N &lt;id&gt;" to both quantity labels, with dashes turned into spaces and an
    /// "s" added unless N is 1. "shiny-charm" with 1 shows "You own 1 shiny charm"; with 3 it shows
    /// "You own 3 shiny charms".
    /// </summary>
    public void UpdateItemQty(bool newItemPurchased = false)
    {
        string id = SkinScroller.ChildObjects[SkinScroller.CurrentPage].GetComponent<_Data>().ID;
        // newItemPurchased adds one to the stored count.
        int qty = newItemPurchased ? UserTools.GetItemCount(id) + 1 : UserTools.GetItemCount(id);
        string plural = qty == 1 ? "" : "s";
        id = id.Replace('-', ' ');
        GameTools.GetComponentByName<Text>(MainUI, "QtyOwned", true).text = "You own " + qty.ToString() + " " + id + plural;
        GameTools.GetComponentByName<Text>(MainUI, "CHMBQtyOwned", true).text = "You own " + qty.ToString() + " " + id + plural;
    }

    /// <summary>
    /// Only the two fuel tank pages are affected. Both purchase buttons are hidden, and the
    /// disabled button reads "Owned" when the tank on this page is already upgraded.
    /// </summary>
    public void UpdateFuelTankButtons()
    {
        string itemName = SkinScroller.ChildObjects[SkinScroller.CurrentPage].GetComponent<_Data>().ID;
        if (itemName != "silver_fuel_tank" && itemName != "gold_fuel_tank")
        {
            return;
        }

        Button pButton = GameTools.GetComponentByName<Button>(MainUI, "PurchaseButton", true);
        Button cButton = GameTools.GetComponentByName<Button>(MainUI, "CHMBPurchaseButton", true);
        pButton.gameObject.SetActive(false);
        cButton.gameObject.SetActive(false);

        if ((UserTools.HasFuelTankUpgrade("silver_fuel_tank") && itemName == "silver_fuel_tank") ||
            (UserTools.HasFuelTankUpgrade("gold_fuel_tank") && itemName == "gold_fuel_tank")) 
        {

            Button disabledButton = GameTools.GetComponentByName<Button>(MainUI, "DisabledButton", true);
            disabledButton.gameObject.SetActive(true);
            disabledButton.GetComponentInChildren<Text>().text = "Owned";
        }
    }

    /// <summary>
    /// Bounces the purchased object and plays the select sound. fromSkinManager bounces the current
    /// page's Player, while the item shops bounce the page's "ItemImage". Confetti follows in
    /// "Shop" and for either fuel tank.
    /// </summary>
    public void PurchaseItemAnimation(bool fromSkinManager = false)
    {
        string sceneName = SceneManager.GetActiveScene().name;
        GameObject g = null;
        _Data data = null;

        if (fromSkinManager)
        {
            g = Skins[SkinScroller.CurrentPage].GetComponentInChildren<Player>().gameObject;
        }
        else if (sceneName == "ShopItems" || sceneName == "ShopChests")
        {
            g = GameTools.GetComponentByName<Image>(SkinScroller.ChildObjects[SkinScroller.CurrentPage], "ItemImage", true).gameObject;
        }

        // The _Data on the current page is read for the fuel tank check below. The "Shop" test
        // comes first in that condition, so data is not dereferenced in "Shop".
        data = Skins[SkinScroller.CurrentPage].GetComponentInChildren<_Data>();
        AudioManager.Instance.PlaySound("selectItem");

        SlimeBounce(g);

        if (sceneName == "Shop" || data.ID == "silver_fuel_tank" || data.ID == "gold_fuel_tank")
        {
            UIManager.Instance.SpawnGoldConfetti();
        }
    }

    /// <summary>
    /// Coroutine that animates a copy of the item image for 2 s in the item and chest shops, then
    /// destroys the copy. Its steps are per frame rather than per second, so the distance covered
    /// depends on frame rate.
    /// </summary>
    IEnumerator PurchaseItemRoutine()
    {
        const float delay = 2f;
        float initialTime = Time.time;
        float fadeSpeed = 0.012f;
        float moveSpeed = 0.185f;
        float shrinkSpeed = 0.010f;
        string sceneName = SceneManager.GetActiveScene().name;
        GameObject theItem = null;

        // Get copy
        if (sceneName == "ShopItems" || sceneName == "ShopChests")
        {
            theItem = GameTools.GetComponentByName<Image>(SkinScroller.ChildObjects[SkinScroller.CurrentPage], "ItemImage", true).gameObject;
        }

        // The copy is parented to the scroller, so the original page image stays in place while
        // the copy fades out.
        GameObject itemDupe = sceneName == "ShopItems" || sceneName == "ShopChests" ? Instantiate(theItem, SkinScroller.transform) : null;
        Image itemImage = null;

        if (sceneName == "ShopItems" || sceneName == "ShopChests")
        {
            itemImage = itemDupe.GetComponentInChildren<Image>();
        }

        SlimeBounce(theItem);
        while (Time.time - initialTime <= delay)
        {
            // Move Image 
            if (sceneName == "ShopItems" || sceneName == "ShopChests")
            {
                // Each frame alpha drops by 0.012, clamped at 0. Starting from 1, the copy is
                // fully clear after 84 frames, about 1.4 s at 60 frames per second.
                float newAlpha = itemImage.color.a - fadeSpeed < 0f ? 0f : itemImage.color.a - fadeSpeed;
                // Width shrinks by both shrinkSpeed and fadeSpeed (0.022 per frame) and height by
                // a further 0.010. From scale 1, one frame gives 0.978 wide and 0.968 high.
                float newScale = itemDupe.transform.localScale.x - shrinkSpeed < 0 ? 0f : itemDupe.transform.localScale.x - shrinkSpeed - fadeSpeed;

                itemImage.color = new Color(itemImage.color.r, itemImage.color.g, itemImage.color.b, newAlpha);
                itemDupe.transform.position = new Vector3(itemDupe.transform.position.x, itemDupe.transform.position.y - moveSpeed, 0f);
                itemDupe.transform.localScale = new Vector3(newScale, newScale - shrinkSpeed, 0f);
            }
            yield return null;
        }

        if (itemDupe != null)
        {
            Destroy(itemDupe);
        }
    }

    /// <summary>
    /// Coroutine for the "PurchaseEffect" object. It moves it to y 55, shrinks its scale by 0.25
    /// per frame through zero down to -5, grows it back to 1, then parks it at y -10000. Starting
    /// from 1, each leg takes 24 frames.
    /// </summary>
    IEnumerator PurchaseItemEffect()
    {
        float yTop = 55f;
        float hidePosY = -10000f;
        float maxSize = -5;
        float minSize = 1f;
        float speed = 0.25f;

        GameObject mainEffect = GameTools.GetComponentByName<Transform>(MainUI, "PurchaseEffect", true).gameObject;
        mainEffect.transform.localPosition = new Vector3(mainEffect.transform.localPosition.x, yTop, 0f);

        while (mainEffect.transform.localScale.x > maxSize)
        {
            float newScale = mainEffect.transform.localScale.x - speed;
            mainEffect.transform.localScale = new Vector3(newScale, newScale, newScale);
            yield return null;
        }

        while (mainEffect.transform.localScale.x < minSize)
        {
            float newScale = mainEffect.transform.localScale.x + speed;
            mainEffect.transform.localScale = new Vector3(newScale, newScale, newScale);
            yield return null;
        }
        
        if (mainEffect != null)
        {
            mainEffect.transform.localPosition = new Vector3(mainEffect.transform.localPosition.x, hidePosY, 0f);
        }
    }

    /// <summary>
    /// Pulses the object through UIManager, then bursts slime at its position after 0.4 s. The
    /// burst is skipped if the object has been destroyed in the meantime.
    /// </summary>
    public void SlimeBounce(GameObject obj)
    {
        UIManager.Instance.PulseObject(obj, 0.3f, 1.4f, 1, true);
        GameTools.DoAfter(() =>
        {
            if (obj != null)
            {
                SlimeManager.Instance.SlimeBurst(obj.transform.position);
            }
        }, 0.4f, false);
    }

    /// <summary>
    /// Bounces the "ItemImage" found on the scroller's current page object.
    /// </summary>
    public void ChestSlimeBounce()
    {
        GameObject item = GameTools.GetComponentByName<Transform>(SkinScroller.CurrentPageObject().gameObject, "ItemImage", true).gameObject;
        SlimeBounce(item);
    }

    /// <summary>
    /// Runs on each page change in "ShopChests". Page 0 shows the open-chest button, page 1 buys
    /// one chest and page 2 buys ten, with prices from UserTools.
    /// </summary>
    private void ChestSelection()
    {
        // Do not execute this function if not within a skins page
        if (SceneManager.GetActiveScene().name != "ShopChests") { return; }

        // Do not execute the rest unless necessary
        if (SkinScroller.CurrentPage == previousSkinIndex) { return; }

        previousTime = currentTime;
        currentTime = Time.time;

        Button pButton = GameTools.GetComponentByName<Button>(MainUI, "PurchaseButton", true);
        Button wAdButton = GameTools.GetComponentByName<Button>(MainUI, "WatchAdButton", true);
        Button oChestButton = GameTools.GetComponentByName<Button>(MainUI, "OpenChestButton", true);

        // With the Valley Pass, the scroller's child at index 1 is removed twice, a single time
        // per scene: the first call takes the one-chest page and the second takes the ten-chest
        // page, which has shifted into index 1.
        if (!chestsGalacticPassChecked && UserTools.HasValleyPass())
        {
            chestsGalacticPassChecked = true;
            GameObject go;
            SkinScroller.RemoveChild(1, out go);
            SkinScroller.RemoveChild(1, out go);
        }

        switch (SkinScroller.CurrentPage)
        {
            case 0:
                pButton.gameObject.SetActive(false);
                oChestButton.gameObject.SetActive(true);
                GameTools.GetComponentByName<Text>(MainUI, "SkinHeading", true).text = "Open a Chest";

                if (UserTools.HasValleyPass())
                {
                    // With the pass, the quantity label under UIManager's UI is hidden on page 0.
                    GameTools.GetComponentByName<RectTransform>(UIManager.Instance.UI, "QtyOwned", true).gameObject.SetActive(false);
                }

                break;
            case 1:
                pButton.gameObject.SetActive(true);
                wAdButton.gameObject.SetActive(false);
                oChestButton.gameObject.SetActive(false);
                GameTools.GetComponentByName<Text>(MainUI, "SkinHeading", true).text = "Buy a Chest";
                pButton.GetComponentInChildren<Text>().text = UserTools.GetItemPrice("chest").ToString("n0");
                break;
            case 2:
                pButton.gameObject.SetActive(true);
                wAdButton.gameObject.SetActive(false);
                oChestButton.gameObject.SetActive(false);
                GameTools.GetComponentByName<Text>(MainUI, "SkinHeading", true).text = "Buy 10 Chests";
                pButton.GetComponentInChildren<Text>().text = UserTools.GetItemPrice("10-chests").ToString("n0");
                break;
        }
        previousSkinIndex = SkinScroller.CurrentPage;
    }

    /// <summary>
    /// Runs on each page change in "ShopItems". It resets the purchase button and glow, shows the
    /// in-game price, then the switch on the page's _Data.ID sets the text, glow colour and which
    /// purchase button shows. Items not named in the switch keep only the price and glow.
    /// </summary>
    void ItemSelection()
    {
        // Do not execute this function if not within a skins page
        if (SceneManager.GetActiveScene().name != "ShopItems") { return; }

        // Do not execute the rest unless necessary
        if (SkinScroller.CurrentPage == previousSkinIndex) { return; }

        string itemName = SkinScroller.ChildObjects[SkinScroller.CurrentPage].GetComponent<_Data>().ID;
        previousTime = currentTime;
        currentTime = Time.time;

        // The 980-high hit areas are set once per DoOnce key "item-hitboxes".
        if (GameTools.DoOnce("item-hitboxes"))
        {
            if (SceneManager.GetActiveScene().name != "ShopChests")
            {
                foreach (GameObject g in Skins)
                {
                    g.GetComponent<RectTransform>().sizeDelta = new Vector2(500f, 980f);
                }
            }
        }

        Button PurchaseButton = GameTools.GetComponentByName<Button>(MainUI, "PurchaseButton", true);
        Button CHMBPurchaseButton = GameTools.GetComponentByName<Button>(MainUI, "CHMBPurchaseButton", true);
        // Undoes the 2-second lock that PurchaseItem may have left on the button.
        PurchaseButton.interactable = true;

        PurchaseButton.gameObject.SetActive(true);
        Text PriceText = GameTools.GetComponentByName<Text>(PurchaseButton.gameObject, "Price", true);
        // "n0" shows the price with group separators and no decimals.
        int itemPrice = UserTools.GetItemPrice(itemName);
        PriceText.text = itemPrice.ToString("n0");

        // Shared by whichever external-payment handler this page change registers.
        SimpleCurrencyPoller poller = new SimpleCurrencyPoller();

        Button disabledButton = GameTools.GetComponentByName<Button>(MainUI, "DisabledButton", true);
        disabledButton.gameObject.SetActive(false);

        // Every item starts at glow intensity 0.15, and each case then sets the colour by rarity.
        GameTools.GetComponentByName<Light>(MainUI, "RarityGlow", true).intensity = 0.15f;

        switch (itemName)
        {
            // Shield and magnet are bought with the in-game price and show the owned count. Their
            // descriptions read the use times from GameTools.
            case "shield":
                GameTools.GetComponentByName<Text>(MainUI, "SkinHeading", true).text = "Shield";
                GameTools.GetComponentByName<Text>(MainUI, "SkinSubHeading", true).text = "Protects you from all dangers for " + GameTools.ShieldItemUseTime + " seconds.";
                GameTools.GetComponentByName<Text>(MainUI, "QtyOwned", true).gameObject.SetActive(true);
                GameTools.GetComponentByName<Light>(MainUI, "RarityGlow", true).color = GameTools.CreateColor(22, 140, 240, 255); // Rare

                UpdateItemQty();

                PurchaseButton.gameObject.SetActive(true);
                CHMBPurchaseButton.gameObject.SetActive(false);
                break;
            case "magnet":
                GameTools.GetComponentByName<Text>(MainUI, "SkinHeading", true).text = "Magnet";
                GameTools.GetComponentByName<Text>(MainUI, "SkinSubHeading", true).text = "Attracts jelly & Lucky Stars for " + GameTools.MagnetItemUseTime + " seconds.";
                GameTools.GetComponentByName<Text>(MainUI, "QtyOwned", true).gameObject.SetActive(true);
                GameTools.GetComponentByName<Light>(MainUI, "RarityGlow", true).color = GameTools.CreateColor(22, 140, 240, 255); // Rare

                UpdateItemQty();

                PurchaseButton.gameObject.SetActive(true);
                CHMBPurchaseButton.gameObject.SetActive(false);
                break;
            // The shiny charm hides the normal button and shows the CHMB button with its own price
            // label. Tapping it starts polling, swaps the price for "Loading" and opens the
            // external payment page.
            case "shiny-charm":
                GameTools.GetComponentByName<Text>(MainUI, "SkinHeading", true).text = "Shiny Charm";
                GameTools.GetComponentByName<Text>(MainUI, "SkinSubHeading", true).text = "Make one of your Norlerex shiny";
                GameTools.GetComponentByName<Text>(MainUI, "CHMBQtyOwned", true).gameObject.SetActive(true);
                GameTools.GetComponentByName<Light>(MainUI, "RarityGlow", true).color = GameTools.CreateColor(162, 0, 255, 255); // Epic
                UpdateItemQty();

                PurchaseButton.gameObject.SetActive(false);
                CHMBPurchaseButton.gameObject.SetActive(true);
                GameTools.GetComponentByName<Text>(CHMBPurchaseButton.gameObject, "Price", true).text = "$7.49";

                UIManager.Instance.OnClick(CHMBPurchaseButton, () => 
                {
                    poller.StartPollingAfterPurchase();
                    GameTools.GetComponentByName<Text>(GameTools.GetComponentByName<Button>(MainUI, "CHMBPurchaseButton", true).gameObject, "Price", true).gameObject.SetActive(false);
                    GameTools.GetComponentByName<Image>(GameTools.GetComponentByName<Button>(MainUI, "CHMBPurchaseButton", true).gameObject, "Loading", true).gameObject.SetActive(true);
                    Application.OpenURL("https://chmb-pay.example/web3/payment/CHMB.html?playfab-id=" + PlayerPrefs.GetString("playfab-id") + "&item-name=shiny-charm&item-price=9.99&logo-url=https://assets.example/img/jj-logo.png&image-url=https://assets.example/img/gp-ticket.png");
                });
                break;
            // The silver tank shows "Owned" once upgraded; otherwise it is sold through the CHMB
            // button.
            case "silver_fuel_tank":
                GameTools.GetComponentByName<Text>(MainUI, "SkinHeading", true).text = "Silver Jelly Tank";
                GameTools.GetComponentByName<Text>(MainUI, "SkinSubHeading", true).text = "Holds 50% more jelly fuel, permanently.";
                GameTools.GetComponentByName<Text>(MainUI, "CHMBQtyOwned", true).gameObject.SetActive(false);
                GameTools.GetComponentByName<Light>(MainUI, "RarityGlow", true).color = GameTools.CreateColor(194, 22, 240, 255); // Epic

                // UpdateFuelTankButtons repeats the same hide-and-"Owned" step for this page.
                if (UserTools.HasFuelTankUpgrade(itemName))
                {
                    PurchaseButton.gameObject.SetActive(false);
                    disabledButton.gameObject.SetActive(true);
                    CHMBPurchaseButton.gameObject.SetActive(false);
                    disabledButton.GetComponentInChildren<Text>().text = "Owned";
                    UpdateFuelTankButtons();
                }
                else 
                {
                    PurchaseButton.gameObject.SetActive(false);
                    CHMBPurchaseButton.gameObject.SetActive(true);
                    GameTools.GetComponentByName<Text>(CHMBPurchaseButton.gameObject, "Price", true).text = "$14.99";
                    UIManager.Instance.OnClick(CHMBPurchaseButton, () =>
                    {
                        poller.StartPollingAfterPurchase();
                        GameTools.GetComponentByName<Text>(GameTools.GetComponentByName<Button>(MainUI, "CHMBPurchaseButton", true).gameObject, "Price", true).gameObject.SetActive(false);
                        GameTools.GetComponentByName<Image>(GameTools.GetComponentByName<Button>(MainUI, "CHMBPurchaseButton", true).gameObject, "Loading", true).gameObject.SetActive(true);
                        Application.OpenURL("https://chmb-pay.example/web3/payment/CHMB.html?playfab-id=" + PlayerPrefs.GetString("playfab-id") + "&item-name=silver_fuel_tank&item-price=19.99&logo-url=https://assets.example/img/jj-logo.png&image-url=https://assets.example/img/interfaces_v1_fuel-tank-silver.png");
                    });
                }
                break;
            // The gold tank needs the silver tank first. Without it the sub-heading explains that
            // and the disabled button is shown. The break skips the owned check, so the disabled
            // button keeps whatever label it already had.
            case "gold_fuel_tank":
                GameTools.GetComponentByName<Text>(MainUI, "SkinHeading", true).text = "Gold Jelly Tank";
                GameTools.GetComponentByName<Text>(MainUI, "SkinSubHeading", true).text = "Holds 100% more jelly fuel, permanently.";
                GameTools.GetComponentByName<Text>(MainUI, "CHMBQtyOwned", true).gameObject.SetActive(false);
                GameTools.GetComponentByName<Light>(MainUI, "RarityGlow", true).color = GameTools.CreateColor(240, 158, 22, 255); // Legendary

                if (!UserTools.HasFuelTankUpgrade("silver_fuel_tank"))
                {
                    GameTools.GetComponentByName<Text>(MainUI, "SkinSubHeading", true).text = "You must upgrade to the silver jelly tank first.";
                    PurchaseButton.gameObject.SetActive(false);
                    disabledButton.gameObject.SetActive(true);
                    CHMBPurchaseButton.gameObject.SetActive(false);
                    break;
                }

                if (UserTools.HasFuelTankUpgrade(itemName))
                {
                    PurchaseButton.gameObject.SetActive(false);
                    disabledButton.gameObject.SetActive(true);
                    CHMBPurchaseButton.gameObject.SetActive(false);
                    disabledButton.GetComponentInChildren<Text>().text = "Owned";
                    UpdateFuelTankButtons();
                }
                else if (UserTools.HasFuelTankUpgrade("silver_fuel_tank") && !UserTools.HasFuelTankUpgrade("gold_fuel_tank"))
                {
                    PurchaseButton.gameObject.SetActive(false);
                    CHMBPurchaseButton.gameObject.SetActive(true);
                    GameTools.GetComponentByName<Text>(CHMBPurchaseButton.gameObject, "Price", true).text = "$26.25";
                    UIManager.Instance.OnClick(CHMBPurchaseButton, () =>
                    {
                        poller.StartPollingAfterPurchase();
                        GameTools.GetComponentByName<Text>(GameTools.GetComponentByName<Button>(MainUI, "CHMBPurchaseButton", true).gameObject, "Price", true).gameObject.SetActive(false);
                        GameTools.GetComponentByName<Image>(GameTools.GetComponentByName<Button>(MainUI, "CHMBPurchaseButton", true).gameObject, "Loading", true).gameObject.SetActive(true);
                        Application.OpenURL("https://chmb-pay.example/web3/payment/CHMB.html?playfab-id=" + PlayerPrefs.GetString("playfab-id") + "&item-name=gold_fuel_tank&item-price=34.99&logo-url=https://assets.example/img/jj-logo.png&image-url=https://assets.example/img/interfaces_v1_fuel-tank-gold.png");
                    });
                }
                break;
        }

        // Recording the page stops the handlers from being re-registered every frame.
        previousSkinIndex = SkinScroller.CurrentPage;
    }

    /// <summary>
    /// The item-shop version of SkinTransforms, acting on each page's "ItemImage" with the same
    /// 30-unit, 2.1-second bob and the same per-frame fades.
    /// </summary>
    private void ItemTransforms()
    {
        string sceneName = SceneManager.GetActiveScene().name;
        // Do not excute this function if not within shop scenes
        if (sceneName != "ShopCoins" && sceneName != "ShopChests" && sceneName != "ShopItems") { return; }

        float yValue = 30f;
        float speed = 3f;

        // Scale limits depend on the scene. Coins move between 2 and 3 at 7 per second, items
        // between 0.5 and 1 at 1.5 per second, and chests between 0.5 and 1.4 (1 times 1.4) at 1.8
        // per second.
        float maxScale = sceneName == "ShopCoins" ? 3f : 1f;
        float minScale = sceneName == "ShopCoins" ? 2f : 0.5f;

        int index = 0;
        float zoomSpeedValue = 0f;

        if (sceneName == "ShopCoins") { zoomSpeedValue = 7f; }
        if (sceneName == "ShopItems") { zoomSpeedValue = 1.5f; }
        if (sceneName == "ShopChests") { zoomSpeedValue = 1.8f; }
        if (sceneName == "ShopChests") { maxScale *= 1.4f; }

        foreach (GameObject item in Skins)
        {
            // Every page in these scenes must have an "ItemImage" child, otherwise the lookup
            // chain fails.
            GameObject itemImage = GameTools.GetComponentByName<Image>(item, "ItemImage", true).gameObject;
            Color itemColor = itemImage.GetComponent<Image>().color;

            if (index == SkinScroller.CurrentPage)
            {
                // Zooming
                if (itemImage.transform.localScale.x < maxScale)
                {
                    itemImage.transform.localScale = new Vector3(itemImage.transform.localScale.x + zoomSpeedValue * Time.deltaTime, itemImage.transform.localScale.y + zoomSpeedValue * Time.deltaTime, 1f);
                }

                // Fading
                if (itemColor.a < 1f)
                {
                    // Alpha steps 0.1 per frame, clamped at 1 for the selected page and at 0.5 for
                    // the others.
                    itemImage.GetComponent<Image>().color = itemColor.a + 0.1f <= 1f ?
                        new Color(itemColor.r, itemColor.g, itemColor.b, itemColor.a + 0.1f) : new Color(itemColor.r, itemColor.g, itemColor.b, 1f);
                }

                // Up and down
                itemImage.transform.localPosition = new Vector3(itemImage.transform.localPosition.x, initialPlayerPosition.y + (yValue * Mathf.Sin(speed * (Time.time - currentTime))), itemImage.transform.localPosition.z);
            }
            else
            {
                // Zooming
                if (itemImage.transform.localScale.x > minScale)
                {
                    itemImage.transform.localScale = new Vector3(
                        itemImage.transform.localScale.x - zoomSpeedValue * Time.deltaTime,
                        itemImage.transform.localScale.y - zoomSpeedValue * Time.deltaTime, 1f);
                }

                // Fading out
                if (itemColor.a > 0.5f)
                {
                    itemImage.GetComponent<Image>().color = itemColor.a - 0.1f >= 0.5f ?
                        new Color(itemColor.r, itemColor.g, itemColor.b, itemColor.a - 0.1f) : new Color(itemColor.r, itemColor.g, itemColor.b, 0.5f);
                }

                // Up and down
                if (Mathf.Abs(itemImage.transform.localPosition.y - initialPlayerPosition.y) > 1.5f)
                {
                    itemImage.transform.localPosition = new Vector3(
                        itemImage.transform.localPosition.x,
                        initialPlayerPosition.y + yValue * Mathf.Sin(speed * (Time.time - previousTime)),
                        itemImage.transform.localPosition.z
                    );
                }
            }
            index += 1;
        }
    }

    /// <summary>
    /// Turns a skin prefab instance into a display model: a static body, the default sorting layer,
    /// centred, at ShopZoomedOutScale, using SpriteMaterial. Its particles are enlarged, sorted
    /// behind the sprite and muted, and blinking is stopped. Pages without a Player are skipped.
    /// </summary>
    void InitSkin(GameObject Skin)
    {
        Player playerComponent = Skin.GetComponentInChildren<Player>();

        // Only do this if the skin has a Player component
        if (!playerComponent)
        {
            return;
        }

        // Make the body static, so it won't run away from you :D
        playerComponent.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Static;

        // Begin setting up player
        playerComponent.GetComponent<SpriteRenderer>().sortingLayerName = "Default";

        playerComponent.transform.localPosition = new Vector3(0f, 0, playerComponent.transform.localPosition.z);

        // Set Scale
        playerComponent.transform.localScale = new Vector3(playerComponent.ShopZoomedOutScale, playerComponent.ShopZoomedOutScale, 1f);

        playerComponent.GetComponent<SpriteRenderer>().material = SpriteMaterial;

        // Skins gotten from chests need to have their color changed
        if (playerComponent.Rarity == "chest-prize" && SkinManager.Instance.OwnsSkin(playerComponent.ItemID))
        {
            // Owned chest-prize skins get full white. Unowned ones keep the colour from their
            // prefab.
            playerComponent.gameObject.GetComponent<SpriteRenderer>().color = GameTools.CreateColor(255, 255, 255, 255);
        }

        // Hide slush if there is
        if (playerComponent.ItemID == "slurpy")
        {
            // The "slurpy" skin's "Slush" particle system is moved to (0.11, 1.2) and scaled to
            // 0.7 by 0.8 for the shop view.
            GameTools.GetComponentByName<ParticleSystem>(playerComponent.gameObject, "Slush", true).transform.localPosition = new Vector3(0.11f, 1.2f, 0f);
            GameTools.GetComponentByName<ParticleSystem>(playerComponent.gameObject, "Slush", true).transform.localScale = new Vector3(0.7f, 0.8f, 1f); ;
        }

        // Diable all particles
        foreach (ParticleSystem ps in playerComponent.GetComponentsInChildren<ParticleSystem>())
        {
            // Shiny sparkles are left out so their own settings remain.
            if (ps.gameObject.name != "ShinySparkles(Clone)")
            {
                ParticleSystem.MainModule main = ps.main;
                ParticleSystem.TriggerModule trigger = ps.trigger;

                if (ps.gameObject.name == "SlimeTrail")
                {
                    // Trails grow by 2 on the minimum start size and 1.7 on the maximum; other
                    // systems grow by 1.5 and 1.3.
                    main.startSize = new ParticleSystem.MinMaxCurve(main.startSize.constantMin * 2f, main.startSize.constantMax * 1.7f);
                }
                else
                {
                    main.startSize = new ParticleSystem.MinMaxCurve(main.startSize.constantMin * 1.5f, main.startSize.constantMax * 1.3f);
                }

                ps.GetComponent<ParticleSystemRenderer>().sortingOrder = -1;
                // Trigger slot 0 is pointed at MainUI's RectTransform.
                trigger.SetCollider(0, MainUI.GetComponent<RectTransform>());
                ParticleSystem.EmissionModule emission = ps.emission;
                // Emission starts at zero; SkinSelection sets the real rates when the page is
                // selected.
                emission.rateOverTime = new ParticleSystem.MinMaxCurve(0f);

            }
        }

        // SkinBlink
        if (playerComponent.gameObject.GetComponentInChildren<SkinBlink>())
        {
            playerComponent.gameObject.GetComponentInChildren<SkinBlink>().canAnimate = false;
        }
    }

    /// <summary>
    /// Builds the chest strip: 28 pages, with the prize at page 24 (totalItems - 4) and random
    /// fillers everywhere else. The prize is drawn by weight and redrawn while it is an owned tank
    /// or skin, or the golden ticket for a Valley Pass holder. Coin items get a random amount, skin
    /// prizes are wrapped in skin pages, and "bad" items get a corrupt blob.
    /// </summary>
    void InitChestLoot()
    {
        GameObject reward = null;
        GameObject newLoot = null;
        string itemName;
        bool prizeFound = false;
        int totalItems = 28;
        int randomPrevIndex = Random.Range(0, Loot.Length);
        GameObject itemPrev = null;

        int totalPercent = 0;
        // Each weight is cut to an int before summing, so a Percent of 2.7 counts as 2 and one
        // below 1 gives no chance.
        foreach (GameObject l in Loot)
        {
            totalPercent += (int)l.GetComponent<_Data>().Percent;
        }

        List<int> listOfItems = new List<int>();
        // The draw list holds each Loot index once per point of weight. With weights 50, 30 and 20
        // it holds 100 entries, and a uniform pick among them gives 50, 30 and 20 percent.
        for (int i = 0; i < Loot.Length; i++)
        {
            for (int j = 0; j < (int)Loot[i].GetComponent<_Data>().Percent; j++)
            {
                listOfItems.Add(i);
            }
        }

        // FINAL PRIZE
        int failout = 0;
        // After 10,000 failed draws the loop stops and the last draw becomes the prize, even if
        // the player already has it.
        while (prizeFound == false && failout < 10000)
        {
            // Random.Range with int arguments excludes its upper bound, so the pick falls in 0 to
            // totalPercent - 1, which are exactly the list's positions.
            reward = Loot[listOfItems[Random.Range(0, totalPercent)]];
            itemName = reward.GetComponent<_Data>().ID;

            prizeFound = !UserTools.HasFuelTankUpgrade(itemName) && !SkinManager.Instance.OwnsSkin(itemName);
            if (itemName == "golden-ticket" && UserTools.HasValleyPass())
            {
                prizeFound = false;
            }

            failout++;
        }

        newLoot = Instantiate(reward);
        // Non-coin items get Qty 0, which later decides whether the prize is shown and claimed as
        // Lucky Stars.
        newLoot.GetComponent<_Data>().Qty = CoinPrizeAmount(newLoot.GetComponent<_Data>().ID);
        // Only a skin prize has its particles muted here; fillers are muted below.
        if (newLoot.GetComponent<_Data>().OtherData[RarityIndex] == "chest-prize")
        {
            ParticleSystem[] pss = newLoot.GetComponentsInChildren<ParticleSystem>();
            foreach (ParticleSystem ps in pss)
            {
                ParticleSystem.EmissionModule emission = ps.emission;
                emission.rateOverTime = new ParticleSystem.MinMaxCurve(0f);
            }
        }

        for (int i = 0; i < totalItems; i++)
        {
            // Fillers ignore the weights. RandomIntExcept avoids the index used by the previous
            // filler, so two fillers in a row never come from the same Loot entry, and the same
            // filters as the prize draw apply.
            if (i != totalItems - 4)
            {
                int random = 0;
                string itemStr = "";
                bool itemFound = false;
                failout = 0;
                while (!itemFound && failout < 10000)
                {
                    random = GameTools.RandomIntExcept(0, Loot.Length, randomPrevIndex);
                    itemPrev = Loot[random];
                    itemStr = itemPrev.GetComponent<_Data>().ID;
                    itemFound = true;
                    if (UserTools.HasFuelTankUpgrade(itemStr))
                    {
                        itemFound = false;
                    }
                    if (SkinManager.Instance.OwnsSkin(itemStr))
                    {
                        itemFound = false;
                    }
                    if (itemStr == "golden-ticket" && UserTools.HasValleyPass())
                    {
                        itemFound = false;
                    }

                    failout++;
                }

                // Only fillers update randomPrevIndex, so the page after the prize is checked
                // against the filler before the prize.
                randomPrevIndex = random;
                GameObject item = Instantiate(itemPrev);
                item.GetComponent<_Data>().Qty = CoinPrizeAmount(item.GetComponent<_Data>().ID);

                ParticleSystem[] pss = item.GetComponentsInChildren<ParticleSystem>();
                foreach (ParticleSystem ps in pss)
                {
                    ParticleSystem.EmissionModule emission = ps.emission;
                    emission.rateOverTime = new ParticleSystem.MinMaxCurve(0f);
                }
                // Wrapping replaces item with the new page object, which carries a copy of the
                // _Data, so the "bad" check below and the scroller both see the page.
                if (item.GetComponent<_Data>().OtherData[RarityIndex] == "chest-prize")
                {
                    item = PrepareSkinPrize(item);
                }
                if (item.GetComponent<_Data>().OtherData[RarityIndex] == "bad")
                {
                    item = PrepareCorruptPrize(item);
                }
                SkinScroller.AddChild(item);
            }
            else
            {
                if (newLoot.GetComponent<_Data>().OtherData[RarityIndex] == "chest-prize")
                {
                    newLoot = PrepareSkinPrize(newLoot);
                }
                if (newLoot.GetComponent<_Data>().OtherData[RarityIndex] == "bad")
                {
                    newLoot = PrepareCorruptPrize(newLoot);
                }
                SkinScroller.AddChild(newLoot);
                // Set when the prize page is added, so PrizeIndex equals that page's position in
                // the scroller.
                PrizeIndex = i;
            }
        }
    }

    /// <summary>
    /// Wraps a skin prize in a SkinPagePrefab page so it looks like a shop skin page. The loot is
    /// placed under "SkinContainer" with a static, centred body, and its _Data fields are copied
    /// onto the page. The "skull" skin is scaled to 30 and every other skin to 40.
    /// </summary>
    private GameObject PrepareSkinPrize(GameObject theLoot)
    {
        GameObject prize = Instantiate(UIManager.Instance.SkinPagePrefab);
        theLoot.transform.parent = GameTools.GetComponentByName<RectTransform>(prize, "SkinContainer", true).gameObject.transform;
        theLoot.GetComponentInChildren<Rigidbody2D>().bodyType = RigidbodyType2D.Static;
        theLoot.GetComponentInChildren<Rigidbody2D>().gameObject.transform.localPosition = new Vector3(0f, 0f, 0f);

        prize.AddComponent<_Data>();
        prize.GetComponent<_Data>().ID = theLoot.GetComponent<_Data>().ID;
        prize.GetComponent<_Data>().Qty = theLoot.GetComponent<_Data>().Qty;
        prize.GetComponent<_Data>().Percent = theLoot.GetComponent<_Data>().Percent;
        // OtherData is an array, so the page and the loot share the same array rather than
        // separate copies.
        prize.GetComponent<_Data>().OtherData = theLoot.GetComponent<_Data>().OtherData;

        if (theLoot.GetComponent<_Data>().ID == "ghost")
        {
            theLoot.GetComponentInChildren<Rigidbody2D>().gameObject.transform.localScale = new Vector3(40f, 40f, 40f);
        }
        else if (theLoot.GetComponent<_Data>().ID == "skull")
        {
            theLoot.GetComponentInChildren<Rigidbody2D>().gameObject.transform.localScale = new Vector3(30f, 30f, 30f);
        }
        else
        {
            theLoot.GetComponentInChildren<Rigidbody2D>().gameObject.transform.localScale = new Vector3(40f, 40f, 40f);
        }
        return prize;
    }

    // Ugly function that uses the NONSKIN prize
    private GameObject PrepareCorruptPrize(GameObject theLoot)
    {
        // Spawns a corrupt slime blob from SlimeManager and parents it 250 units to the right of
        // the item. The item itself is returned unchanged.
        SlimeBlob blob = SlimeManager.Instance.SpawnCorruptSlimeBlob();
        blob.SetParent(theLoot.transform);
        blob.SetPosition(new Vector3(250f, 0f, 0f));
        return theLoot;
    }

    /// <summary>
    /// Draws the Lucky Stars amount for coin prizes. The upper bound is excluded, so small gives
    /// 100 to 999, medium 1,000 to 4,999 and large 5,000 to 99,999. Any other ID gives 0, which
    /// marks a non-coin prize.
    /// </summary>
    private int CoinPrizeAmount(string id)
    {
        int result = 0;
        switch (id)
        {
            case "small-coins":
                result = Random.Range(100, 1000);
                break;
            case "medium-coins":
                result = Random.Range(1000, 5000);
                break;
                
            case "large-coins":
                result = Random.Range(5000, 100000);
                break;
        }

        return result;
    }

    /// <summary>
    /// Runs every frame in "OpenChest". It fades out the white cover once, works out which page is
    /// under the pointer from the content offset, and updates the heading and tick sound once per
    /// page passed. The scroll is started a single time.
    /// </summary>
    private void OpenChestItemRoll()
    {
        // Do not excute this function if not within an open chest scene
        if (SceneManager.GetActiveScene().name != "OpenChest") { return; }

        // Fade out white screen right away
        if (GameTools.DoOnce("OpenChestFadeOut"))
        {
            GameObject whiteFadeOut = GameTools.GetComponentByName<Image>(MainUI, "WhiteFadeOut", true).gameObject;
            whiteFadeOut.SetActive(true);
            GameTools.FadeOut(whiteFadeOut, 0.4f);
        }

        // All pages are taken to be as wide as the first page.
        float chestItemWidth = SkinScroller.ChildObjects[0].GetComponent<RectTransform>() != null ? SkinScroller.ChildObjects[0].GetComponent<RectTransform>().sizeDelta.x : 0f;
        RectTransform content = GameTools.GetComponentByName<RectTransform>(MainUI, "Content", true);

        foreach (GameObject child in SkinScroller.ChildObjects)
        {
            // Raycasts are switched off on every image of every page each frame, so the strip
            // cannot be dragged during the roll.
            Image[] images = child.GetComponentsInChildren<Image>();
            foreach (Image image in images)
            {
                image.raycastTarget = false;
            }
        }

        int spaceBeforeReward = 14;
        // The page is looked up from the content's left offset moved back half a page, then
        // shifted 14 pages, and written straight into the scroller's current page.
        SkinScroller._currentPage = SkinScroller.GetPageforPosition(new Vector3(content.offsetMin.x - chestItemWidth / 2f, content.offsetMin.y, 0f)) - spaceBeforeReward;

        GameObject currentPageSkin = SkinScroller.ChildObjects[SkinScroller.CurrentPage];
        float stepMargin = 1f / SkinScroller.ChildObjects.Length;
        // The heading and tick change once the normalised scroll position passes (page + 1) /
        // pageCount. With 28 pages, page 10 triggers above 11/28, about 0.39.
        if (SkinScroller._scroll_rect.horizontalNormalizedPosition > stepMargin * (SkinScroller.CurrentPage + 1))
        {
            // Qty 0 shows the item's display name; a coin item shows its amount, for example
            // "2,500 Lucky Stars". Each page's DoOnce key, with prefix "och-", "occ-" or "ocs-",
            // keeps the text and the sound from repeating.
            if (currentPageSkin.GetComponent<_Data>().Qty == 0)
            {

                if (GameTools.DoOnce("och-" + SkinScroller.CurrentPage))
                {
                    GameTools.GetComponentByName<Text>(MainUI, "SkinHeading", true).text = currentPageSkin.GetComponent<_Data>().OtherData[DisplayNameIndex];
                }
            }
            else
            {
                if (GameTools.DoOnce("occ-" + SkinScroller.CurrentPage))
                {
                    GameTools.GetComponentByName<Text>(MainUI, "SkinHeading", true).text = currentPageSkin.GetComponent<_Data>().Qty.ToString("N0") + " Lucky Stars";
                }

            }

            if (GameTools.DoOnce("ocs-" + SkinScroller.CurrentPage))
            {
                AudioManager.Instance.PlaySound("chestTick");
            }
        }

        if (GameTools.DoOnce("chest-roll"))
        {
            // The strip moves left by PrizeIndex page widths plus 1. With 500-wide pages and
            // PrizeIndex 24 that is 12,001 units over 7.4 s.
            float endPosX = chestItemWidth * PrizeIndex + 1f;
            StartCoroutine(LerpChestRoll(content, content.offsetMin, new Vector2(content.offsetMin.x - endPosX, content.offsetMin.y), 7.4f));
            AudioManager.Instance.PlaySound("angels3");
            GameTools.DoAfter(() =>
            {
                AudioManager.Instance.PlaySound("angels");
            }, 0.5f, false);
        }
    }

    IEnumerator LerpChestRoll(RectTransform rt, Vector2 startPos, Vector2 endPos, float timeToComplete)
    {
        // Unscaled time keeps the roll going at the same speed even if Time.timeScale changes.
        float timeStartedLerping = Time.unscaledTime;
        bool lerping = true;
        while (lerping)
        {
            //We want percentage = 0.0 when Time.time = timeStarted
            //and percentage = 1.0 when Time.time = timeStarted + timeToComplete
            //so we can simply set percentage equal to how far we are between the 2 (using a little algebra).
            float timeSinceStarted = Time.unscaledTime - timeStartedLerping;
            float percentage = timeSinceStarted / timeToComplete;

            //perform the actual lerping.  Notice that the last value in the Lerp function is percentage - which is always a value between 0 and 1
            rt.offsetMin = Vector3.Lerp(startPos, endPos, GameTools.EaseOutCirc(percentage));

            //when we've completed the lerp, we set lerping to false
            if (percentage >= 1f)
            {
                lerping = false;
            }

            //set up for the next loop through.  If we are still lerping, we'll resume below this line.  If we're done, we'll exit the coroutine.
            yield return null;
        }

        // The prize is shown as soon as the scroll ends, from the page at PrizeIndex rather than
        // the page the scroller reports.
        PrizeResult(GetCurrentPrize());
    }

    /// <summary>
    /// Only valid after InitChestLoot has set PrizeIndex.
    /// </summary>
    public GameObject GetCurrentPrize()
    {
        return SkinScroller.ChildObjects[PrizeIndex];
    }

    /// <summary>
    /// Shows the rolled prize. The rarity picks the confetti index and the tint colour, and then
    /// come the sounds, zoom, glows and fades. The claim flow is chosen by the prize type: coin
    /// amount, item or skin, or the "bad" result that only offers a way back.
    /// </summary>
    private void PrizeResult(GameObject item)
    {
        int rarityIndex = 0;
        Color color = new Color();
        string itemRarity = item.GetComponent<_Data>().OtherData[RarityIndex];
        string itemID = item.GetComponent<_Data>().ID;
        ongoingSounds = "";

        // Count chest open
        GameTools.CountChestOpen();

        // "bad" shares index 4 with "chest-prize" but never spawns confetti. An unknown rarity
        // keeps index 0 and the default colour with every channel at zero.
        switch (itemRarity)
        {
            case "common":
                rarityIndex = 0;
                color = GameTools.CreateColor(51, 211, 66, 255);
                break;
            case "rare":
                rarityIndex = 1;
                color = GameTools.CreateColor(22, 140, 240, 255);
                break;
            case "epic":
                rarityIndex = 2;
                color = GameTools.CreateColor(194, 22, 240, 255);
                break;
            case "legendary":
                rarityIndex = 3;
                color = GameTools.CreateColor(240, 158, 22, 255);
                break;
            case "chest-prize":
                rarityIndex = 4;
                color = GameTools.CreateColor(211, 53, 51, 255);
                break;
            case "bad":
                rarityIndex = 4;
                color = GameTools.CreateColor(255, 32, 32, 255);
                break;
        }

        if (itemRarity == "epic" || itemRarity == "legendary" || itemRarity == "chest-prize")
        {
            AudioManager.Instance.PlaySound("cheering");
        }

        // Every call sets the scroller's transitionSpeed to 2.
        SkinScroller.transitionSpeed = 2f;
        // Burst prize confetti
        if (itemRarity != "bad")
        {
            SpawnChestPrizeConfetti(rarityIndex);
        }

        // Zoom in skin
        float zoomScale = itemID.Contains("tank")  || itemRarity == "chest-prize" ? 1.8f : 2f;
        GameObject prizeSkin = GameTools.GetComponentByName<RectTransform>(item, "SkinContainer", true).gameObject;
        StartCoroutine(GameTools.ZoomObject(prizeSkin, 0.8f, prizeSkin.transform.localScale.x, zoomScale));

        // Merch promo code
        if (itemID == "merch")
        { 
            UIManager.Instance.ShowPopup(UIManager.Instance.GlobalMessagePopup = 
                Instantiate(UIManager.Instance.GlobalMessagePopupPrefab, UIManager.Instance.UI.transform), true, 0.06f);

            GameObject promoMessagePopup = GameTools.GetComponentByName<RectTransform>(UIManager.Instance.UI, "GlobalMessagePopup(Clone)", true).gameObject;
            Text heading = GameTools.GetComponentByName<Text>(promoMessagePopup, "Heading", true);
            Text paragraph = GameTools.GetComponentByName<Text>(promoMessagePopup, "Paragraph", true);
            Button okButton = GameTools.GetComponentByName<Button>(promoMessagePopup, "OkButton", true);

            heading.text = "JELLYJUMP50";
            paragraph.text = "Congrats! Use the above code at shop.example checkout for a huge 50% OFF your entire order!";
            okButton.onClick.AddListener(() =>
            {
                Application.OpenURL("https://shop.example/promo/JELLYJUMP50");
                UIManager.Instance.ShowPopup(UIManager.Instance.GlobalMessagePopup, false, 0.06f);
            });
        }

        // Tint Radial Sunburst and fade Chest Glow behind the prize
        Image radialSunburst = GameTools.GetComponentByName<Image>(MainUI, "RadialSunburst", true);
        // The sunburst takes the rarity colour but keeps its own alpha. It fades in for every
        // result except "bad".
        radialSunburst.color = new Color(color.r, color.g, color.b, radialSunburst.color.a);
        if (itemRarity != "bad")
        {
            GameTools.FadeIn(radialSunburst.gameObject, 0.8f, true);
        }

        GameTools.FadeOut(GameTools.GetComponentByName<Transform>(MainUI, "ChestGlow", true).gameObject, 0.5f, false, true);

        Light rarityGlow = GameTools.GetComponentByName<Light>(MainUI, "RarityGlow", true);

        // The rarity glow grows to range 45 and intensity 0.5, in steps of 0.3 per frame, and
        // takes the rarity colour.
        ZoomLight(rarityGlow, 45f, 0.5f, 0.3f);
        rarityGlow.color = color;

        // Fade the two conveyors
        for (int i = 0; i < SkinScroller.ChildObjects.Length; i++)
        {
            // Every page except the prize fades its skin and slime containers, leaving the prize
            // alone on screen.
            if (i != PrizeIndex)
            {
                GameTools.FadeOut(GameTools.GetComponentByName<RectTransform>(SkinScroller.ChildObjects[i], "SkinContainer", true).gameObject, 0.7f, false, true);
                if (GameTools.GetComponentByName<Transform>(SkinScroller.ChildObjects[i], "SlimeContainer", true))
                {
                    GameTools.FadeOut(GameTools.GetComponentByName<Transform>(SkinScroller.ChildObjects[i], "SlimeContainer", true).gameObject, 0.7f, false, true);
                }
            }
        }

        // Fade backgrounds and make prize skin white
        GameTools.FadeOut(GameTools.GetComponentByName<Transform>(MainUI, "Backgrounds", true).gameObject, 0.025f);
        // A skin prize fades from black to white over 1.5 s, takes its display name as the heading
        // and slides its container to y -53.
        if (itemRarity == "chest-prize")
        {
            // Make prize skin appear
            GameTools.LerpColorUsingTime(item.GetComponentInChildren<Player>().gameObject.GetComponent<SpriteRenderer>(), GameTools.CreateColor(0, 0, 0, 255), GameTools.CreateColor(255, 255, 255, 255), 1.5f, 1, 0f);
            GameTools.GetComponentByName<Text>(MainUI, "SkinHeading", true).text = UserTools.GetItemDisplayName(item.GetComponent<_Data>().ID);

            // Transform above reward button
            Transform tr = GameTools.GetComponentByName<Transform>(item, "SkinContainer", true);
            Vector3 start = tr.localPosition;
            Vector3 endPos = new Vector3(tr.localPosition.x, -53f, tr.localPosition.z);
            GameTools.LerpTransUsingTime(tr, start, endPos, 0.4f, 1, 0f, true, false);

        }

        // Get reward type, skin or prize
        if (item.GetComponent<_Data>().Qty > 0)
        {
            GameObject DoubleItContainer = GameTools.GetComponentByName<RectTransform>(MainUI, "DoubleItContainer", true).gameObject;
            DoubleItContainer.SetActive(true);
            Button claimButton = GameTools.GetComponentByName<Button>(DoubleItContainer, "ClaimButton2", true);
            GameTools.GetComponentByName<Button>(DoubleItContainer, "DoubleItButton", true).gameObject.SetActive(false);
            claimButton.onClick.AddListener(() => { 
                CoinPrizeClaim(false);
                AudioManager.Instance.PlaySound("selectItem");
            });
        } 
        else
        {
            Button claim = GameTools.GetComponentByName<Button>(MainUI, "ClaimButton", true);
            Button bToChestsButton = GameTools.GetComponentByName<Button>(MainUI, "BackToChestsButton", true);
            if (itemRarity != "bad")
            {
                claim.gameObject.SetActive(true);
                claim.onClick.AddListener(() => {
                    // The claim button disables itself on first tap so the prize is granted once.
                    claim.interactable = false;
                    ItemPrizeClaim(item);
                    AudioManager.Instance.PlaySound("selectItem");
                });
            } 
            else
            {
                // Stop all sounds
                AudioManager.Instance.StopOngoingSounds();
                AudioManager.Instance.PlaySound("corrupt");
                bToChestsButton.gameObject.SetActive(true);
                bToChestsButton.onClick.AddListener(() => {
                    SceneManager.LoadScene("ShopChests");
                });
            }
        }

        // The chest image always fades; "xp" plays for real prizes and "fail" for "bad".
        GameTools.FadeOut(GameTools.GetComponentByName<Image>(MainUI, "ChestImage", true).gameObject, 0.7f, false, true);
        if (itemRarity != "bad")
        {
            AudioManager.Instance.PlaySound("xp");
        }
        else
        {
            AudioManager.Instance.PlaySound("fail");
        }

        
    }

    /// <summary>
    /// Grants the rolled Lucky Stars and then shows the way back. Both buttons are hidden first so
    /// a second tap cannot claim again. doubleIt doubles the amount: 1,250 becomes 2,500 and the
    /// heading turns gold.
    /// </summary>
    public void CoinPrizeClaim(bool doubleIt)
    {
        GameObject item = GetCurrentPrize();
        GameObject doubleItContainer = GameTools.GetComponentByName<RectTransform>(MainUI, "DoubleItContainer", true).gameObject;

        GameTools.GetComponentByName<Button>(doubleItContainer, "ClaimButton2", true).gameObject.SetActive(false);
        GameTools.GetComponentByName<Button>(doubleItContainer, "DoubleItButton", true).gameObject.SetActive(false);

        int reward = doubleIt ? item.GetComponent<_Data>().Qty * 2 : item.GetComponent<_Data>().Qty;

        if (doubleIt)
        {
            GameTools.GetComponentByName<Text>(MainUI, "SkinHeading", true).text = reward.ToString("N0") + " Lucky Stars";
            GameTools.GetComponentByName<Text>(MainUI, "SkinHeading", true).color = GameTools.CreateColor(240, 158, 22, 255);
        }

        // The amount comes from the prize page's _Data.Qty.
        UserTools.GrantCurrency(reward);
        GameObject skinContainer = GameTools.GetComponentByName<RectTransform>(item, "SkinContainer", true).gameObject;
        UIManager.Instance.PulseObject(skinContainer, 0.25f, 1.22f, 1);
        Instantiate(SlimeManager.Instance.SlimeBurstPrefab, skinContainer.transform);
        UIManager.Instance.LuckyStarsBurst();

        // Set 'back to store' button
        Button bToChestsButton = GameTools.GetComponentByName<Button>(MainUI, "BackToChestsButton", true);
        bToChestsButton.gameObject.SetActive(true);
        bToChestsButton.onClick.AddListener(() => {
            SceneManager.LoadScene("ShopChests");
        });
    }

    /// <summary>
    /// Grants a non-coin prize by type. The gold tank grants silver too, the golden ticket goes
    /// through UIManager's Valley Pass buy button, skins go to SkinManager and everything else goes
    /// to UserTools.GrantItem. A timed exit animation follows, then the next scene loads.
    /// </summary>
    private void ItemPrizeClaim(GameObject prize)
    {
        string theLoot = prize.GetComponent<_Data>().ID;
        string lootRarity = prize.GetComponent<_Data>().OtherData[RarityIndex];

        // Gold fuel tank grants silver fuel tank
        if (theLoot == "gold_fuel_tank") {
            UserTools.GrantItem("silver_fuel_tank");
            UserTools.GrantItem("gold_fuel_tank");
        }
        else if (theLoot == "golden-ticket")
        {
            UIManager.Instance.ValleyPassBuyButton();
        }
        else if (lootRarity == "chest-prize")
        {
            SkinManager.Instance.GrantSkin(theLoot);
        }
        else
        {
            UserTools.GrantItem(theLoot);
        }

        // Pulse and burst happen at once, and the splat sound after 0.2 s.
        GameObject skinContainer = GameTools.GetComponentByName<RectTransform>(prize, "SkinContainer", true).gameObject;
        UIManager.Instance.PulseObject(skinContainer, 0.25f, 1.22f, 1);
        Instantiate(SlimeManager.Instance.SlimeBurstPrefab, skinContainer.transform);

        GameTools.DoAfter(() => {
            AudioManager.Instance.PlaySound("splat");
        }, 0.2f, false);

        // Both end points are taken from the position at claim time. The container nudges 1.5
        // units left from 0.5 s and slides 18 units right from 0.95 s, each over 0.4 s.
        Vector3 leftEnd = new Vector3(skinContainer.transform.position.x - 1.5f, skinContainer.transform.position.y, skinContainer.transform.position.z);
        GameTools.DoAfter(() =>
        {
            GameTools.LerpTransUsingTime(skinContainer.transform, skinContainer.transform.position, leftEnd, 0.4f, 1, 0f, false, false);
        }, 0.5f, false);

        Vector3 rightEnd = new Vector3(skinContainer.transform.position.x + 18f, skinContainer.transform.position.y, skinContainer.transform.position.z);
        GameTools.DoAfter(() =>
        {
            GameTools.LerpTransUsingTime(skinContainer.transform, leftEnd, rightEnd, 0.4f, 1, 0f, false, false);
        }, 0.95f, false);
        
        // After 1.35 s, once the slide has ended, the golden ticket leads to "Home" and any other
        // prize to "ShopChests".
        if (theLoot != "golden-ticket")
        {
            GameTools.DoAfter(() =>
            {
                SceneManager.LoadScene("ShopChests");

            }, 1.35f, false);
        }
        else
        {
            GameTools.DoAfter(() =>
            {
                SceneManager.LoadScene("Home");

            }, 1.35f, false);
        }
    }

    /// <summary>
    /// Spawns looping confetti for a rarity index under the main camera at world position (0, 7,
    /// 0), with MainUI as its trigger collider.
    /// </summary>
    void SpawnChestPrizeConfetti(int colorIndex)
    {
        GameObject chestConfetti = Instantiate(Confetti[colorIndex], Camera.main.transform);
        chestConfetti.transform.position = new Vector3(0f, 7f, 0f);
        ParticleSystem confetti = chestConfetti.GetComponent<ParticleSystem>();
        var main = confetti.main;
        chestConfetti.GetComponent<ParticleSystem>().trigger.SetCollider(0, MainUI.GetComponent<RectTransform>());
        // The system is stopped before its duration is set, since Unity does not allow changing a
        // particle system's duration while it plays. It then restarts with a 2.5 s loop.
        confetti.Stop();
        main.loop = true;
        main.duration = 2.5f;
        confetti.Play();
    }

    /// <summary>
    /// Starts the coroutine that raises the light's range and intensity to the given targets.
    /// </summary>
    void ZoomLight(Light light, float range, float intensity, float speed)
    {
        StartCoroutine(ZoomLightCoroutine(light, range, intensity, speed));
    }

    /// <summary>
    /// Each frame adds speed to range and speed / 10 to intensity until both reach their targets,
    /// and the last step may pass them. From range 0, a target of 45 at 0.3 per frame takes 150
    /// frames. A missing light ends the coroutine at once.
    /// </summary>
    private IEnumerator ZoomLightCoroutine(Light light, float range, float intensity, float speed)
    {
        if (light == null) { yield break; } 

        while (light.range < range || light.intensity < intensity)
        {
            if (light.range < range) { light.range += speed; }
            if (light.intensity < intensity) { light.intensity += speed / 10f; }
            yield return null;
        }

    }
}
