/*
 * Tracks a run's score, streak multiplier and combo bonuses, and turns each scoring moment into
 * floating on-screen text. Callers report pickups and walls through ScoreEvent and streak changes
 * through UpdateScoreStreak. Continued streaks feed MultiSlurpCheck and ReboundCheck, which add
 * bonus points, and most paths end in CheckHighScore. SpawnScoreText queues texts that the
 * TextSpawner coroutine releases one per interval; each then shrinks and rises for 1.5 seconds
 * before being destroyed. LateUpdate compares the player's height with the stored best distance to
 * draw a marker and label, and UpdateBestScores writes the run's records to PlayerPrefs.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

public class ScoreManager : MonoBehaviour
{
	/// <summary>
	/// Set in Awake to the first ScoreManager that wakes; any later copy destroys itself.
	/// </summary>
	public static ScoreManager Instance;

	// MISC
	public GameObject UICanvas;
	/// <summary>
	/// ScoreEffects must hold a child named ScoreMultSparkles with a ParticleSystem, which Start
	/// and UpdateScoreStreak rely on.
	/// </summary>
	public GameObject Confetti, HighscoreBadge, DistanceBadge, SlimeBadge, CoinsBadge, ScoreEffects;
	public Font FunFont, SeriousFont;

	// SCORE
	[HideInInspector] public int Score = 0;
	/// <summary>
	/// HighestStreak is the peak multiplier reached this run; TotalStreak counts every continued
	/// streak step and nothing here resets it.
	/// </summary>
	[HideInInspector] public int HighestStreak = 0, TotalStreak = 0;
	/// <summary>
	/// MultiSlurpStreak counts fuel pickups toward double, triple and quad slurp bonuses; a quad
	/// slurp or a streak break sets it back to 0.
	/// </summary>
	[HideInInspector] public int MultiSlurpStreak = 0, NumDoubleSlurps = 0, NumTripleSlurps = 0, NumQuadSlurps = 0;
	GameController GC;
	/// <summary>
	/// Each continued streak step raises this by one, and fuel points are multiplied by it, so at a
	/// multiplier of 7 a fuel pickup scores 7.
	/// </summary>
	[HideInInspector] public int scoreMultiplier = 0;
	/// <summary>
	/// Loaded once in Start; a stored value of 0 turns off the new-highscore popup entirely.
	/// </summary>
	int highScore;
	/// <summary>
	/// Once set, CheckHighScore returns at once, so the popup and confetti fire at most once per
	/// manager.
	/// </summary>
	bool newHighScore = false;
	int bestDistance;
	/// <summary>
	/// newBestDistance is set when the marker line is built and playerBeatDistance when the player
	/// passes it; with both true CheckBestDistance only moves the label.
	/// </summary>
	bool newBestDistance, playerBeatDistance = false;
	GameObject bestDistanceTextObject;
	Text ScoreText, ScoreMultText;
	GameObject ScoreMultSparkles, ScoreMultFire;
	/// <summary>
	/// Stays true until a streak break; a wall event while it is still true pays the perfect bonus,
	/// and an ordinary wall event sets it back to true for the next stretch.
	/// </summary>
	bool perfectRun = true;
	/// <summary>
	/// Holds the ID of the last fuel blob scored, so a blob reported twice in a row scores only
	/// once.
	/// </summary>
	System.Guid LastScoreBlobID;

	// Magnet / Rebound STUFF
	int fuelScore = 1, coinScore = 1;
	/// <summary>
	/// Counts fuel pickups made while Rebounding is true; ReboundCheck pays on values 1, 2 and 3
	/// and resets it after 3.
	/// </summary>
	[HideInInspector] public int ReboundStreak = 0;
	[HideInInspector] public bool Rebounding = false;
	[HideInInspector] public int NumSingleRebounds = 0, NumDoubleRebounds = 0, NumTripleRebounds = 0;
	
	// SLIME TEXTS
	int slimetacular = 20, slurpalicious = 40, slimeGuzzler = 60, slurpaholic = 80, slimeGod = 100;
	/// <summary>
	/// Tier colors paired with the thresholds above; used for the tier popup, the sparkle start
	/// color and GetStreakColor.
	/// </summary>
	Color slimetacularColor = GameTools.CreateColor(28, 220, 28, 255);
	Color slurpaliciousColor = GameTools.CreateColor(26, 232, 255, 255);
	Color slimeGuzzlerColor = GameTools.CreateColor(223, 28, 134, 255);
	Color slurpaholicColor = GameTools.CreateColor(230, 80, 21, 255);
	Color slimeGodColor = GameTools.CreateColor(238, 192, 20, 255);

	// SCORE TEXT
	List<GameObject> scoreTexts = new List<GameObject>();
	/// <summary>
	/// Minimum unscaled seconds between two queued texts becoming visible, so a changed time scale
	/// does not stall the queue.
	/// </summary>
	float textSpawnRate = 0.24f;
	float lastTextSpawn = 0.0f;
	/// <summary>
	/// Keeps a single TextSpawner coroutine; SpawnScoreText starts it only while this is false.
	/// </summary>
	bool spawnerRunning = false;

	void Awake()
    {
		if (Instance == null)
		{
			Instance = this;
		}
		else if (Instance != this)
		{
			// Destroys the whole GameObject, taking any other components on it along with the
			// duplicate.
			Destroy(gameObject);
		}
	}

	void Start()
	{
		GC = GameController.Instance;

		// GetInt returns 0 for a missing key, so on a first run highScore and bestDistance are 0,
		// which disables CheckHighScore and CheckBestDistance.
		highScore = PlayerPrefs.GetInt("Best_Score");
		bestDistance = PlayerPrefs.GetInt("Best_Altitude");

		// Both texts are found by child name under UICanvas and must carry a Shake component for
		// ScoreMultiplierEffects.
		ScoreText = GameTools.GetComponentByName<Text>(UICanvas, "ScoreText");
		ScoreMultText = GameTools.GetComponentByName<Text>(UICanvas, "ScoreMult");

		ScoreMultSparkles = GameTools.GetComponentByName<Transform>(ScoreEffects, "ScoreMultSparkles").gameObject;
	}

	void Update()
	{

	}

	void LateUpdate()
	{
		// LateUpdate runs after every Update, so the player's position for the frame is final when
		// compared.
		CheckBestDistance();
	}

	/// <summary>
	/// The three blocks run in order and later ones override earlier ones: at a multiplier of 120
	/// both the 50 and 100 blocks run, leaving the red color and both texts shaking; below 50 or
	/// after game over all shaking stops.
	/// </summary>
	public void ScoreMultiplierEffects()
	{
		if (GC.GameOver)
		{
			ScoreMultSparkles.SetActive(false);
		}

		if (scoreMultiplier < 50 || GC.GameOver)
		{
			ScoreMultText.color = GameTools.CreateColor("#FFBC00");
			if (ScoreMultText.gameObject.GetComponent<Shake>().IsShaking()) { ScoreMultText.gameObject.GetComponent<Shake>().Stop(); }
			if (ScoreText.gameObject.GetComponent<Shake>().IsShaking()) { ScoreText.gameObject.GetComponent<Shake>().Stop(); }
		}

		if (scoreMultiplier >= 50 && !GC.GameOver)
		{
			ScoreMultText.color = GameTools.CreateColor("#FFBC00");
			if (!ScoreMultText.gameObject.GetComponent<Shake>().IsShaking()) { ScoreMultText.gameObject.GetComponent<Shake>().Play(); }
			if (!ScoreText.gameObject.GetComponent<Shake>().IsShaking()) { ScoreText.gameObject.GetComponent<Shake>().Stop(); }
		}

		if (scoreMultiplier >= 100 && !GC.GameOver)
		{
			ScoreMultText.color = GameTools.CreateColor("#FF2400");
			if (!ScoreMultText.gameObject.GetComponent<Shake>().IsShaking()) { ScoreMultText.gameObject.GetComponent<Shake>().Play(); }
			if (!ScoreText.gameObject.GetComponent<Shake>().IsShaking()) { ScoreText.gameObject.GetComponent<Shake>().Play(); }
		}
	}

	/// <summary>
	/// A score under 10 earns no XP; otherwise, for 3 walls, a score of 250 and a best streak of
	/// 41, XP is 6 + 125 + 20 = 151, as each cast truncates.
	/// </summary>
	public void GameOverXP(int numWalls)
    {
		if (Score < 10) { return; }
		int xpToEarn = 0;
		xpToEarn += numWalls * 2;
		xpToEarn += (int)(Score * 0.5f);
		xpToEarn += (int)(HighestStreak * 0.5f);
		RankManager.Instance.AddXP(xpToEarn, 0.8f);
	}

	/// <summary>
	/// Dispatches on the event name; an unrecognized name only reaches CheckHighScore. The perfect
	/// wall branch is tested before the plain wall branch, so only a wall reached with perfectRun
	/// still true pays the bonus.
	/// </summary>
	public void ScoreEvent(string scoreEvent, System.Guid blobID = new System.Guid())
	{
		if (scoreEvent == "fuel")
		{
			if (blobID == LastScoreBlobID) { return; }
			LastScoreBlobID = blobID;

			MultiSlurpStreak++;
			if (Rebounding) { ReboundStreak++; }

			// Runs before the points are computed, so they use the raised multiplier: at 4 it
			// becomes 5 and the pickup scores 5.
			UpdateScoreStreak(true);
			int score = scoreMultiplier > 0 ? (fuelScore * scoreMultiplier) : fuelScore;
			Score += score;
			SpawnScoreText("+" + score.ToString("n0"), 100, new Color(1.0f, 1.0f, 1.0f), false, false, "serious");
		}
		else if (scoreEvent == "StoneBreak")
		{
			int score = 100;
			Score += score;
			SpawnScoreText("+" + score.ToString("n0"), 100, new Color(1.0f, 1.0f, 1.0f), false, false, "serious");
		}
		else if (scoreEvent == "coin")
		{

		}
		else if (perfectRun && scoreEvent == "wall")
		{
			// Pays 200 per slime wall, so 3 walls give 600.
			int score = 200 * SlimeManager.Instance.numberOfSlimeWalls;

			AudioManager.Instance.PlaySound("select", 0f, 1f, 1f, true);
			ClearScoreTexts();
			SpawnScoreText("PERFECT!!", 300, GameTools.CreateColor("#ffba00"), true, false, "fun");
			// An empty text still takes one TextSpawner slot, putting one spawn interval between
			// PERFECT and the wall label.
			SpawnScoreText("", 260, GameTools.CreateColor("#ffba00"), true, false, "fun");
			// SlimeWallsReached + 1 labels the wall being entered.
			SpawnScoreText("JELLY WALL " + (GC.SlimeWallsReached + 1).ToString(), 300, new Color(1.0f, 1.0f, 1.0f), true, false, "fun");
			SpawnScoreText("+" + score.ToString("n0"), 100, GameTools.CreateColor("#ffba00"), true, false, "serious");
			Score += score;
		}
		else if (scoreEvent == "wall")
		{
			ClearScoreTexts();
			SpawnScoreText("JELLY WALL " + (GC.SlimeWallsReached + 1).ToString(), 300, new Color(1.0f, 1.0f, 1.0f), true, false, "fun");
			perfectRun = true;
		}

		CheckHighScore();
	}

	/// <summary>
	/// Chosen from HighestStreak rather than the current multiplier: 45 gives the slurpalicious
	/// color, and anything under 20 stays white.
	/// </summary>
	public Color GetStreakColor()
    {
		int streak = HighestStreak;
		Color color = GameTools.CreateColor(255, 255, 255, 255);
		if (streak >= slimetacular && streak < slurpalicious) { color = slimetacularColor; }
		else if (streak >= slurpalicious && streak < slimeGuzzler) { color = slurpaliciousColor; }
		else if (streak >= slimeGuzzler && streak < slurpaholic) { color = slimeGuzzlerColor; }
		else if (streak >= slurpaholic && streak < slimeGod) { color = slurpaholicColor; }
		else if (streak >= slimeGod) { color = slimeGodColor; }
		return color;
    }

	/// <summary>
	/// True continues the streak; false breaks it only when the multiplier is above 0, no shield is
	/// active and the player is not arrow boosting.
	/// </summary>
	public void UpdateScoreStreak(bool continueStreak)
	{
		ParticleSystem ps = ScoreMultSparkles.GetComponent<ParticleSystem>();
		var main = ps.main;

		if (continueStreak)
		{
			scoreMultiplier++;
			TotalStreak++;

			// False at each exact tier threshold and from slimeGod up, so combo popups then leave
			// the texts on screen; 40 gives false, 41 gives true and 100 or more gives false.
			bool clearTexts = scoreMultiplier != slimetacular && scoreMultiplier != slurpalicious && scoreMultiplier != slimeGuzzler && scoreMultiplier != slurpaholic && scoreMultiplier < slimeGod;
			MultiSlurpCheck(clearTexts);
			ReboundCheck(clearTexts);

			// Each tier compares with ==, so it fires once per climb and again only after a break
			// brings the multiplier back under it.
			if (scoreMultiplier == slimetacular)
			{
				ClearScoreTexts();
				SpawnScoreText("JELLY-TACULAR!", 300, slimetacularColor, true, false, "fun");
				main.startColor = slimetacularColor;

				// The tier bonus equals the threshold, so reaching 20 adds 20 points.
				int score = slimetacular;
				SpawnScoreText("+" + score.ToString("n0"), 100, GameTools.CreateColor(89, 187, 60, 255), false, false, "serious");
				Score += score;

				ScoreMultSparkles.SetActive(true);
				AudioManager.Instance.PlaySound("xp", 0, 1.0f, 1.0f, true);
				AudioManager.Instance.NorlerexVoice();
			}
			else if (scoreMultiplier == slurpalicious)
			{
				ClearScoreTexts();
				SpawnScoreText("SLURP-ALICOUS!", 300, slurpaliciousColor, true, false, "fun");
				main.startColor = slurpaliciousColor;

				int score = slurpalicious;
				SpawnScoreText("+" + score.ToString("n0"), 100, GameTools.CreateColor(89, 187, 60, 255), false, false, "serious");
				Score += score;

				AudioManager.Instance.PlaySound("xp", 0, 1f, 1f, true);
				AudioManager.Instance.NorlerexVoice();
			}
			else if (scoreMultiplier == slimeGuzzler)
			{
				ClearScoreTexts();
				SpawnScoreText("JELLY-GUZZLER!", 300, slimeGuzzlerColor, true, false, "fun");
				main.startColor = slimeGuzzlerColor;

				int score = slimeGuzzler;
				SpawnScoreText("+" + score.ToString("n0"), 100, GameTools.CreateColor(89, 187, 60, 255), false, false, "serious");
				Score += score;

				AudioManager.Instance.PlaySound("xp", 0, 1f, 1f, true);
				AudioManager.Instance.NorlerexVoice();
			}
			else if (scoreMultiplier == slurpaholic)
			{
				ClearScoreTexts();
				SpawnScoreText("SLURP-A-HOLIC!", 300, slurpaholicColor, true, false, "fun");
				main.startColor = slurpaholicColor;

				int score = slurpaholic;
				SpawnScoreText("+" + score.ToString("n0"), 100, GameTools.CreateColor(89, 187, 60, 255), false, false, "serious");
				Score += score;

				AudioManager.Instance.PlaySound("xp", 0, 1f, 1f, true);
				AudioManager.Instance.NorlerexVoice();
			}
			else if (scoreMultiplier == slimeGod)
			{
				// Unlike the lower tiers, this branch keeps the current texts on screen and turns
				// on the crown through SkinManager.
				SpawnScoreText("JELLY GOD", 300, slimeGodColor, true, false, "fun");
				main.startColor = slimeGodColor;

				int score = slimeGod;
				SpawnScoreText("+" + score.ToString("n0"), 100, GameTools.CreateColor(89, 187, 60, 255), false, false, "serious");
				SkinManager.Instance.SlimeGodCrown(true, null);

				AudioManager.Instance.PlaySound("xp", 0, 1f, 1f, true);
				AudioManager.Instance.NorlerexVoice();
			}
			// A bold multiplier popup follows every continued step, after any combo or tier texts.
			SpawnScoreText(scoreMultiplier.ToString("n0") + "X", 190, GameTools.CreateColor(255, 255, 60, 255), false, true, "fun");
			if (scoreMultiplier > HighestStreak) { HighestStreak = scoreMultiplier; }
		}
		else if (!continueStreak && scoreMultiplier > 0 && !GC.ShieldActive && !GC.PlayerScript.IsArrowBoosting)
		{
			// A break clears texts and resets the multiplier, combo and rebound counters, so the
			// next pickup starts over at a multiplier of 1.
			ClearScoreTexts();
			scoreMultiplier = 0;
			MultiSlurpStreak = 0;
			ReboundStreak = 0;
			Rebounding = false;
			SpawnScoreText("STREAK BROKEN!", 140, new Color(0.827451f, 0.1411765f, 0.1411765f), true, false, "fun");
			// The next wall event then takes the plain branch and sets this back to true.
			perfectRun = false;
			SkinManager.Instance.SlimeGodCrown(false);
			ScoreMultSparkles.SetActive(false);
		}

		// Runs after both a continued and a broken streak, so shake and color always match the new
		// multiplier.
		ScoreMultiplierEffects();
		CheckHighScore();
	}

	/// <summary>
	/// Skipped under a super item or magnet, and when ReboundStreak &gt;= MultiSlurpStreak - 1, so
	/// rebound bonuses take precedence: at 3 pickups with 2 rebounds it returns.
	/// </summary>
	public void MultiSlurpCheck(bool clearTexts)
	{
		if (GC.SuperItemActive || GC.MagnetActive) { return; }

		if (ReboundStreak >= MultiSlurpStreak - 1) { return; }

		// Bonuses scale with the multiplier; a triple slurp at a multiplier of 6 adds 60.
		int doubleSlurpScore = 5 * scoreMultiplier;
		int tripleSlurpScore = 10 * scoreMultiplier;
		int quadSlurpScore = 15 * scoreMultiplier;

		if (MultiSlurpStreak == 2 && scoreMultiplier >= 2)
		{
			if (clearTexts) { if (!GC.SuperItemActive && !GC.MagnetActive) { ClearScoreTexts(); } }
			AudioManager.Instance.PlaySound("doubleSlurp", 0, 1.0f, 1.0f, true);
			AudioManager.Instance.NorlerexVoice();
			SpawnScoreText("DOUBLE SLURP!", 220, GameTools.CreateColor("#eC982B"), true, false, "fun");
			SpawnScoreText("+" + doubleSlurpScore.ToString("n0"), 100, GameTools.CreateColor("#eC982B"), false, false);
			Score += doubleSlurpScore;
			NumDoubleSlurps++;
		}

		if (MultiSlurpStreak == 3 && scoreMultiplier >= 3)
		{
			if (clearTexts) { if (!GC.SuperItemActive && !GC.MagnetActive) { ClearScoreTexts(); } }
			AudioManager.Instance.PlaySound("trippleSlurp", 0, 1.0f, 1.0f, true);
			AudioManager.Instance.NorlerexVoice();
			SpawnScoreText("TRIPLE SLURP!", 250, GameTools.CreateColor("#ff6c00"), true, false, "fun");
			SpawnScoreText("+" + tripleSlurpScore.ToString("n0"), 100, GameTools.CreateColor(236, 152, 43), false, false);
			Score += tripleSlurpScore;
			NumTripleSlurps++;
		}

		if (MultiSlurpStreak == 4 && scoreMultiplier >= 4)
		{
			if (clearTexts) { if (!GC.SuperItemActive && !GC.MagnetActive) { ClearScoreTexts(); } }
			AudioManager.Instance.PlaySound("quadSlurp", 0, 1.0f, 1.0f, true);
			AudioManager.Instance.NorlerexVoice();
			SpawnScoreText("QUADRUPLE SLURP!", 270, GameTools.CreateColor("#FF4E03"), true, false, "fun");
			SpawnScoreText("+" + quadSlurpScore.ToString("n0"), 100, GameTools.CreateColor(236, 152, 43), false, false);
			Score += quadSlurpScore;
			NumQuadSlurps++;
			// Only the quad resets the count, so the next pickup begins a fresh double, triple and
			// quad sequence.
			MultiSlurpStreak = 0;
		}

		CheckHighScore();
	}

	/// <summary>
	/// Pays 10, 20 or 30 times the multiplier on a streak of 1, 2 or 3; a double rebound at a
	/// multiplier of 8 adds 160.
	/// </summary>
	public void ReboundCheck(bool clearTexts)
	{
		// super rebound is ignored while super or magnet is active
		if (GC.SuperItemActive || GC.MagnetActive) { return; }

		int reboundScore = 10 * scoreMultiplier;
		int doubleReboundScore = 20 * scoreMultiplier;
		int tripleReboundScore = 30 * scoreMultiplier;

		if (ReboundStreak == 1 && scoreMultiplier > 0)
		{
			if (clearTexts) { if (!GC.SuperItemActive && !GC.MagnetActive) { ClearScoreTexts(); } }
			AudioManager.Instance.PlaySound("rebound1", 0, 1.0f, 1.0f, true);
			AudioManager.Instance.NorlerexVoice();
			SpawnScoreText("REBOUND!", 220, GameTools.CreateColor(0, 210, 255), true, false, "fun");
			SpawnScoreText("+" + reboundScore.ToString("n0"), 100, GameTools.CreateColor(0, 210, 255), false, false, "serious");
			Score += reboundScore;
			NumSingleRebounds++;
		}

		if (ReboundStreak == 2 && scoreMultiplier > 1)
		{
			if (clearTexts) { if (!GC.SuperItemActive && !GC.MagnetActive) { ClearScoreTexts(); } }
			AudioManager.Instance.PlaySound("rebound2", 0, 1.0f, 1.0f, true);
			AudioManager.Instance.NorlerexVoice();
			SpawnScoreText("DOUBLE REBOUND!!", 220, GameTools.CreateColor(0, 210, 255), true, false, "fun");
			SpawnScoreText("+" + doubleReboundScore.ToString("n0"), 100, GameTools.CreateColor(0, 210, 255), false, false, "serious");
			Score += doubleReboundScore;
			NumDoubleRebounds++;
		}

		if (ReboundStreak == 3 && scoreMultiplier >= 2)
		{
			if (clearTexts) { if (!GC.SuperItemActive && !GC.MagnetActive) { ClearScoreTexts(); } }
			AudioManager.Instance.PlaySound("rebound3", 0, 1.0f, 1.0f, true);
			AudioManager.Instance.NorlerexVoice();
			SpawnScoreText("TRIPLE REBOUND!!!", 220, GameTools.CreateColor(0, 210, 255), true, false, "fun");
			SpawnScoreText("+" + tripleReboundScore.ToString("n0"), 100, GameTools.CreateColor(0, 210, 255), false, false, "serious");
			Score += tripleReboundScore;
			NumTripleRebounds++;
			// Resetting after the triple lets the next rebounding pickup count as a single rebound
			// again.
			ReboundStreak = 0;
		}

		CheckHighScore();
	}

	/// <summary>
	/// Compares with the stored PlayerPrefs values rather than the cached highScore; a new altitude
	/// is saved but does not set isRecord, so it alone spawns no confetti.
	/// </summary>
	public void UpdateBestScores(int newAltitude, int newSlimeSlurped, int coins, int walls)
	{
		bool isRecord = false;

		if (Score > PlayerPrefs.GetInt("Best_Score"))
		{
			PlayerPrefs.SetInt("Best_Score", Score);
			// Only a new best score shows the badge.
			ShowHighscoreBadge(HighscoreBadge);
			isRecord = true;
		}

		if (walls > PlayerPrefs.GetInt("Best_Walls"))
		{
			PlayerPrefs.SetInt("Best_Walls", walls);
			isRecord = true;
		}

		if (newAltitude > PlayerPrefs.GetInt("Best_Altitude"))
		{
			PlayerPrefs.SetInt("Best_Altitude", newAltitude);
		}

		if (newSlimeSlurped > PlayerPrefs.GetInt("Best_Slime_Slurped"))
		{
			PlayerPrefs.SetInt("Best_Slime_Slurped", newSlimeSlurped);
			isRecord = true;
		}

		if (coins > PlayerPrefs.GetInt("Best_Coins"))
		{
			PlayerPrefs.SetInt("Best_Coins", coins);
			isRecord = true;
		}

		if (isRecord) { SpawnConfetti(); } 
	}

	/// <summary>
	/// Erases every PlayerPrefs key, asks UserTools for the cloud reset, hides the coin button and
	/// overlay, disables home screen buttons and shows the RestartApp popup.
	/// </summary>
	public static async Task ResetScoresAndStatsAsync()
    {
		bool passportKey = PlayerPrefs.HasKey("passport-id");

		PlayerPrefs.DeleteAll();
		UserTools.CloudResetScoresAndStats();

		GameObject coinsCargo = GameTools.GetComponentByName<RectTransform>(UIManager.Instance.UI, "CoinCountButton").gameObject;
		GameObject overlay = GameTools.GetComponentByName<RectTransform>(UIManager.Instance.SettingsPopup, "Overlay").gameObject;
		GameObject restartApp = GameTools.GetComponentByName<RectTransform>(UIManager.Instance.SettingsPopup, "RestartApp").gameObject;
		coinsCargo.SetActive(false);
		overlay.SetActive(false);

		UIManager.Instance.EnableAllHomeScreenButtons(false);
		UIManager.Instance.ShowPopup(restartApp);
    }

	/// <summary>
	/// Fires once per manager, and not at all when no best score was stored; with a best of 500,
	/// reaching 510 shows the popup and confetti.
	/// </summary>
	void CheckHighScore()
	{
		if (newHighScore || highScore == 0) { return; }
		if (Score > highScore)
		{
			ClearScoreTexts();
			SpawnScoreText("NEW HIGHSCORE!", 260, GameTools.CreateColor(220, 140, 20), true, false, "fun");
			newHighScore = true;
			SpawnConfetti();
		}
	}

	/// <summary>
	/// Converts the stored altitude to a world height by adding the start altitude: a best of 300
	/// with a start of 20 puts the line at y 320, built once the player is within 60 units below
	/// it.
	/// </summary>
	void CheckBestDistance()
	{
		int bestDistanceMod = bestDistance + GC.playerStartAltitude;

		if (newBestDistance)
		{
			// The label is re-projected every frame so it stays at the line's height as the camera
			// moves.
			bestDistanceTextObject.transform.position = Camera.main.WorldToScreenPoint(new Vector3(0, bestDistanceMod, 0));
		}

		if ((newBestDistance && playerBeatDistance) || bestDistance == 0) { return; }

		if (bestDistanceMod - GC.Player.transform.position.y <= 60.0f && !newBestDistance)
		{
			GameObject bestDistanceFlag = new GameObject();
			bestDistanceFlag.AddComponent<LineRenderer>();
			LineRenderer lr = bestDistanceFlag.GetComponent<LineRenderer>();
			// A built-in colored shader gives the line a plain fading white without a material
			// asset.
			lr.material = new Material(Shader.Find("Hidden/Internal-Colored"));
			lr.startColor = new Color(1, 1, 1, 0.3f);
			lr.endColor = new Color(1, 1, 1, 0f);
			lr.startWidth = 0.12f;
			lr.endWidth = 0.12f;

			// Takes the world x of the screen's left and right edges, then puts both ends at the
			// best-distance height so the line spans the view.
			Vector3 p1 = Camera.main.ScreenToWorldPoint(new Vector3(0, 0, 0));
			p1.y = bestDistanceMod;
			p1.z = 0;

			Vector3 p2 = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, 0, 0));
			p2.y = bestDistanceMod;
			p2.z = 0;

			bestDistanceFlag.transform.position = new Vector3(0, bestDistanceMod, 0);
			lr.SetPosition(0, p1);
			lr.SetPosition(1, p2);

			bestDistanceTextObject = new GameObject("bestDistanceTextContainer");
			bestDistanceTextObject.transform.SetParent(UICanvas.transform, false);
			bestDistanceTextObject.transform.SetSiblingIndex(0);
			bestDistanceTextObject.transform.position = Camera.main.WorldToScreenPoint(new Vector3(0, bestDistanceMod, 0));

			Text scoreText = bestDistanceTextObject.AddComponent<Text>();
			// The label scales the stored altitude by altitudeMultiplyer for display.
			scoreText.text = "Best Distance: " + (bestDistance * GC.altitudeMultiplyer).ToString("n0") + " kms";
			scoreText.font = FunFont;
			scoreText.material = FunFont.material;
			scoreText.fontSize = 48;
			scoreText.color = new Color(1f, 1f, 1f, 1f);
			scoreText.fontStyle = FontStyle.Bold;
			scoreText.alignment = TextAnchor.MiddleCenter;
			scoreText.horizontalOverflow = HorizontalWrapMode.Overflow;
			scoreText.verticalOverflow = VerticalWrapMode.Overflow;

			newBestDistance = true;
		}

		// Once the player is level with or above the line, the popup shows and playerBeatDistance
		// makes later frames return early.
		if (bestDistanceMod - GC.Player.transform.position.y <= 0.0f)
		{
			ClearScoreTexts();
			SpawnScoreText("BEST DISTANCE!", 260, GameTools.CreateColor(220, 140, 20), true, false, "fun");
			SpawnConfetti();
			playerBeatDistance = true;
		}
	}

	void ShowHighscoreBadge(GameObject badge)
	{
		// Hides the plain best-score text so the badge takes its place.
		GameObject gameOverBestScore = GameTools.GetComponentByName<Text>(UIManager.Instance.UI, "GameOverBestScore").gameObject;
		if (gameOverBestScore != null) { gameOverBestScore.SetActive(false); }

		if (badge) { StartCoroutine(HighscoreBadgeRoutine(badge)); }
	}

	/// <summary>
	/// Grows the badge from 0 to its starting x scale using unscaled time, so it still animates
	/// with time scale at 0; with a scale of 1 and speed 1.6 it takes about 1.6 seconds.
	/// </summary>
	IEnumerator HighscoreBadgeRoutine(GameObject badge)
	{
		float speed = 1.6f;
		badge.SetActive(true);
		float endScale = badge.transform.localScale.x;
		float t = 0f;
		while (t < endScale)
		{
			badge.transform.localScale = new Vector3(t, t, t);
			yield return null;
			t += Time.unscaledDeltaTime / speed;
		}
	}

	// SCORE TEXT

	public void SpawnScoreText(string scoreString, int fontSize, Color color, bool centered, bool bold = false, string fontName = "serious")
	{
		// Texts start inactive and only enter the queue; TextSpawner activates them later.
		// Centered texts sit 4 units below the camera center, the others at the player's screen
		// position.
		GameObject scoreTextObject = new GameObject("scoreTextContainer");
		scoreTextObject.transform.SetParent(UICanvas.transform, false);
		scoreTextObject.SetActive(false);
		if (centered)
		{
			scoreTextObject.transform.position = Camera.main.WorldToScreenPoint(new Vector3(0, Camera.main.transform.position.y - 4f, 0));
		}

		else
		{
			scoreTextObject.transform.position = Camera.main.WorldToScreenPoint(GC.Player.transform.position);
		}
		Text scoreText = scoreTextObject.AddComponent<Text>();
		scoreText.text = scoreString;

		// Any name other than serious selects FunFont.
		Font TempFont = fontName == "serious" ? SeriousFont : FunFont;
		scoreText.font = TempFont;
		scoreText.material = TempFont.material;
		scoreText.fontSize = fontSize;
		// Alpha is forced to 1 whatever color is passed, and FadeIn later brings the text in.
		scoreText.color = new Color(color.r, color.g, color.b, 1f);
		if (bold) { scoreText.fontStyle = FontStyle.Bold; }
		
		scoreText.alignment = TextAnchor.MiddleCenter;
		scoreText.horizontalOverflow = HorizontalWrapMode.Overflow;
		scoreText.verticalOverflow = VerticalWrapMode.Overflow;

		Shadow textOutline = scoreText.gameObject.AddComponent<Outline>();
		textOutline.effectDistance = new Vector2(3.5f, -3.5f);
		textOutline.effectColor = GameTools.CreateColor("#1C0933");

		scoreTexts.Add(scoreTextObject);
		
		// Start the text spawner if not present
		if (!spawnerRunning) { StartCoroutine(TextSpawner()); }
	}

	/// <summary>
	/// Each frame, once textSpawnRate has passed since the last release, the first queued text
	/// without a _Data component gets one, which marks it as started; a burst of 4 texts thus takes
	/// about 0.72 seconds to appear.
	/// </summary>
	IEnumerator TextSpawner()
	{
		spawnerRunning = true;

		while(true)
		{
			if ((Time.unscaledTime - lastTextSpawn) >= textSpawnRate)
			{
				for (int i = 0; i < scoreTexts.Count; i++)
				{
					if (scoreTexts[i].GetComponent<_Data>() == null)
					{
						lastTextSpawn = Time.unscaledTime;
						scoreTexts[i].AddComponent<_Data>();
						GameTools.FadeIn(scoreTexts[i], 0.2f, true);
						StartCoroutine(ShrinkText(scoreTexts[i]));
						StartCoroutine(MoveText(scoreTexts[i]));
						break;
					}
				}
			}

			yield return null;
		}
	}

	/// <summary>
	/// Scale falls linearly from its start to 0 over 1.5 seconds, half size at 0.75 seconds; the
	/// null check stops the loop if ClearScoreTexts destroyed the object.
	/// </summary>
	IEnumerator ShrinkText(GameObject scoreTextObject)
	{
		scoreTextObject.SetActive(true);
		Text scoreText = scoreTextObject.GetComponent<Text>();

		float duration = 1.5f;
		float timeStarted = Time.unscaledTime;
		bool shrinking = true;
		Vector3 originalScale = scoreText.transform.localScale;
		while (shrinking && scoreTextObject != null)
		{
			float timeSinceStarted = Time.unscaledTime - timeStarted;
			float percentageComplete = timeSinceStarted / duration;
			float scalePercent = (1 - percentageComplete) * originalScale.x;
			scoreText.transform.localScale = new Vector3(scalePercent, scalePercent, scalePercent);
			if (percentageComplete >= 1)
			{
				shrinking = false;
			}
			yield return null;
		}
		if (scoreTextObject != null)
		{
			// ShrinkText, not MoveText, removes the finished text from the queue and destroys it.
			scoreTexts.Remove(scoreTextObject);
			Destroy(scoreTextObject);
		}
	}

	/// <summary>
	/// Rises 400 units over the same 1.5 seconds as the shrink, for example 80 units after 0.3
	/// seconds.
	/// </summary>
	IEnumerator MoveText(GameObject scoreTextObject)
	{
		Text scoreText = scoreTextObject.GetComponent<Text>();

		float duration = 1.5f;
		float distance = 400.0f;
		float timeStarted = Time.unscaledTime;
		bool moving = true;
		Vector3 originalPos = scoreText.transform.position;
		while (moving && scoreTextObject != null)
		{
			float timeSinceStarted = Time.unscaledTime - timeStarted;
			float percentageComplete = timeSinceStarted / duration;
			float yPos = distance * percentageComplete;
			scoreText.transform.position = new Vector3(originalPos.x, originalPos.y + yPos, originalPos.z);
			if (percentageComplete >= 1)
			{
				moving = false;
			}
			yield return null;
		}
	}

	/// <summary>
	/// Destroys both queued and visible texts; the animation coroutines then see the objects as
	/// null and stop.
	/// </summary>
	public void ClearScoreTexts()
	{
		for (int i = 0; i < scoreTexts.Count; i++)
		{
			Destroy(scoreTexts[i]);
		}
		scoreTexts.Clear();
	}

	/// <summary>
	/// Replaces the previous wall count in the label with the current one and sets its ordinal
	/// suffix, then slides the label left 25 units per frame until its right edge passes the
	/// screen's left edge, and restores the original x.
	/// </summary>
	public IEnumerator SlimeWallText()
	{
		float speed = 25f;
		Text slimeWallText = GameTools.GetComponentByName<Text>(GC.GameUI, "SlimeWallText");
		Text suffixText = GameTools.GetComponentByName<Text>(slimeWallText.gameObject, "Suffix");
		float ogX = slimeWallText.transform.position.x;
		if (GC.SlimeWallsReached > 1)
		{
			slimeWallText.text = slimeWallText.text.Replace((GC.SlimeWallsReached - 1).ToString("n0"), GC.SlimeWallsReached.ToString("n0"));
		}
		suffixText.text = GameTools.GetOrdinalSuffix(GC.SlimeWallsReached);
		while ((slimeWallText.transform.position.x + slimeWallText.GetComponent<RectTransform>().sizeDelta.x + 10) > (Camera.main.ScreenToWorldPoint(new Vector3(0, 0, 0)).x))
		{
			slimeWallText.transform.position = new Vector3(slimeWallText.transform.position.x - speed, slimeWallText.transform.position.y, slimeWallText.transform.position.z);
			yield return null;
		}
		slimeWallText.transform.position = new Vector3(ogX, slimeWallText.transform.position.y, slimeWallText.transform.position.z);
	}

	/// <summary>
	/// Every confetti request goes to UIManager's gold confetti.
	/// </summary>
	void SpawnConfetti(Transform trans = null)
	{
		UIManager.Instance.SpawnGoldConfetti();
	}
}
