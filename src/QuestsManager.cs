/*
 * Builds, orders and shows the game's fixed quest list, and handles claiming rewards. A single
 * persistent instance rebuilds Quests through InitQuests when a scene loads or when a query method
 * calls it. In the Quests scene it then fills a VerticalScrollSnap with one page per quest, made
 * by CreateQuestPage in the order OrderedQuests gives. Update repositions that scroller every
 * frame, and ScrollToQuest can jump to a page index stored in PlayerPrefs. Claim buttons run
 * ClaimQuest, which records the claim through PlayerPrefs and UserTools, grants the reward, adds
 * XP and plays feedback. Quest titles serve as the lookup key throughout.
 */
using Newtonsoft.Json;
using Coffee.UIExtensions;
using MoreMountains.NiceVibrations;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class QuestsManager : MonoBehaviour {

  /// <summary>
  /// Set by the first instance to wake. Every query method below is reached through this reference.
  /// </summary>
  public static QuestsManager Instance;

  public GameObject QuestPagePrefab;
  public GameObject QuestPageCompletedPrefab;
  /// <summary>
  /// Indexed by fixed positions in InitQuests. Index 0 backs every coin quest and the fallback skin
  /// icon, so the array must be long enough for the highest index used there.
  /// </summary>
  public Sprite[] RewardIcons;
  public GameObject confetti;

  GameObject MainUI;

  /// <summary>
  /// Page-count threshold for ListScrolling. With more pages than this, the scroller is held at or
  /// beyond page 5. Otherwise it is pushed to the last page.
  /// </summary>
  int numQuestsOnScreen = 6;

  VerticalScrollSnap QuestScroller;
  Scrollbar QuestScrollbar;
  /// <summary>
  /// Seconds after Start before ListScrolling begins forcing the page. This lets the initial scroll
  /// or ScrollToQuest settle first.
  /// </summary>
  float restrictionDelay = 1.5f;
  /// <summary>
  /// Cleared by ScrollToQuest while its animation runs, so the forced paging does not fight the
  /// programmatic scroll. It is set again 0.4 s later.
  /// </summary>
  bool CanRestrictScroller = true;
  float restrictionTime;
  // Variable holding the state of scrollbar being dragged.
  bool sbIsDragging;

  [HideInInspector]
  public List<Quest> Quests;

  static DateTime lastCallTime = DateTime.MinValue;
  static int totalQuests = 0;
  /// <summary>
  /// Lets InitQuests rebuild only once after the game is over. Start clears it on each scene load.
  /// </summary>
  private bool GameOverInitDone = false;

  /// <summary>
  /// Keeps one instance. Any later copy destroys its own GameObject so Instance stays the first
  /// one.
  /// </summary>
  void Awake() { // runs before start but after object instantiated in hierarchy

    if (Instance == null) {
      Instance = this; // makes the object globally available
    } else if (Instance != this) {
      Destroy(gameObject);
    }
    // Detaching from the parent is needed because DontDestroyOnLoad only applies to root objects.
    transform.parent = null;
    DontDestroyOnLoad(gameObject); // persist between all scenes
  }

  /// <summary>
  /// Runs once from Unity and again on every scene load through OnLevelWasLoaded. Each run looks up
  /// the scene's UI again, starts from an empty list and rebuilds quests outside Home.
  /// </summary>
  void Start() {
    // Resets GameTools so keyed helpers such as DoOnce in ListScrolling can fire again in the new
    // scene.
    GameTools.ResetGameTools();
    MainUI = GameObject.FindGameObjectWithTag("MainUI");
    if (MainUI != null) {
      // These lookups stay null in scenes without a MainUI tag. Methods that use QuestScroller
      // only run in the Quests scene.
      QuestScroller = GameTools.GetComponentByName<VerticalScrollSnap>(MainUI, "Quests", true);
      QuestScrollbar = GameTools.GetComponentByName<Scrollbar>(MainUI, "Scrollbar", true);
    }
    Quests = new List<Quest>();
    if (SceneManager.GetActiveScene().name != "Home") {
      InitQuests();
    }
    // Starting point for the restrictionDelay countdown in ListScrolling.
    restrictionTime = Time.time;

    if (SceneManager.GetActiveScene().name != "Main") {
      AudioManager.Instance.FadeOut("music-gameplay", 0.5f);
    }
    if (SceneManager.GetActiveScene().name != "Home" && !AudioManager.Instance.IsPlaying("music-menu")) {
      AudioManager.Instance.PlayMusic("music-menu", 0);
    }
    GameOverInitDone = false;
  }

  /// <summary>
  /// Unity calls this on the surviving object after each scene load, and rerunning Start refreshes
  /// its scene-bound references. A duplicate that is being destroyed returns early.
  /// </summary>
  void OnLevelWasLoaded(int level) {
    if (this != Instance) {
      return;
    }
    Start();
  }

  private void Update() {
    ListScrolling();
  }

  /// <summary>
  /// Returns the display order: claimed quests first, then quests in progress sorted by ascending
  /// progress ratio, then completed but unclaimed quests last. ListScrolling starts the view at the
  /// last page, so the claimable quests come first into view. Quests is reversed for the scan and
  /// reversed back before returning, so callers see it unchanged. Within each group, quests appear
  /// in reverse of their InitQuests order.
  /// </summary>
  List<Quest> OrderedQuests() {
    List<Quest> orderedQuests = new List<Quest>();
    Quests.Reverse();
    List<Quest> claimedQuests = new List<Quest>();
    foreach (Quest quest in Quests) {
      if (quest.isCompleted() && quest.Claimed == true) {
        claimedQuests.Add(quest);
      }
    }
    List<Quest> toClaimQuests = new List<Quest>();
    foreach (Quest quest in Quests) {
      if (quest.isCompleted() == true && quest.Claimed == false) {
        toClaimQuests.Add(quest);
      }
    }
    List<Quest> inProgressQuests = new List<Quest>();
    foreach (Quest quest in Quests) {
      if (quest.isCompleted() == false) {
        inProgressQuests.Add(quest);
      }
    }
    // In-progress quests are ordered by progress ratio.
    inProgressQuests = inProgressQuests.OrderBy(quest => ((float)quest.QuestProgress / quest.QuestAmount)).ToList();
    foreach (Quest c in claimedQuests) {
      orderedQuests.Add(c);
    }
    foreach (Quest p in inProgressQuests) {
      orderedQuests.Add(p);
    }
    foreach (Quest t in toClaimQuests) {
      orderedQuests.Add(t);
    }
    Quests.Reverse();
    return orderedQuests;
  }

  /// <summary>
  /// Expects the scroller to have been emptied first. InitQuests removes all children just before
  /// calling this.
  /// </summary>
  void FillQuestScroller() {
    List<Quest> orderedQuests = OrderedQuests();
    foreach (Quest q in orderedQuests) {
      GameObject pageContent = CreateQuestPage(q);
      QuestScroller.AddChild(pageContent);
    }
  }

  /// <summary>
  /// Runs every frame but only acts in the Quests scene. It first does a one-time initial scroll,
  /// then keeps the page clamped whenever the user is neither dragging the scrollbar nor holding
  /// the mouse button.
  /// </summary>
  void ListScrolling() {
    if (SceneManager.GetActiveScene().name != "Quests") {
      return;
    }
    // When the key exists, another scene has asked to land on a given quest page. ScrollToQuest
    // deletes it after reading.
    bool scrollToQuest = PlayerPrefs.HasKey("quests-scroll-to");
    if (!scrollToQuest && GameTools.DoOnce("InitialQuestsScroll")) {
      QuestScroller.ChangePage(QuestScroller.ChildObjects.Length - 1);
    }
    if (scrollToQuest && GameTools.DoOnce("InitialQuestsScroll")) {
      ScrollToQuest();
    }
    // Prevent Starter Skins from hiding quests
    if (CanRestrictScroller && Time.time - restrictionTime > restrictionDelay) {
      // For example, with 25 pages and the user resting on page 3, the view is moved to page 5.
      // Resting on page 10 is left alone.
      if (QuestScroller.ChildObjects.Length > numQuestsOnScreen) {
        if (!sbIsDragging && !Input.GetMouseButton(0)) {
          if (QuestScroller.CurrentPage <= numQuestsOnScreen - 1) {
            QuestScroller.ChangePage(numQuestsOnScreen - 1);
          }
        }
      } else {
        // With 6 or fewer pages, everything fits, so the view snaps to the last page.
        if (!sbIsDragging && !Input.GetMouseButton(0)) {
          QuestScroller.ChangePage(QuestScroller.ChildObjects.Length - 1);
        }
      }
    }
  }

  /// <summary>
  /// Intended as event hooks for the scrollbar's drag events. While the drag flag is set,
  /// ListScrolling does not force the page.
  /// </summary>
  public void ScrollbarBeginDrag() {
    sbIsDragging = true;
  }
  public void ScrollbarEndDrag() {
    sbIsDragging = false;
  }

  /// <summary>
  /// Scrolls to the page after the stored index, clamped to the last quest. For example, a stored 3
  /// goes to page 4, and a stored 24 with 25 quests stays at 24. After 0.4 s it pulses the page at
  /// the stored index itself and lets ListScrolling resume clamping.
  /// </summary>
  public void ScrollToQuest() {
    CanRestrictScroller = false;
    int scrollTo = PlayerPrefs.GetInt("quests-scroll-to");
    int nextQuest = scrollTo + 1 <= Quests.Count - 1 ? scrollTo + 1 : Quests.Count - 1;
    // The page object is taken by the stored index before scrolling, so the pulse targets that
    // page and not nextQuest.
    GameObject questPage = QuestScroller.ChildObjects[scrollTo];
    AudioManager.Instance.PlaySound("swipe", 0f);
    GameTools.DoAfter(() => {
      AudioManager.Instance.JellySound();
    }, 0.3f);
    // Deleting the key makes the jump happen once. Later frames fall back to the normal clamping.
    PlayerPrefs.DeleteKey("quests-scroll-to");
    QuestScroller.GoToScreen(nextQuest);
    GameTools.DoAfter(() => {
      UIManager.Instance.PulseObject(GameTools.GetComponentByName<RectTransform>(questPage, "InnerContainer", true).gameObject, 0.25f, 1.22f);
      CanRestrictScroller = true;
    }, 0.4f);
  }

  /// <summary>
  /// Rebuilds the list first when InitQuests allows it, then checks the Completed property of every
  /// quest, the final "Complete all Quests" entry included. An empty list counts as all completed.
  /// </summary>
  public bool AllQuestsCompleted() {
    InitQuests();
    bool allCompleted = true;
    foreach (Quest quest in Quests) {
      if (quest.Completed == false) {
        allCompleted = false;
        break;
      }
    }
    return allCompleted;
  }

  /// <summary>
  /// Gives a quest's position in display order, matched by title. A title that is not found also
  /// returns 0, the same as the first position.
  /// </summary>
  public int GetQuestIndex(Quest quest) {
    InitQuests();
    List<Quest> orderedQuests = OrderedQuests();
    int questIndex = 0;
    for (int i = 0; i < orderedQuests.Count; i++) {
      if (orderedQuests[i].Title == quest.Title) {
        questIndex = i;
        break;
      }
    }
    return questIndex;
  }

  /// <summary>
  /// Finds a quest by title after rebuilding. If no title matches, it returns the first quest in
  /// the list, or a blank quest with a null icon when the list is empty.
  /// </summary>
  public Quest GetQuest(string title) {
    InitQuests();
    Quest result = Quests.Count > 0 ? Quests[0] : new Quest("", "", false, 0, 0, "", 0, null, "", "");
    foreach (Quest quest in Quests) {
      if (quest.Title == title) {
        result = quest; // found quest
        break;
      }
    }
    return result;
  }

  /// <summary>
  /// Picks the quest to feature. Quests are scanned in reverse insertion order. The first quest
  /// completed this run wins. Otherwise, when all are complete, the first unclaimed one wins.
  /// Otherwise it is the incomplete quest with the highest progress ratio. Because the test is
  /// &gt;=, a tie goes to the quest scanned later, which is earlier in InitQuests order. Reads
  /// Quests[0] before AllQuestsCompleted rebuilds the list.
  /// </summary>
  public Quest GetMostCompletedQuest() {
    Quest result = Quests[0];
    float currentPercent = 0;
    float questPercent = 0;
    bool allQuestsCompleted = AllQuestsCompleted();
    // Reversed only for the scan. It is restored below before returning.
    Quests.Reverse();
    foreach (Quest quest in Quests) {
      if (quest.WasCompletedThisRun) {
        result = quest;
        break;
      }
      if (allQuestsCompleted && !quest.Claimed) {
        result = quest;
        break;
      }
      questPercent = quest.QuestProgress / (float)quest.QuestAmount;
      if (quest.Completed == false && questPercent >= currentPercent) {
        // "Complete all Quests" is a candidate only once every quest is complete.
        if (allQuestsCompleted || quest.Title != "Complete all Quests") {
          currentPercent = questPercent;
          result = quest;
        }
      }
    }
    Quests.Reverse();
    return result;
  }

  /// <summary>
  /// Reads the list as it stands, without calling InitQuests.
  /// </summary>
  public List<Quest> CompletedQuests() {
    List<Quest> result = new List<Quest>();
    foreach (Quest quest in Quests) {
      if (quest.Completed) {
        result.Add(quest);
      }
    }
    return result;
  }

  /// <summary>
  /// Builds one scroller page for a quest. It sizes the reward icon, fills texts and progress, and
  /// then switches the page between its in-progress, claimed and claimable layouts. Later width
  /// checks override earlier ones: a chest item with amount 3 ends at 300, and any daily-play,
  /// weekly-play, one-off or leaderboard quest ends at 140 whatever its reward.
  /// </summary>
  public GameObject CreateQuestPage(Quest quest, bool wasCompletedThisRun = false) {
    float rewardIconWidth = 200;
    if (quest.RewardType == "coins") {
      rewardIconWidth = 100;
    }
    if (quest.RewardType == "skin") {
      rewardIconWidth = 120;
    }
    if (quest.RewardName.Contains("chest")) {
      rewardIconWidth = (quest.RewardAmount == 1) ? 170 : 300;
    }
    if (quest.RewardName == "magnet" || quest.RewardName == "shield") {
      rewardIconWidth = 170;
    }
    if (quest.RewardName == "shiny-charm") {
      rewardIconWidth = 200;
    }
    if (quest.QuestType == "daily-play" || quest.QuestType == "weekly-play" || quest.QuestType == "one-off" || quest.QuestType == "leaderboard") {
      rewardIconWidth = 140;
    }
    // The height is scaled by the same ratio as the width, e.g. a 200 px sprite with a 100 px
    // target gives 0.5 and a 50 px sprite with a 100 px target gives 2, so the aspect is kept.
    float scaleFactor =
      rewardIconWidth / quest.RewardIcon.rect.size.x;
    // create main container
    GameObject questPage = Instantiate(QuestPagePrefab);
    // Child objects are found by name, so the prefab must contain children named Inner,
    // ProgressBar, ProgressText, QuestText, RewardImage, RewardAmount, RewardContainer,
    // ClaimedTick and InnerCompleted.
    GameObject questInner = GameTools.GetComponentByName<RectTransform>(questPage, "Inner", true).gameObject;
    Image progressBar = GameTools.GetComponentByName<Image>(questPage, "ProgressBar", true);
    Text progressText = GameTools.GetComponentByName<Text>(questPage, "ProgressText", true);
    // set text
    GameTools.GetComponentByName<Text>(questPage, "QuestText", true).text = quest.Title;
    progressText.text = quest.QuestProgress.ToString("n0") + " / " + quest.QuestAmount.ToString("n0");
    // set reward icon
    GameTools.GetComponentByName<Image>(questPage, "RewardImage", true).sprite = quest.RewardIcon;
    GameTools.GetComponentByName<Text>(questPage, "RewardAmount", true).text = quest.RewardAmount.ToString("n0");
    GameTools.GetComponentByName<RectTransform>(questPage, "RewardImage", true).sizeDelta =
      new Vector2(rewardIconWidth, quest.RewardIcon.rect.size.y * scaleFactor);
    quest.RewardIcon.rect.Set(rewardIconWidth, rewardIconWidth, rewardIconWidth, rewardIconWidth);
    if (quest.RewardType == "skin") {
      GameTools.GetComponentByName<RectTransform>(questPage, "RewardContainer", true).localPosition =
        new Vector3(GameTools.GetComponentByName<RectTransform>(questPage, "RewardContainer", true).localPosition.x, 18f, 0);
    }
    // non-coin rewards show a centered icon with a shadow instead of the amount
    if (quest.RewardType != "coins") {
      GameTools.GetComponentByName<Text>(questPage, "RewardAmount", true).gameObject.SetActive(false);
      GameTools.GetComponentByName<Image>(questPage, "RewardImage", true).gameObject.SetActive(false);
      GameObject iconObject = new GameObject("Icon", typeof(RectTransform));
      iconObject.transform.SetParent(GameTools.GetComponentByName<RectTransform>(questPage, "RewardContainer", true).gameObject.transform, false);
      Image iconImage = iconObject.AddComponent<Image>();
      iconImage.sprite = quest.RewardIcon;
      iconImage.gameObject.AddComponent<Shadow>().effectDistance = new Vector2(10f, -6f);
      RectTransform iconTransform = iconObject.GetComponent<RectTransform>();
      iconTransform.anchorMin = new Vector2(0.5f, 0.5f);
      iconTransform.anchorMax = new Vector2(0.5f, 0.5f);
      iconTransform.pivot = new Vector2(0.5f, 0.5f);
      iconTransform.sizeDelta = new Vector2(rewardIconWidth, quest.RewardIcon.rect.size.y * scaleFactor);
      iconTransform.anchoredPosition = new Vector2(0f, 0f);
    }
    // set progress bar
    float percentComplete = quest.QuestProgress / (float)quest.QuestAmount;
    // Quests not yet complete animate from zero. In the Main scene the bar animates even for
    // completed quests, while in other scenes it is filled at once.
    if (quest.Completed == false || SceneManager.GetActiveScene().name == "Main") {
      StartCoroutine(AnimateProgressBar(
        progressBar, progressText, quest.QuestProgress, quest.QuestAmount, percentComplete, 1
      ));
    } else {
      progressBar.fillAmount = 1f; // if completed, show completed quest progress
    }
    // if not completed, do button
    if (quest.Completed == false) {
      // Tapping an unfinished quest in the Quests scene loads the gameplay scene. The spend quest,
      // matched by its exact title, opens the coin shop instead.
      if (SceneManager.GetActiveScene().name == "Quests") {
        Button questButton = GameTools.GetComponentByName<Button>(questPage, "Inner", true);
        questButton.onClick.AddListener(() => {
          AudioManager.Instance.PlaySound("click");
          UIManager.Instance.ToGameLoadingScreen();
          if (quest.Title == "Spend $0.99 on stars in the shop") {
            StartCoroutine(GameTools.LoadAsyncScene("ShopCoins", questButton, true));
          } else {
            StartCoroutine(GameTools.LoadAsyncScene("Main", questButton, true));
          }
        });
      }
    }
    // if claimed, dull the color and show the tick
    if (quest.Claimed == true) {
      // fade quest images
      foreach (Image image in questPage.GetComponentsInChildren<Image>()) {
        // Halving alpha dims each element. For example, a fully opaque image at 1.0 becomes 0.5.
        // Elements inactive at this point are skipped.
        image.color = new Color(image.color.r, image.color.g, image.color.b, image.color.a / 2f);
      }
      // fade text
      foreach (Text text in questPage.GetComponentsInChildren<Text>()) {
        text.color = new Color(text.color.r, text.color.g, text.color.b, text.color.a / 2f);
      }
      GameTools.GetComponentByName<Image>(questPage, "ClaimedTick", true).gameObject.SetActive(true);
    }
    // if completed, but unclaimed, show claim button
    if (quest.Completed == true && quest.Claimed == false && !wasCompletedThisRun && QuestTimeUtil.MoreThanHoursSinceLastClaim(quest.Title, 24)) {
      GameObject completedInner = GameTools.GetComponentByName<RectTransform>(questPage, "InnerCompleted", true).gameObject;
      GameTools.GetComponentByName<Text>(completedInner, "RewardAmount", true).text = quest.RewardAmount.ToString("n0");
      // show completed only
      questInner.SetActive(false);
      completedInner.SetActive(true);
      // set claim button
      Button questCompletedButton = GameTools.GetComponentByName<Button>(questPage, "InnerCompleted", true);
      if (SceneManager.GetActiveScene().name == "Quests") {
        questCompletedButton.onClick.AddListener(() => {
          AudioManager.Instance.PlaySound("click");
          AudioManager.Instance.PlaySound("select");
          if (UIManager.Instance.Vibrate) {
            MMVibrationManager.Haptic(HapticTypes.Selection);
          }
          // The claim runs 0.1 s after the tap, after the click and select sounds have started.
          // Inner is reactivated here because the claimable layout hid it.
          GameTools.DoAfter(() => {
            ClaimQuest(quest, completedInner, questPage);
            questInner.SetActive(true); /* Need to reset here for when users press BACK >> hit switch sequence after claim */
            QuestTimeUtil.SaveQuestClaimTime(quest.Title);
          }, 0.1f);
        });
      }
      // Non-coin rewards swap the amount container for a separate icon container in the completed
      // layout. The atsu and moku skins get their own scale and offset.
      if (quest.RewardType != "coins") {
        GameTools.GetComponentByName<RectTransform>(completedInner, "RewardContainer", true).gameObject.SetActive(false);
        GameObject iconContainer = GameTools.GetComponentByName<RectTransform>(completedInner, "RewardContainerNonCoin", true).gameObject;
        iconContainer.SetActive(true);
        GameTools.GetComponentByName<Image>(iconContainer, "Icon", true).sprite = quest.RewardIcon;
        RectTransform iconRect = GameTools.GetComponentByName<Image>(iconContainer, "Icon", true).gameObject.GetComponent<RectTransform>();
        GameTools.UIElementCenter(iconRect.gameObject);
        iconRect.sizeDelta = new Vector2(rewardIconWidth, quest.RewardIcon.rect.size.y * scaleFactor);
        if (quest.RewardName == "atsu") {
          GameTools.GetComponentByName<Image>(completedInner, "Icon", true).transform.localScale = new Vector3(1.15f, 1.15f, 1f);
          GameTools.GetComponentByName<Image>(completedInner, "Icon", true).transform.localPosition = new Vector3(0f, 15f, 0f);
        }
        if (quest.RewardName == "moku") {
          GameTools.GetComponentByName<Image>(completedInner, "Icon", true).transform.localScale = new Vector3(1.1f, 1.1f, 1f);
          GameTools.GetComponentByName<Image>(completedInner, "Icon", true).transform.localPosition = new Vector3(0f, 20f, 0f);
        }
      }
    }
    // complete-quests show question mark or tick
    if (quest.QuestType == "complete-quests") {
      if (!quest.Completed) {
        GameTools.GetComponentByName<Image>(questPage, "RewardImage", true).gameObject.SetActive(false);
        GameTools.GetComponentByName<RectTransform>(questPage, "Icon", true).gameObject.SetActive(false);
        Text qmText = GameTools.GetComponentByName<Text>(questPage, "RewardAmount", true);
        qmText.gameObject.SetActive(true);
        qmText.text = "???";
        qmText.fontSize = 76;
        qmText.rectTransform.anchoredPosition = new Vector2(1.28f, qmText.rectTransform.anchoredPosition.y);
      } else if (quest.Completed && !quest.Claimed) {
        GameObject completedInnerPage = GameTools.GetComponentByName<RectTransform>(questPage, "InnerCompleted", true).gameObject;
        GameTools.GetComponentByName<RectTransform>(completedInnerPage, "RewardContainer", true).gameObject.SetActive(true);
        GameTools.GetComponentByName<Image>(completedInnerPage, "RewardImage", true).gameObject.SetActive(false);
        GameTools.GetComponentByName<RectTransform>(completedInnerPage, "Icon", true).gameObject.SetActive(false);
        Text qmText = GameTools.GetComponentByName<Text>(completedInnerPage, "RewardAmount", true);
        qmText.gameObject.SetActive(true);
        qmText.text = "???";
        qmText.fontSize = 89;
        qmText.rectTransform.anchoredPosition = new Vector2(-11.7f, qmText.rectTransform.anchoredPosition.y);
      } else {
        GameTools.GetComponentByName<Text>(questPage, "RewardAmount", true).text = "";
        GameTools.GetComponentByName<Image>(questPage, "RewardImage", true).gameObject.SetActive(false);
        GameTools.GetComponentByName<Text>(questPage, "RewardAmount", true).gameObject.SetActive(true);
        GameTools.GetComponentByName<RectTransform>(questPage, "Icon", true).gameObject.SetActive(false);
        GameTools.GetComponentByName<RectTransform>(questPage, "RewardContainer", true).gameObject.SetActive(true);
        GameTools.GetComponentByName<Image>(questPage, "AQCRewardImage", true).gameObject.SetActive(true);
      }
    }
    return questPage;
  }

  /// <summary>
  /// Applies a claim. The flag is written to PlayerPrefs under the title plus "-claimed" and saved
  /// through UserTools. The page is then dimmed, the reward granted, XP added and the quest
  /// submitted. A mystery reward ends by returning to Home.
  /// </summary>
  private void ClaimQuest(Quest quest, GameObject claimPage, GameObject questPage) {
    PlayerPrefs.SetString(quest.Title + "-claimed", "true");
    UserTools.BuildQuestsString(quest.Title, false);
    UserTools.PreviouslySavedQuests(); // put quests in PreviouslySavedQuests
    UserTools.CloudQuests();
    claimPage.SetActive(false); // make sure state saves
    // Passing true includes inactive children, so every element is dimmed, though the tick keeps
    // full alpha.
    foreach (Image image in questPage.GetComponentsInChildren<Image>(true)) {
      if (image.name != "ClaimedTick") {
        image.color = new Color(image.color.r, image.color.g, image.color.b, image.color.a / 2f);
      }
    }
    foreach (Text text in questPage.GetComponentsInChildren<Text>(true)) {
      text.color = new Color(text.color.r, text.color.g, text.color.b, text.color.a / 2f);
    }
    GameTools.GetComponentByName<Image>(questPage, "ClaimedTick", true).gameObject.SetActive(true);
    if (quest.RewardType == "coins") {
      UserTools.GrantCurrency(quest.RewardAmount);
      UIManager.Instance.SpawnGoldConfetti();
      UIManager.Instance.LuckyStarsBurst();
    } else if (quest.RewardType == "item") {
      UserTools.GrantItem(quest.RewardName, null, quest.RewardAmount);
      UIManager.Instance.SpawnGoldConfetti();
    } else if (quest.RewardType == "skin") {
      SkinManager.Instance.GrantSkin(quest.RewardName);
      // The granted skin is then set as the current skin, and after 1.75 s the shiny popup is
      // shown for it.
      SkinManager.Instance.SetCurrentSkin(quest.RewardName); /* set this skin after because GrantSkin sets it to current */
      GameTools.DoAfter(() => {
        SkinManager.Instance.ShinyPopup(false, quest.RewardName, true);
      }, 1.75f);
      UIManager.Instance.SpawnGoldConfetti();
    } else {
      UIManager.Instance.SpawnGoldConfetti();
    }
    // Coin and mystery rewards skip the item popup. Coins rely on the gold confetti and star
    // burst.
    if (quest.RewardType != "coins" && quest.RewardType != "mystery") {
      // get reward name
      string rewardName = quest.RewardName.Replace('-', ' ');
      // instantiate notification prefab
      GameObject itemPopup = Instantiate(UIManager.Instance.QuestRewardPopupPrefab);
      itemPopup.transform.parent = UIManager.Instance.UI.transform;
      itemPopup.SetActive(false);
      GameTools.UIElementCenter(itemPopup);
      Image image = GameTools.GetComponentByName<Image>(itemPopup, "Image", true);
      // Size comes from the sprite's world bounds times 100, not from the reward width used on the
      // page.
      image.GetComponent<RectTransform>().sizeDelta = new Vector2((quest.RewardIcon.bounds.size.x * 100f), (quest.RewardIcon.bounds.size.y * 100f));
      // scale down skins
      if (quest.RewardType == "skin") {
        image.GetComponent<RectTransform>().localScale = new Vector3(.5f, .5f, .5f);
      }
      image.sprite = quest.RewardIcon;
      // animate icon
      GameTools.FadeIn(itemPopup, 0.4f);
      StartCoroutine(GameTools.ZoomObject(image.gameObject, 0.4f, 0, 1));
      Vector3 leftEnd = new Vector3(image.transform.position.x - 1.5f, image.transform.position.y, image.transform.position.z);
      GameTools.DoAfter(() => {
        GameTools.LerpTransUsingTime(image.transform, image.transform.position, leftEnd, 0.4f);
      }, 0.5f);
      Vector3 rightEnd = new Vector3(image.transform.position.x + 18, image.transform.position.y, image.transform.position.z);
      GameTools.DoAfter(() => {
        GameTools.LerpTransUsingTime(image.transform, leftEnd, rightEnd, 0.4f);
      }, 0.95f);
      GameTools.DoAfter(() => {
        GameTools.FadeOut(itemPopup, 0.4f);
      }, 1.2f);
    }
    RankManager.Instance.AddXP(quest.XPAmount);
     // Set Completed in the JJ Quests Database
    JJQuests.SubmitQuest(quest.Id, quest.QuestType == "daily-play", "metamask", PlayerPrefs.GetString("passport-external-wallet"));
    // Final quest completed, do mystery box sequence
    if(quest.RewardType == "mystery" ){
      PlayerPrefs.SetString("all-quests-completed", "true");
      UIManager.Instance.SpawnGoldConfetti(false);
      AudioManager.Instance.PlaySound("angels2");
      GameTools.DoAfter(() => {
        SceneManager.LoadScene("Home");
      }, 3.7f);
    }
  }

  /// <summary>
  /// Rebuilds when allowed, then counts quests that report complete through isCompleted but are not
  /// yet claimed.
  /// </summary>
  public int NumberOfClaimableQuests() {
    int claimableQuests = 0;
    InitQuests();
    foreach (Quest quest in Quests) {
      if (quest.isCompleted() && quest.Claimed == false) {
        claimableQuests++;
      }
    }
    return claimableQuests;
  }

  /// <summary>
  /// Rebuilds the whole quest list and, in the Quests scene, the scroller pages. It does nothing on
  /// Home, when no user is signed in, or after it has already run once since the game ended.
  /// Callers then keep whatever list is already held.
  /// </summary>
  public void InitQuests() {
    if (SceneManager.GetActiveScene().name == "Home") { /* Stops animations from running on Home Screen */
      return;
    }
    if (!UserTools.UserSignedIn) { /* Initialise empty quests- not triggered in batch game over mechanism of failed sign in */
      return;
    }
    if (GameController.Instance != null && GameController.Instance.GameOver && GameOverInitDone) { /* Stop subsequent call after gameover has been init */
      return;
    }
    // Set on every pass that gets this far. Once GameOver is true, only the first rebuild happens
    // until Start clears the flag.
    GameOverInitDone = true;
    Quests.Clear();
    if (SceneManager.GetActiveScene().name == "Quests") {
      GameObject[] removedChildren;
      // Old pages are removed before FillQuestScroller adds new ones, so repeated calls do not
      // stack duplicates.
      QuestScroller.RemoveAllChildren(out removedChildren);
    }

    int atsuSkinIndex = 4;
    int namiSkinIndex = 5;
    int mokuSkinIndex = 7;
    int raidenSkinIndex = 8;
    int raidenRewardIndex = 0;
    int atsuRewardIndex = 0;
    int namiRewardIndex = 0;
    string selectedSkinReward = "atsu";
    string notSelectedReward = "nami";
    string notSelectedReward2 = "moku";
    // The starter choice sets the icon indices and reward names of the three distance quests. For
    // example, "nami" gives icon indices 4, 5 and 8 with names raiden, atsu and moku. Any other
    // value leaves all three indices at 0 with names atsu, nami and moku.
    if (PlayerPrefs.GetString("starter") == "raiden") {
      raidenRewardIndex = namiSkinIndex;
      atsuRewardIndex = mokuSkinIndex;
      namiRewardIndex = raidenSkinIndex;
      selectedSkinReward = "atsu";
      notSelectedReward = "nami";
      notSelectedReward2 = "moku";
    } else if (PlayerPrefs.GetString("starter") == "atsu") {
      raidenRewardIndex = atsuSkinIndex;
      atsuRewardIndex = mokuSkinIndex;
      namiRewardIndex = raidenSkinIndex;
      selectedSkinReward = "raiden";
      notSelectedReward = "nami";
      notSelectedReward2 = "moku";
    } else if (PlayerPrefs.GetString("starter") == "nami") {
      raidenRewardIndex = atsuSkinIndex;
      atsuRewardIndex = namiSkinIndex;
      namiRewardIndex = raidenSkinIndex;
      selectedSkinReward = "raiden";
      notSelectedReward = "atsu";
      notSelectedReward2 = "moku";
    } else if (PlayerPrefs.GetString("starter") == "moku") {
      raidenRewardIndex = atsuSkinIndex;
      atsuRewardIndex = namiSkinIndex;
      namiRewardIndex = mokuSkinIndex;
      selectedSkinReward = "raiden";
      notSelectedReward = "atsu";
      notSelectedReward2 = "nami";
    }

    // List order matters here, because OrderedQuests and GetMostCompletedQuest scan it in reverse.
    // Titles must stay unique and unchanged, since lookups, claim flags, claim times and the
    // spend-quest button all match on them.
    Quests.Add(new Quest("Travel 50K kms", "distance", false, 50000, 500, "skin", 1, RewardIcons[raidenRewardIndex], selectedSkinReward, "Id:translate-50k"));
    Quests.Add(new Quest("Travel 100K kms", "distance", false, 100000, 1500, "skin", 1, RewardIcons[atsuRewardIndex], notSelectedReward, "Id:translate-100K"));
    Quests.Add(new Quest("Travel 150K kms", "distance", false, 150000, 2000, "skin", 1, RewardIcons[namiRewardIndex], notSelectedReward2, "Id:translate-150K"));
    Quests.Add(new Quest("Get a \"Double Slurp\"", "double-slurps", true, 1, 500, "coins", 1000, RewardIcons[0], "", "Id:translate-doubleslurp"));
    Quests.Add(new Quest("Get a \"Triple Slurp\"", "triple-slurps", true, 1, 750, "coins", 1500, RewardIcons[0], "", "Id:translate-tripleslurp"));
    Quests.Add(new Quest("Get 10 \"Triple Slurps\"", "total-triple-slurps", false, 10, 2000, "coins", 5000, RewardIcons[0], "", "Id:translate-10tripleslurp"));
    Quests.Add(new Quest("Get a \"Rebound\"", "single-rebounds", true, 1, 500, "coins", 1000, RewardIcons[0], "", "Id:translate-rebound"));
    Quests.Add(new Quest("Get a \"Double Rebound\"", "double-rebounds", true, 1, 750, "coins", 2000, RewardIcons[0], "", "Id:translate-doublerebound"));
    Quests.Add(new Quest("Get 10 \"Rebounds\"", "total-single-rebounds", false, 10, 1000, "coins", 3000, RewardIcons[0], "", "Id:translate-10rebounds"));
    Quests.Add(new Quest("Get 10 \"Double Rebounds\"", "total-double-rebounds", false, 10, 2000, "coins", 5000, RewardIcons[0], "", "Id:translate-10doublerebounds"));
    Quests.Add(new Quest("Break 25 stone blocks", "large-dark-squares", false, 25, 1000, "item", 1, RewardIcons[1], "chest", "Id:translate-25stones"));
    Quests.Add(new Quest("Break 100 stone blocks", "large-dark-squares", false, 100, 2000, "item", 3, RewardIcons[6], "chest", "Id:translate-100stones"));
    Quests.Add(new Quest("Slurp 5,000 liters of jelly", "slime", false, 5000, 2000, "coins", 2000, RewardIcons[0], "", "Id:translate-5000liters"));
    Quests.Add(new Quest("Spend $0.99 on stars in the shop", "spend", false, 1, 5000, "item", 1, RewardIcons[10], "shiny-charm", "Id:translate-buystars"));
    Quests.Add(new Quest("Get a score of 5,000", "score", true, 5000, 2000, "coins", 10000, RewardIcons[0], "", "Id:translate-5000"));
    Quests.Add(new Quest("Get a score of 10,000", "score", true, 10000, 5000, "coins", 20000, RewardIcons[0], "", "Id:translate-10000"));
    Quests.Add(new Quest("Get a \"Jelly Guzzler\" score streak", "score-streak", true, 30, 500, "item", 1, RewardIcons[2], "magnet", "Id:translate-30jellystreak"));
    Quests.Add(new Quest("Slurp 5 Cursed Jelly in one run", "corrupt-slime", true, 5, 1000, "item", 3, RewardIcons[3], "shield", "Id:translate-5cursedjelly"));
    Quests.Add(new Quest("Reach the 4th Jelly Wall", "slime-walls", true, 4, 500, "item", 1, RewardIcons[1], "chest", "Id:translate-4thwall"));
    Quests.Add(new Quest("Slurp 10,000 liters of jelly", "slime", false, 10000, 1500, "coins", 5000, RewardIcons[0], "", "Id:translate-10000liters"));
    Quests.Add(new Quest("Reach the 6th Jelly Wall", "slime-walls", true, 6, 1500, "item", 3, RewardIcons[6], "chest", "Id:translate-6thwall"));
    Quests.Add(new Quest("Collect 200 Lucky Stars in one run", "coins", true, 200, 500, "item", 1, RewardIcons[2], "magnet", "Id:translate-200luckystars"));
    Quests.Add(new Quest("Collect 500 Lucky Stars in one run", "coins", true, 500, 2000, "item", 3, RewardIcons[11], "magnet", "Id:translate-500luckystars"));
    Quests.Add(new Quest("Become a Jelly God! (100x Streak)", "score-streak", true, 100, 2000, "item", 10, RewardIcons[9], "chest", "Id:translate-100xscore"));
    // Only this entry has reward type mystery and quest type complete-quests. Both trigger the
    // special handling in CreateQuestPage and ClaimQuest.
    Quests.Add(new Quest("Complete all Quests", "complete-quests", false, 0, 10000, "mystery", 1, RewardIcons[0], "gold-home-screen", ""));

    totalQuests = Quests.Count;
    // only call filling of scroller if we're in specific scene
    if (SceneManager.GetActiveScene().name == "Quests") {
      FillQuestScroller();
    }
    
    // After every rebuild, including on first load, the list is also put through UserTools'
    // saved-quest and cloud calls.
    UserTools.PreviouslySavedQuests(); // put quests in PreviouslySavedQuests
    UserTools.CloudQuests();
  }

  /// <summary>
  /// Animates the bar from empty to percent and counts the text up to progress. It runs on unscaled
  /// time, so it still moves while the game is paused. Each frame adds deltaTime / (duration * 2),
  /// so a duration of 1 takes about two seconds. It stops early if either UI element is destroyed,
  /// or after 5000 frames.
  /// </summary>
  public IEnumerator AnimateProgressBar(
    Image bar, Text progressText, int progress, int questAmount, float percent, float duration
  ) {
    float t = 0.0f;
    Vector3 start = new Vector3(0, 0, 0);
    Vector3 end = new Vector3(percent, 0, 0);
    int infinityStopper = 0;
    while (t <= 1.0 && infinityStopper < 5000) {
      if (bar == null || progressText == null) {
        yield break;
      }
      t += Time.unscaledDeltaTime / (duration * 2);
      // Applying Hermite twice gives a stronger ease in and out than a single pass.
      bar.fillAmount = Vector3.Lerp(start, end, GameTools.Hermite(GameTools.Hermite(t))).x;
      // On the last frame t can slightly exceed 1, so the shown count is clamped to progress.
      // Mid-animation, for example, t = 0.5 with progress 200 shows "100 / questAmount".
      progressText.text = (((float)progress * t) <= (float)progress) ?
        ((float)progress * t).ToString("n0") + " / " + questAmount.ToString("n0") :
        ((float)progress).ToString("n0") + " / " + questAmount.ToString("n0");
      infinityStopper++;
      yield return null;
    }
    // set to full progress
    progressText.text = progress.ToString("n0") + " / " + questAmount.ToString("n0");
    // Guarantees a visible sliver for any nonzero progress. For example, 10 of 50000 gives 0.0002,
    // which is raised to 0.02.
    if (progress > 0 && bar.fillAmount < 0.02f) {
      bar.fillAmount = 0.02f;
    }
  }
}
