/*
 * Runs the player slime: drag-to-fling steering, fuel that drains while rising and on each fling,
 * arrow-boost sequences, scale animations, power-up visuals, screen-edge wrapping and death. Start
 * sizes the fuel tank from upgrades, caches physics and camera, builds the steering line and fires
 * an upward launch. Update reads input and refreshes fuel and visuals, while FixedUpdate applies
 * the physics side. FlingControls stores a fling length, angle and the applyFlingBoost flag while
 * the finger is held, and FlingControlsFixed spends them through Boost on release, so both must
 * keep the same gates. Shared game state such as playerReady, InputEnabled, SuperItemActive and
 * the shields lives on GameController (GC), and many paths return early when GC is null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MoreMountains.NiceVibrations;

/// <summary>
/// Attached to the player GameObject; expects a Rigidbody2D and SpriteRenderer on it and the
/// SlimeTrail, MagnetGlow and ShieldGlow references set in the Inspector.
/// </summary>
public class Player : MonoBehaviour
{
    [Header("Identifiers")]
    public string ItemID;
    public string Rarity;

    [Header("Components")]
    public GameObject Heading;
    GameController GC;
    public GameObject SlimeTrail;
    public GameObject MagnetGlow;
    public GameObject ShieldGlow;

    [Header("Steering Settings")]
    public float boostSpeed;
    /// <summary>
    /// Speed cap applied with ClampMagnitude after the launch impulse and at the end of every
    /// ungated physics step.
    /// </summary>
    public float maxVelocity;
    public float steerForce;
    /// <summary>
    /// HUD gauge found by tag in Start; its local y scale is animated to show the fuel level.
    /// </summary>
    GameObject fuelTankSlime;
    GameObject fuelTankWarning;

    [Header("Particle Systems")]
    public GameObject DarkSquareParticlesPrefab;
    ParticleSystem SlimeTrailParticles;

    [Header("Other Settings")]
    Rigidbody2D rb2D;
    Camera mainCamera;
    Vector3 screenPos;
    float angleOffset;
    /// <summary>
    /// Added to both screen-edge x positions in WorldWrap to move the wrap thresholds.
    /// </summary>
    float screenWrapOffset;
    float OriginalGravityScale;
    [Header("Fling Controls")]
    Vector3 initialTouchPos;
    LineRenderer flingLine;
    float flingLength;
    GameObject SteeringLine;
    LineRenderer lr;
    /// <summary>
    /// Set while a drag is held with fuel left, and cleared by Boost, so each release fires at most
    /// one fling impulse.
    /// </summary>
    bool applyFlingBoost;
    /// <summary>
    /// Z rotation in degrees; Boost pushes along playerAngle + 90, which matches the sprite's up
    /// axis when rotated to Euler(0, 0, playerAngle).
    /// </summary>
    float playerAngle;
    /// <summary>
    /// Moved only when fuel is burned, so BurnFuel measures straight-line distance since the last
    /// burn, including travel that did not burn.
    /// </summary>
    Vector3 lastBurnPosition;
    Vector3 OriginalScale;
    /// <summary>
    /// True from the first step of Squish until UnSquish starts; stops the held-finger branch
    /// restarting Squish every frame.
    /// </summary>
    bool Squished;

    [HideInInspector]
    public bool IsArrowBoosting;

    Vector3 dragPos;
    Vector3 flingDirection;
    float minFling;
    float maxFling;
    float flingSensitivity;

    [Header("Gameplay Settings")]
    public float ShopZoomedOutScale = 30;
    public float ShopZoomedInScale = 60;
    public float ShopZoomSpeed = 70;
    public float ShopParticleRate = 4.5f;
    /// <summary>
    /// Kept between 0 and MaxFuel by every write in this class.
    /// </summary>
    public float Fuel;
    [HideInInspector]
    public float MaxFuel = 100;
    /// <summary>
    /// Burned per unit of rising travel: a full 100 tank lasts about 100 / 0.65 ≈ 154 units of
    /// upward movement without boosting.
    /// </summary>
    float fuelBurnAmount = 0.65f;
    /// <summary>
    /// Cost of each fling boost, so a full 100 tank covers ten flings with no travel burn.
    /// </summary>
    float boostFuelBurnAmount = 10f;
    public bool fuelWarningRunning;
    float timeSinceLastBurn;
    /// <summary>
    /// Lerp factor per unscaled second for the gauge; the gauge moves about 3.4 × dt of the
    /// remaining gap each frame.
    /// </summary>
    float fuelTankAnimationSpeed = 3.4f;
    float originalFuelTankAnimationSpeed;
    /// <summary>
    /// Shared multiplier for every impulse: the launch uses 5×, arrow boosts 1.8×, 3× or 10×, and a
    /// fling uses its length (0 to 8).
    /// </summary>
    float boostStrength = 14.28f;

    [Header("Shake Settings")]
    public bool shake;
    float ogShakeDuration = 0.4f;
    float shakeDuration;
    /// <summary>
    /// Radius of the random offset used by Shake each frame for 0.4 unscaled seconds.
    /// </summary>
    float shakeAmount = 0.35f;

    [HideInInspector]
    public float trailRate = 70;
    [HideInInspector]
    public float subTrailRate = 10;

    /// <summary>
    /// Mirrors whether the trail is emitting so SlimeTrailOn and SlimeTrailOff skip the child
    /// search when nothing would change.
    /// </summary>
    bool slimeTrailOn = false;

    /// <summary>
    /// Power-up fields are created lazily by the Activate*Glow methods, left unparented in world
    /// space and moved onto the player each Update by FieldFollow.
    /// </summary>
    GameObject MagnetField;
    GameObject ShieldField;
    GameObject SuperItemField;
    GameObject MagnetParticles;
    GameObject SuperItemParticles;

    Color MagnetGlowColor = GameTools.CreateColor(255, 0, 0, 255);
    Color ShieldGlowColor = GameTools.CreateColor(50, 165, 165, 255);
    Color SuperItemGlowColor = GameTools.CreateColor(230, 76, 188, 255);

    /// <summary>
    /// Handles kept so the squish and swell animations can stop each other instead of fighting over
    /// transform.localScale.
    /// </summary>
    Coroutine SquishRoutine;
    Coroutine UnSquishRoutine;
    bool Swelling;
    Coroutine SwellRoutine;
    Coroutine UnSwellRoutine;
    /// <summary>
    /// Cleared by Die and set again by Revive.
    /// </summary>
    bool canDie = true;
    /// <summary>
    /// Time of the latest DoArrowBoost; its delayed watchdog compares against it to decide whether
    /// the arrow chain has stalled.
    /// </summary>
    float LastArrowBoostTime;


    void Start()
    {
        //Init
        GC = GameController.Instance;

        // Both HUD objects are looked up by tag; the warning starts hidden and LowFuelWarning
        // blinks it.
        fuelTankSlime = GameObject.FindGameObjectWithTag("FuelTankSlime");
        fuelTankWarning = GameObject.FindGameObjectWithTag("FuelTankWarning");
        if (fuelTankWarning != null)
        {
            fuelTankWarning.SetActive(false);
        }

        if (GC != null)
        {
            // Gold is checked first, so owning both upgrades gives the doubled tank, never 1.5×;
            // without GC the base 100 stays.
            if (UserTools.HasFuelTankUpgrade("gold_fuel_tank")) MaxFuel = MaxFuel * 2f;
            else if (UserTools.HasFuelTankUpgrade("silver_fuel_tank")) MaxFuel = MaxFuel * 1.5f;
        }

        // Start the travel measurement at the spawn point so the first burn needs a full unit of
        // movement.
        lastBurnPosition = transform.position;

        // Fuel must start full after MaxFuel is scaled, otherwise an upgraded tank would begin
        // partly empty.
        Fuel = MaxFuel;
        // rb2D has to be cached before InitialBoost further down, which pushes it.
        rb2D = GetComponent<Rigidbody2D>();
        mainCamera = Camera.main;
        timeSinceLastBurn = Time.realtimeSinceStartup;
        originalFuelTankAnimationSpeed = fuelTankAnimationSpeed;
        shakeDuration = ogShakeDuration;

        SlimeTrailParticles = SlimeTrail.GetComponent<ParticleSystem>();
        // Parks the shader's shine band at -0.5, the same rest value Shine returns to after each
        // sweep.
        GetComponent<SpriteRenderer>().material.SetFloat("_ShineLocation", -0.5f);

        // Saved baselines: the squish and swell animations return to OriginalScale, and
        // ResetGravity restores OriginalGravityScale after an arrow boost zeroes it.
        OriginalScale = transform.localScale;
        OriginalGravityScale = GetComponent<Rigidbody2D>().gravityScale;

        //Make particle emitters trigger collisions
        ParticleSystem[] PSList = GetComponentsInChildren<ParticleSystem>();
        // Points collider slot 0 of each child particle system's trigger module at the camera
        // container, so trigger events from those particles are tested against that object.
        foreach (ParticleSystem ps in PSList)
        {
            ParticleSystem.TriggerModule TM = ps.trigger;
            if (GC != null)
            {
                TM.SetCollider(0, GC.CameraContainer.GetComponent<Transform>());
            }
        }

        //Initialize steering line
        SteeringLine = new GameObject();
        // Runtime line from the player toward the fling direction, white at 30% alpha fading to
        // clear and widening from 0.1 to 0.7.
        SteeringLine.AddComponent<LineRenderer>();
        lr = SteeringLine.GetComponent<LineRenderer>();
        lr.material = new Material(Shader.Find("Hidden/Internal-Colored"));
        lr.startColor = new Color(1, 1, 1, 0.3f);
        lr.endColor = new Color(1, 1, 1, 0);
        lr.startWidth = 0.1f;
        lr.endWidth = 0.7f;

        // Launch happens on spawn; input stays blocked until Update sees the player above the
        // bottom of the screen.
        InitialBoost();

        // Wrapping runs as its own coroutine; it stops when the object is deactivated, which is
        // why Revive starts it again.
        StartCoroutine(WorldWrap());
    }

    void Update()
    {
        // Input is read before BurnFuel and the gauge update, so fuel changes from this frame show
        // on the gauge in the same frame.
        FlingControls();
        BurnFuel();
        UpdateFuelTank();
        Shake();
        FieldFollow();
        if (GC != null)
        {
            // First frame the launched player rises above the bottom edge: input unlocks and the
            // magnet and super item particle systems are made once, parented at the player's
            // origin and stopped until a power-up plays them. ActivateMagnetGlow and
            // ActivateSuperItemGlow use these objects, so they need this step to have run.
            if (!GC.playerReady && transform.position.y > GameTools.BottomOfScreen())
            {
                GC.playerReady = true;

                MagnetParticles = Instantiate(GC.MagnetParticles);
                MagnetParticles.transform.parent = gameObject.transform;
                MagnetParticles.transform.localPosition = new Vector3(0, 0, 0);
                MagnetParticles.transform.localScale = new Vector3(1, 1, 1);
                MagnetParticles.GetComponent<ParticleSystem>().Stop();

                SuperItemParticles = Instantiate(GC.SuperItemParticles);
                SuperItemParticles.transform.parent = gameObject.transform;
                SuperItemParticles.transform.localPosition = Vector3.zero;
                // The super item particles are built at twice the player's scale, the magnet ones
                // at 1×.
                SuperItemParticles.transform.localScale = new Vector3(2, 2, 2);
                SuperItemParticles.GetComponent<ParticleSystem>().Stop();
            }
        }
    }

    private void FixedUpdate()
    {
        FlingControlsFixed();
        SuperItem();
    }

    void SuperItem()
    {
        // While the super item is active this replaces player steering; FlingControls and
        // FlingControlsFixed both return early in that state.
        if (GC == null || !GC.SuperItemActive) return;


        float speed = 4f;
        float spawnHeight = 1.5f;

        // Target is the horizontal centre at 1.5× screen height, above the top edge. Subtracting
        // the current velocity from the offset makes a spring with damping: at rest 10 units below
        // the target the force is (0, 40), and it fades as velocity approaches the offset.
        Vector2 direction = ((Vector2)Camera.main.ScreenToWorldPoint(new Vector3(Screen.width/2, Screen.height * spawnHeight, 0f)) - rb2D.position) - rb2D.velocity;

        direction *= speed;

        rb2D.AddForce(direction);

        //RotateTowardsVelocity
        rb2D.rotation = GameTools.AngleFromVector(rb2D.velocity) - 90f;
    }

    public void InitialBoost()
    {
        // Without GC there is no launch, so the player stays where physics leaves it.
        if (GC == null) return;
        //Stop the Player from moving and prevent the countdown timer for fuel burn to increment
        GC.playerReady = false;
        //Send the slime up
        rb2D.AddForce(transform.up * (5f * boostStrength), ForceMode2D.Impulse);

        //Start Max Velocity
        if (rb2D.velocity.magnitude > maxVelocity) rb2D.velocity = Vector2.ClampMagnitude(rb2D.velocity, maxVelocity);

        AudioManager.Instance.JellySound();
    }

    void BurnFuel()
    {
        float minDistanceToBurn = 1f;
        float distance = Vector3.Distance(transform.position, lastBurnPosition);
        // Only fast upward travel burns, and only in steps: one burn of 0.65 per unit moved since
        // the last burn, floored at zero instead of going negative.
        if (!IsArrowBoosting && IsBurningFuel() && distance >= minDistanceToBurn)
        {
            Fuel = (Fuel - fuelBurnAmount) >= 0 ? Fuel - fuelBurnAmount : 0;
            lastBurnPosition = transform.position;
        }
    }

    void UpdateFuelTank()
    {
        if (GC == null) return;

        float maxScaleHeight = 12.1f;
        // The 1.1 factor makes the gauge reach full height at about 91% fuel: 50 of 100 fuel gives
        // 0.55 × 12.1 ≈ 6.66, and anything from 91% up is capped at 12.1.
        float fuelPercentScale = (Fuel / MaxFuel) * 1.1f;
        float lowWarningPercentage = 0.25f;

        float heightScale = maxScaleHeight * fuelPercentScale <= maxScaleHeight ? maxScaleHeight * fuelPercentScale : maxScaleHeight;

        Vector3 fuelTankTarget = new Vector3(fuelTankSlime.transform.localScale.x, heightScale, fuelTankSlime.transform.localScale.z);
        // Uses unscaled time so the gauge keeps animating when Time.timeScale is changed.
        fuelTankSlime.transform.localScale = Vector3.Lerp(fuelTankSlime.transform.localScale, fuelTankTarget, fuelTankAnimationSpeed * Time.unscaledDeltaTime);

        // StartCoroutine runs LowFuelWarning up to its first yield at once, so fuelWarningRunning
        // is already true next frame and the warning and vignette pulse start only once per
        // low-fuel spell.
        if (!fuelWarningRunning && Fuel / MaxFuel < lowWarningPercentage)
        {
            StartCoroutine(LowFuelWarning(lowWarningPercentage));
            GameObject vignette = GameTools.GetComponentByName<RectTransform>(GameController.Instance.GameUI, "VignetteImage", true).gameObject;
            GameTools.FadeIn(vignette, 0.05f);
            UIManager.Instance.PulseObject(vignette, 0.3f, 2f);
        }
    }

    /// <summary>
    /// Blinks the tank warning on for 0.5 s and off for 0.3 s in real time until fuel climbs back
    /// to at least the given share, for example through GainFuel or FillTank. Then it fades the
    /// vignette, hides the warning and clears fuelWarningRunning so the next drop can start it
    /// again.
    /// </summary>
    IEnumerator LowFuelWarning(float lowWarningPercentage)
    {
        fuelWarningRunning = true;
        AudioManager.Instance.FadeIn("warning", 0.3f);
        // The warning sound fades in and is scheduled to fade out after half a second; each off
        // phase of the blink fades it out again.
        GameTools.DoAfter(delegate { AudioManager.Instance.FadeOut("warning", 0.3f); }, 0.50f);
        while (Fuel / MaxFuel < lowWarningPercentage)
        {
            if (!fuelTankWarning.activeSelf)
            {
                fuelTankWarning.SetActive(true);
                yield return new WaitForSecondsRealtime(0.5f);
            }
            else
            {
                fuelTankWarning.SetActive(false);
                yield return new WaitForSecondsRealtime(0.3f);
                AudioManager.Instance.FadeOut("warning", 0.3f);
            }
        }
        GameTools.FadeOut(GameTools.GetComponentByName<RectTransform>(GameController.Instance.GameUI, "VignetteImage", true).gameObject, 0.05f);
        fuelTankWarning.SetActive(false);
        fuelWarningRunning = false;
    }

    public void HalfTank()
    {
        // Arrow boosting protects the tank, so a halving during a boost sequence is ignored.
        if (IsArrowBoosting) return;
        Fuel = Fuel / 2f;
    }

    public void FillTank()
    {
        Fuel = MaxFuel;
    }

    /// <summary>
    /// Burning needs speed above 5 and a travel angle strictly between 0 and 180 degrees, which
    /// counts as upward; sideways, falling or slow movement costs nothing.
    /// </summary>
    bool IsBurningFuel()
    {
        float slowLimit = 5;
        float velocityAngle = GameTools.AngleFromVector(rb2D.velocity);
        float bottomLimit = 0;
        float upperLimit = 180;

        return rb2D.velocity.magnitude > slowLimit && (velocityAngle > bottomLimit && velocityAngle < upperLimit);
    }

    void SlimeTrailOn()
    {
        // Rate is set once when the trail turns on; repeat calls from FlingControls each frame
        // return here.
        if (slimeTrailOn) return;
        slimeTrailOn = true;

        ParticleSystem[] pss = GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem ps in pss)
        {
            // Only the child named SlimeTrail is changed; other child particle systems are left
            // alone.
            if (ps.gameObject.name == "SlimeTrail")
            {
                ParticleSystem.EmissionModule em = ps.emission;
                if (ItemID != "gold-shuttle") em.rateOverTime = new ParticleSystem.MinMaxCurve(trailRate);
                else em.rateOverTime = new ParticleSystem.MinMaxCurve(trailRate * 1.6f);
            }
        }
    }

    void SlimeTrailOff()
    {
        // The trail is kept on for the whole arrow-boost sequence even when fuel or upward speed
        // would switch it off.
        if (!slimeTrailOn || IsArrowBoosting) return;
        slimeTrailOn = false;

        ParticleSystem[] pss = GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem ps in pss)
        {
            if (ps.gameObject.name == "SlimeTrail")
            {
                ParticleSystem.EmissionModule em = ps.emission;
                em.rateOverTime = new ParticleSystem.MinMaxCurve(0);
            }
        }
    }

    /// <summary>
    /// Widens the emission shape to 4.5 on x and doubles the rate (140, or 224 for gold-shuttle).
    /// slimeTrailOn is not touched, so a later SlimeTrailOff still drops the rate to zero.
    /// </summary>
    public void SuperSlimeTrailOn()
    {
        ParticleSystem[] pss = GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem ps in pss)
        {
            if (ps.gameObject.name == "SlimeTrail")
            {
                ParticleSystem.EmissionModule em = ps.emission;
                ParticleSystem.ShapeModule sm = ps.shape;
                sm.scale = new Vector3(4.5f, 1, 1);
                if (ItemID != "gold-shuttle") em.rateOverTime = new ParticleSystem.MinMaxCurve(trailRate * 2);
                else em.rateOverTime = new ParticleSystem.MinMaxCurve(trailRate * 1.6f * 2);
            }
        }
    }

    /// <summary>
    /// Restores only the shape width; the emission rate stays doubled until the next SlimeTrailOn
    /// or SlimeTrailOff call writes it.
    /// </summary>
    public void SuperSlimeTrailOff()
    {
        ParticleSystem[] pss = GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem ps in pss)
        {
            if (ps.gameObject.name == "SlimeTrail")
            {
                ParticleSystem.ShapeModule sm = ps.shape;
                sm.scale = new Vector3(1, 1, 1);
            }
        }
    }

    /// <summary>
    /// Frame-rate half of the fling: press stores the touch point, hold updates the aim, the
    /// steering line and the squish, and release starts the unsquish. The boost itself is applied
    /// in FlingControlsFixed, which has the same early-return gates.
    /// </summary>
    void FlingControls()
    {
        if (GC == null) return;
        if (!GC.InputEnabled) return;
        if (GC.GameOver) return;
        if (!GC.playerReady) return; //disable input until initial boost is complete
        if (GC.SuperItemActive) return; //Super Item has control

        float minFlingValue = 0f;
        float maxFlingValue = 8f;
        // 0.02 per pixel with a 0 to 8 clamp: a 150-pixel drag gives 3, and 400 pixels or more
        // gives the full 8.
        float flingSensitivity = 0.02f;

        //Fling Control
        if (Input.GetMouseButtonDown(0))
        {
            initialTouchPos = Input.mousePosition;
        }
        else if (Input.GetMouseButton(0))
        {
            //DemoTut
            if (GC.TutorialRunning) if (GameTools.DoOnce("tut2")) GC.TutorialStep2();

            Vector3 dragPos = Input.mousePosition;
            flingLength = Mathf.Clamp(Vector2.Distance(initialTouchPos, dragPos) * flingSensitivity, minFlingValue, maxFlingValue);
            // The direction is opposite the drag, like pulling a slingshot; with no drag,
            // normalizing the zero vector leaves the aim unchanged because the angle update below
            // needs flingLength > 0.
            Vector3 flingDirection = Vector3.Normalize(dragPos - initialTouchPos) * -1f;

            //Draw White Steering Line
            SteeringLine.transform.position = transform.position;
            lr.SetPosition(0, transform.position);
            lr.SetPosition(1, transform.position + (flingDirection * flingLength));

            //Slow jelly down and point him in the right direction
            if (!Squished)
            {
                if (UnSquishRoutine != null) StopCoroutine(UnSquishRoutine);
                SquishRoutine = StartCoroutine(Squish());
            }
            // Reversing flingDirection gives the drag angle, and +90 turns the sprite; Boost adds
            // another 90, so the impulse points along flingDirection. Dragging straight down gives
            // a drag angle of 270, playerAngle 360, and an impulse at 450 (90), straight up.
            if (flingLength > 0) playerAngle = GameTools.AngleFromVector(flingDirection * -1f) + 90;

            //Prepare boost for when input is quit
            if (Fuel > 0) applyFlingBoost = true;

            //Enable Steering Line
            SteeringLine.SetActive(true);
        }
        else
        {
            //DemoTut
            if (GC.TutorialRunning && !GC.Tut1Running) if (GameTools.DoOnce("tut3")) GC.TutorialStep3();

            //When finger is taken off the screen
            if (Squished)
            {
                if (SquishRoutine != null) StopCoroutine(SquishRoutine);
                UnSquishRoutine = StartCoroutine(UnSquish());
            }
            //Disable Steering Line
            SteeringLine.SetActive(false);
        }

        // Evaluated every frame whatever the touch state, so running out of fuel or slowing down
        // turns the trail off mid-flight.
        if (Fuel > 0 && IsBurningFuel()) SlimeTrailOn();
        else SlimeTrailOff();
    }

    /// <summary>
    /// Eases the scale to 85% height over 0.45 unscaled seconds starting from the current scale;
    /// Lerp clamps, so the last frame lands exactly on the squished shape.
    /// </summary>
    IEnumerator Squish()
    {
        // No squish while a swell is running; Swelling is cleared only at the end of UnSwell.
        if (Swelling) yield break;

        Squished = true;

        float duration = 0.45f;

        Vector3 start = transform.localScale;
        Vector3 squished = new Vector3(OriginalScale.x, OriginalScale.y * 0.85f, OriginalScale.z);
        float timeStarted = Time.unscaledTime;
        bool squishing = true;

        while (squishing && gameObject != null)
        {
            float t = (Time.unscaledTime - timeStarted) / duration;

            transform.localScale = Vector3.Lerp(start, squished, (GameTools.EaseInOutQuad(t)));

            if (t >= 1f) squishing = false;

            yield return null;
        }
    }

    /// <summary>
    /// Returns to OriginalScale over 0.95 unscaled seconds along PlayerBounceCurve; LerpUnclamped
    /// lets curve values above 1 overshoot for a bounce.
    /// </summary>
    IEnumerator UnSquish()
    {
        if (Swelling) yield break;

        Squished = false;

        float duration = 0.95f;

        Vector3 start = transform.localScale;
        float timeStarted = Time.unscaledTime;
        bool squishing = true;

        while (squishing && gameObject != null)
        {
            float t = (Time.unscaledTime - timeStarted) / duration;

            float curveHeight = GameController.Instance.PlayerBounceCurve.Evaluate(t);
            transform.localScale = Vector3.LerpUnclamped(start, OriginalScale, curveHeight);

            if (t >= 1f) squishing = false;

            yield return null;
        }
    }

    public void SwellAnimation()
    {
        SwellRoutine = StartCoroutine(Swell());
    }

    /// <summary>
    /// Stops both squish routines, grows x and y to 1.88× over 0.4 s along PlayerSwellCurve, then
    /// chains into UnSwell, so Squish and UnSquish stay blocked for about 1.1 s in total.
    /// </summary>
    IEnumerator Swell()
    {
        Swelling = true;
        StopCoroutine(SquishRoutine);
        StopCoroutine(UnSquishRoutine);

        float duration = 0.4f;

        Vector3 end = new Vector3(OriginalScale.x * 1.88f, OriginalScale.y * 1.88f, OriginalScale.z);

        float timeStarted = Time.unscaledTime;
        bool swelling = true;

        while (swelling && gameObject != null)
        {
            float t = (Time.unscaledTime - timeStarted) / duration;

            float curveHeight = GameController.Instance.PlayerSwellCurve.Evaluate(t);
            transform.localScale = Vector3.LerpUnclamped(OriginalScale, end, curveHeight);

            if (t >= 1f) swelling = false;

            yield return null;
        }

        UnSwellAnimation();
    }

    public void UnSwellAnimation()
    {
        UnSwellRoutine = StartCoroutine(UnSwell());
    }

    /// <summary>
    /// Shrinks from the current scale back to OriginalScale over 0.7 s on PlayerUnSwellCurve, then
    /// releases Swelling so squishes work again.
    /// </summary>
    IEnumerator UnSwell()
    {
        float duration = 0.7f;

        Vector3 start = transform.localScale;
        float timeStarted = Time.unscaledTime;
        bool UnSwelling = true;

        while (UnSwelling && gameObject != null)
        {
            float t = (Time.unscaledTime - timeStarted) / duration;

            float curveHeight = GameController.Instance.PlayerUnSwellCurve.Evaluate(t);
            transform.localScale = Vector3.LerpUnclamped(start, OriginalScale, curveHeight);

            if (t >= 1f) UnSwelling = false;

            yield return null;
        }

        Swelling = false;
    }

    /// <summary>
    /// Physics half of the fling, gated exactly like FlingControls so both halves agree on when
    /// input counts.
    /// </summary>
    void FlingControlsFixed()
    {
        if (GC == null) return;
        if (!GC.InputEnabled) return;
        if (GC.GameOver) return;
        if (!GC.playerReady) return; //disable input until initial boost is complete
        if (GC.SuperItemActive) return; //Super Item has control

        if (Input.GetMouseButtonDown(0))
        {
        }
        else if (Input.GetMouseButton(0))
        {
            // Slow motion is entered on every physics step while held, and the body snaps to the
            // aim angle instead of turning gradually.
            GC.EnterSlowMotion(0f);

            //player rotate to direction
            transform.rotation = Quaternion.Euler(0, 0, playerAngle);
        }
        else
        {
            // On every release-state step; Boost returns at once unless a hold with fuel set
            // applyFlingBoost, so one release gives one impulse.
            Boost();
            //rotate to velocity
            if (!IsArrowBoosting) rb2D.rotation = GameTools.AngleFromVector(rb2D.velocity) - 90f;

            //When finger is taken off the screen
            if (GC.isInSlowMotion && !GC.isPaused && !(GC.TutorialRunning)) GC.ExitSlowMotion();
        }

        //Set Max Velocity
        if (rb2D.velocity.magnitude > maxVelocity) rb2D.velocity = Vector2.ClampMagnitude(rb2D.velocity, maxVelocity);
    }

    /// <summary>
    /// Three modes: a fling (arrowBoost false), a repeated arrow boost, or a single arrow boost.
    /// Only a fling needs fuel and a pending applyFlingBoost.
    /// </summary>
    void Boost(bool arrowBoost = false, bool singleArrowBoost = false, bool slow = false)
    {
        if (!arrowBoost)
        {
            if (Fuel <= 0 || !applyFlingBoost) return;
        }

        if (!arrowBoost)
        {
            // Fling strength scales with drag length: a length of 4 gives 4 × 14.28 = 57.12.
            rb2D.AddForce(GameTools.VectorFromAngle(playerAngle + 90) * (flingLength * boostStrength), ForceMode2D.Impulse);
            applyFlingBoost = false;
        }
        else if (arrowBoost && !singleArrowBoost)
        {
            // Chained arrows push with 1.8 × 14.28 ≈ 25.7 when slow, otherwise 3 × 14.28 ≈ 42.84;
            // a single arrow pushes with 10 × 14.28 = 142.8.
            if (slow)
                rb2D.AddForce(GameTools.VectorFromAngle(playerAngle + 90) * (1.8f * boostStrength), ForceMode2D.Impulse);
            else
                rb2D.AddForce(GameTools.VectorFromAngle(playerAngle + 90) * (3f * boostStrength), ForceMode2D.Impulse);
        }
        else if (singleArrowBoost)
        {
            rb2D.AddForce(GameTools.VectorFromAngle(playerAngle + 90) * (10f * boostStrength), ForceMode2D.Impulse);
        }

        //Burn Fuel
        if (!IsArrowBoosting) Fuel = ((Fuel - boostFuelBurnAmount) >= 0) ? Fuel - boostFuelBurnAmount : 0;

        //Reset Mult Streak
        if (!arrowBoost)
        {
            // A player fling ends the multi-slurp and rebound streaks; arrow boosts keep them.
            ScoreManager.Instance.MultiSlurpStreak = 0;
            ScoreManager.Instance.ReboundStreak = 0;
            ScoreManager.Instance.Rebounding = false;
        }

        AudioManager.Instance.JellySound();
    }

    /// <summary>
    /// Entry point for an arrow: the first call of a sequence takes control, and later calls in the
    /// same sequence only re-aim and push. end schedules EndArrowBoost after 0.35 s, or 0.8 s for a
    /// single arrow; trap drops the shield unless the non-booster shield is active.
    /// </summary>
    public void ArrowBoost(float angle, Vector3 pos, bool end, bool turn, bool single, bool trap, bool slow)
    {
        //Angle for player rotation, Pos for slime to lerp to
        bool ArrowBoosting = false;

        //If not already arrow boosting
        if (!IsArrowBoosting)
        {
            // First arrow of a sequence: slow motion is left, player input is switched off so both
            // fling methods return early, gravity is zeroed so the impulse is not bent, and the
            // boost shield goes up unless the non-booster shield is active.
            IsArrowBoosting = true;
            ArrowBoosting = true;

            GC.ExitSlowMotion();
            GC.InputEnabled = false;
            GetComponent<Rigidbody2D>().gravityScale = 0;
            if (!GC.NonBoosterShieldActive) GC.UseShield(0, false, false, true);

            //Disable Steering Line
            SteeringLine.SetActive(false);
            SlimeTrailOn();
        }

        //Play boost sound
        AudioManager.Instance.PlaySound("boost", 0f);

        if (end && !single)
        {
            GameTools.DoAfter(delegate { EndArrowBoost(trap); }, 0.35f);
        }
        else if (end & single)
        {
            GameTools.DoAfter(delegate { EndArrowBoost(trap); }, 0.8f);
        }

        // The first arrow, or a turning one, stops the body and lerps it onto the arrow's position
        // and angle over 0.2 s before pushing; a straight follow-up pushes at once from where the
        // player is.
        if (ArrowBoosting || turn)
        {
            float moveTime = 0.2f;

            SquishRoutine = StartCoroutine(Squish());
            GetComponent<Rigidbody2D>().velocity = new Vector2(0f, 0f);
            GameTools.LerpTransUsingTime(transform, transform.position, pos, moveTime);
            GameTools.LerpQuatRotationUsingTime(transform, transform.rotation, Quaternion.Euler(0, 0, angle), moveTime);

            GameTools.DoAfter(delegate { DoArrowBoost(angle, single, slow, trap); }, moveTime);
        }
        else if (!ArrowBoosting)
        {
            DoArrowBoost(angle, single, slow, trap);
        }

        if (trap && !GC.NonBoosterShieldActive) GC.DisableShield(false, false, false);
    }

    /// <summary>
    /// Sets playerAngle to the arrow angle so Boost pushes along the arrow, and clears linear and
    /// angular velocity so the impulse alone decides the motion.
    /// </summary>
    void DoArrowBoost(float angle, bool single = false, bool slow = false, bool trap = false)
    {
        LastArrowBoostTime = Time.time;
        if (!GC.NonBoosterShieldActive) 
            if (!trap) GC.UseShield(0, false, false, true);
        playerAngle = angle;
        UnSquishRoutine = StartCoroutine(UnSquish());
        GetComponent<Rigidbody2D>().velocity = new Vector2(0f, 0f);
        GetComponent<Rigidbody2D>().angularVelocity = 0f;
        Boost(true, single, slow);
        // Fallback end: two seconds later it ends the sequence only if no arrow boost came in the
        // last 1.5 s. A boost at 0 s followed by one at 1 s makes the first check (at 2 s) see 1.0
        // s and skip; the second check (at 3 s) sees 2.0 s and ends it.
        GameTools.DoAfter(delegate { if ((Time.time - LastArrowBoostTime) > 1.5f) EndArrowBoost(trap); }, 2f);
    }

    void EndArrowBoost(bool trap = false)
    {
        // Several delayed calls can arrive for one sequence; only the first does anything.
        if (!IsArrowBoosting) return;

        IsArrowBoosting = false;
        GC.InputEnabled = true;
        ResetGravity();
        if (!GC.NonBoosterShieldActive)
        {
            // The boost shield is swapped for shield type 1 unless the player is in a trap, and
            // nothing changes while the non-booster shield is active.
            GC.DisableShield(false, false, true);
            //Trap will get removed after the player gets out of the trap in GameController
            if (!trap) GC.UseShield(1, false);
        }
    }

    public void ResetGravity()
    {
        GetComponent<Rigidbody2D>().gravityScale = OriginalGravityScale;
    }

    public void Die(bool fallenOffBottom = false)
    {
        // canDie and the DoOnce key together make death run only once, until a continue revives the player.
        if (!canDie) return;
        // Revive removes only GameOverDeath, so the failure haptic below plays on the first death
        // only.
        if (!GameTools.DoOnce("GameOverDeath")) return;
        if (UIManager.Instance.Vibrate)
            if (GameTools.DoOnce("GameOverVibrate")) MMVibrationManager.Haptic(HapticTypes.Failure); //Haptic Failure

        // A static body stops all motion at the moment of death.
        GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Static;

        AudioManager.Instance.PlaySound("fail", 0);
        AudioManager.Instance.PlaySound("ouch", 0);
        AudioManager.Instance.PlaySound("gameFail", 0);
        AudioManager.Instance.PlaySound("gameOver", 0);
        AudioManager.Instance.PlaySound("curseSplat", 0);

        GameController.Instance.DisableShield(false);
        GameController.Instance.MagnetActive = false;
        GameController.Instance.MagnetActiveTime = 0;

        SlimeManager.Instance.SlimeBurst(gameObject.transform.position, true, true);

        // Falling off the bottom gives a second burst at the same spot.
        if (fallenOffBottom) SlimeManager.Instance.SlimeBurst(gameObject.transform.position, true, true);

        SteeringLine.SetActive(false);
        // Deactivating the object also stops its coroutines, including WorldWrap.
        gameObject.SetActive(false);
        canDie = false;
        // GameOver is raised one second later so the burst and sounds play first.
        GameTools.DoAfter(delegate { GameController.Instance.GameOver = true; }, 1);
    }

    // A continue undoes Die: the player moves, wraps and can die again.
    public void Revive()
    {
        canDie = true;
        GameTools.RemoveFromDoOnce("GameOverDeath");
        // The object must be active before StartCoroutine below, since Unity cannot start
        // coroutines on an inactive object.
        gameObject.SetActive(true);
        GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Dynamic;
        StartCoroutine(WorldWrap());
    }

    /// <summary>
    /// The first activation builds the field, sets up the red glow light and plays the particles;
    /// later activations re-enable those same pieces. Turning it off hides what exists and always
    /// stops the particles, which exist only after Update has set playerReady.
    /// </summary>
    public void ActivateMagnetGlow(bool state)
    {
        if (state)
        {
            // The field is built once; later calls only re-enable it.
            if (MagnetField == null)
            {
                float scale = 1f;

                MagnetField = new GameObject("MagnetField");
                MagnetField.transform.localScale = new Vector3(scale, scale, scale);

                SpriteRenderer fieldRenderer = MagnetField.AddComponent<SpriteRenderer>();
                // Sorting order -9 draws the magnet field just in front of the shield and super
                // item fields at -10.
                fieldRenderer.sprite = GC.ItemEffects[6];
                fieldRenderer.color = new Color(fieldRenderer.color.r, fieldRenderer.color.g, fieldRenderer.color.b, 0.88f);
                fieldRenderer.sortingLayerName = "Background"; //<!-----*
                fieldRenderer.sortingOrder = -9;

                // Added with speed 0.5 so the field turns on its own; since it is unparented it
                // does not follow the player's rotation.
                MagnetField.AddComponent<Rotate>().speed = 0.5f;


                //Activate Magnet Glow
                Light light = MagnetGlow.GetComponent<Light>();
                light.enabled = true;
                light.color = MagnetGlowColor;
                light.range = 5.4f;
                light.intensity = 0.3f;
                light.gameObject.transform.localPosition = new Vector3(0, 0, 0);


                //Activate Magnet Particles
                MagnetParticles.GetComponent<ParticleSystem>().Play();
            }
            else
            {
                MagnetField.SetActive(true);
                MagnetGlow.GetComponent<Light>().enabled = true;
                MagnetParticles.GetComponent<ParticleSystem>().Play();
            }
        }
        else
        {
            if (MagnetField != null)
            {
                MagnetField.SetActive(false);
                MagnetGlow.GetComponent<Light>().enabled = false;
                MagnetParticles.GetComponent<ParticleSystem>().Stop();
            }
            else
            {
                MagnetParticles.GetComponent<ParticleSystem>().Stop();
            }
        }
    }

    /// <summary>
    /// Builds the shield field on first use, plus a child aura named ShieldAura that later calls
    /// find by name to toggle. Turning it off does nothing if the shield was never shown.
    /// </summary>
    public void ActivateShieldGlow(bool state)
    {
        if (state)
        {
            if (ShieldField == null)
            {
                float scale = 1f;

                ShieldField = new GameObject("ShieldField");
                ShieldField.transform.localScale = new Vector3(scale, scale, scale);

                SpriteRenderer fieldRenderer = ShieldField.AddComponent<SpriteRenderer>();
                fieldRenderer.sprite = GC.ItemEffects[5];
                fieldRenderer.color = new Color(fieldRenderer.color.r, fieldRenderer.color.g, fieldRenderer.color.b, 0.88f);
                fieldRenderer.sortingLayerName = "Background"; //<!-----*
                fieldRenderer.sortingOrder = -10;

                ShieldField.AddComponent<Rotate>().speed = 0.5f;


                //Create Arcane Aura
                float auraDefaultSize = 60 / ShopZoomedInScale;

                GameObject auraObj = new GameObject("ShieldAura");
                auraObj.transform.parent = gameObject.transform;
                auraObj.transform.localScale = new Vector3(auraDefaultSize, auraDefaultSize, auraDefaultSize);
                // The aura sits 2 units above the player's origin in local space, so it turns with
                // the player.
                auraObj.transform.localPosition = new Vector3(0f, 2, 0f);
                auraObj.transform.localRotation = Quaternion.identity;
                SpriteRenderer auraRenderer = auraObj.AddComponent<SpriteRenderer>();
                auraRenderer.sprite = GC.ItemEffects[4];
                auraRenderer.color = new Color(auraRenderer.color.r, auraRenderer.color.g, auraRenderer.color.b, 0.8f);
                auraRenderer.sortingLayerName = "Background"; //<!-----*
                auraRenderer.sortingOrder = 10;


                //Activate Shield Glow
                Light glow = ShieldGlow.GetComponent<Light>();
                glow.enabled = true;
                glow.intensity = 0.16f;
                glow.color = ShieldGlowColor;
                glow.gameObject.transform.localPosition = new Vector3(0, 0, 0);
            }
            else
            {
                ShieldField.SetActive(true);

                //Set Active Aura
                GameTools.GetComponentByName<Transform>(gameObject, "ShieldAura", true).gameObject.SetActive(true);

                ShieldGlow.GetComponent<Light>().enabled = true;
            }
        }
        else
        {
            if (ShieldField != null)
            {
                ShieldField.SetActive(false);

                //Deactivate Shield Aura
                GameTools.GetComponentByName<Transform>(gameObject, "ShieldAura", true).gameObject.SetActive(false);

                ShieldGlow.GetComponent<Light>().enabled = false;
            }
        }
    }

    /// <summary>
    /// Same lazy build as the shield, with a child aura named SuperItemAura and the super item
    /// particles. It reuses the ShieldGlow light, recoloured pink, so turning off either power-up
    /// disables that shared light.
    /// </summary>
    public void ActivateSuperItemGlow(bool state)
    {
        if (state)
        {
            if (SuperItemField == null)
            {
                float scale = 1f;

                SuperItemField = new GameObject("SuperItemField");
                SuperItemField.transform.localScale = new Vector3(scale, scale, scale);

                SpriteRenderer fieldRenderer = SuperItemField.AddComponent<SpriteRenderer>();
                fieldRenderer.sprite = GC.ItemEffects[7];
                fieldRenderer.color = new Color(fieldRenderer.color.r, fieldRenderer.color.g, fieldRenderer.color.b, 0.88f);
                fieldRenderer.sortingLayerName = "Background"; //<!-----*
                fieldRenderer.sortingOrder = -10;

                SuperItemField.AddComponent<Rotate>().speed = 0.5f;


                //Create Arcane Aura
                float auraDefaultSize = 1.25f * (60 / ShopZoomedInScale);

                GameObject auraObj = new GameObject("SuperItemAura");
                auraObj.transform.parent = gameObject.transform;
                auraObj.transform.localScale = new Vector3(auraDefaultSize, auraDefaultSize, auraDefaultSize);
                auraObj.transform.localPosition = Vector3.zero;
                auraObj.transform.localRotation = Quaternion.identity;
                SpriteRenderer auraRenderer = auraObj.AddComponent<SpriteRenderer>();
                auraRenderer.sprite = GC.ItemEffects[1];
                auraRenderer.color = new Color(auraRenderer.color.r, auraRenderer.color.g, auraRenderer.color.b, 0.4f);
                auraRenderer.sortingLayerName = "Background"; //<!-----*
                auraRenderer.sortingOrder = 10;

                //Enable Player Light
                Light glow = ShieldGlow.GetComponent<Light>();
                glow.enabled = true;
                glow.intensity = 0.16f;
                glow.color = SuperItemGlowColor;
                glow.gameObject.transform.localPosition = new Vector3(0, 0, 0);

                //Activate Super Item Particle System
                SuperItemParticles.GetComponent<ParticleSystem>().Play();
            }
            else
            {
                SuperItemField.SetActive(true);

                //Set Active Aura
                GameTools.GetComponentByName<SpriteRenderer>(gameObject, "SuperItemAura", true).gameObject.SetActive(true);

                ShieldGlow.GetComponent<Light>().enabled = true;

                SuperItemParticles.GetComponent<ParticleSystem>().Play();
            }
        }
        else
        {
            if (SuperItemField != null)
            {
                SuperItemField.SetActive(false);

                //Deactivate Super Item Aura
                GameTools.GetComponentByName<SpriteRenderer>(gameObject, "SuperItemAura", true).gameObject.SetActive(false);

                ShieldGlow.GetComponent<Light>().enabled = false;
                SuperItemParticles.GetComponent<ParticleSystem>().Stop();
            }
            else
                SuperItemParticles.GetComponent<ParticleSystem>().Stop();
        }
    }

    IEnumerator FieldFade(GameObject field)
    {
        float fadeSpeed = 1.3f;
        float minRange = 0f;
        float maxRange = 1f;

        bool fadeIn = true;
        while (GC.ShieldActive || GC.SuperItemActive)
        {
            if (field == null) yield return null;

            if (fadeIn)
            {
                for (float t = minRange; t < maxRange; t += Time.unscaledDeltaTime / fadeSpeed)
                {
                    Color oldColor = field.GetComponent<SpriteRenderer>().color;
                    field.GetComponent<SpriteRenderer>().color = new Color(oldColor.r, oldColor.g, oldColor.b, t);
                    yield return null;
                }
            }
            else
            {
                for (float t = maxRange; t > minRange; t -= Time.unscaledDeltaTime / fadeSpeed)
                {
                    Color oldColor = field.GetComponent<SpriteRenderer>().color;
                    field.GetComponent<SpriteRenderer>().color = new Color(oldColor.r, oldColor.g, oldColor.b, t);
                    yield return null;
                }
            }
            fadeIn = !fadeIn;
        }
    }

    /// <summary>
    /// Runs every Update to put each existing field on the player's position; rotation and scale
    /// stay the field's own.
    /// </summary>
    public void FieldFollow()
    {
        if (MagnetField == null && ShieldField == null && SuperItemField == null) return;

        Vector3 thisPos = gameObject.transform.position;

        if (MagnetField != null) MagnetField.transform.position = thisPos;
        if (ShieldField != null) ShieldField.transform.position = thisPos;
        if (SuperItemField != null) SuperItemField.transform.position = thisPos;
    }

    /// <summary>
    /// While a shield or magnet is active, sweeps the shader's shine band from -0.5 to 1 over about
    /// 0.6 unscaled seconds, rests it at -0.5 for 0.55 s and repeats, parking it at -0.5 when both
    /// end.
    /// </summary>
    IEnumerator Shine()
    {
        float shineSpeed = 0.4f;
        Material material = GetComponent<SpriteRenderer>().material;

        while (GC.ShieldActive || GC.MagnetActive)
        {
            for (float t = -0.5f; t < 1f; t = t + Time.unscaledDeltaTime / shineSpeed)
            {
                material.SetFloat("_ShineLocation", t);
                yield return null;
            }
            material.SetFloat("_ShineLocation", -0.5f);
            yield return GameTools.WaitForSecondsUnscaled(0.55f);
        }
        material.SetFloat("_ShineLocation", -0.5f);
    }

    /// <summary>
    /// Called every Update; while shake is set it jitters the position each frame for 0.4 unscaled
    /// seconds, then resets the timer and clears the flag so the next shake lasts the full time
    /// again.
    /// </summary>
    void Shake()
    {
        if (!shake) return;
        
        float slowTime = 1f;
        Vector3 originalPos = transform.localPosition;

        if (shakeDuration > 0)
        {
            Vector3 newPos = originalPos + UnityEngine.Random.insideUnitSphere * shakeAmount;
            // Only x keeps the random offset; y and z are taken back from the current position.
            newPos.y = transform.position.y;
            newPos.z = transform.position.z;
            transform.localPosition = newPos;
            shakeDuration -= (Time.unscaledDeltaTime * slowTime);
        }
        else
        {
            shakeDuration = ogShakeDuration;
            transform.localPosition = originalPos;
            shake = false;
        }
    }

    /// <summary>
    /// Checked every 0.166 real seconds rather than every frame, so the player can pass an edge
    /// briefly before being moved to the opposite edge with y and z kept. It runs until GC is null
    /// or the object is deactivated.
    /// </summary>
    IEnumerator WorldWrap()
    {
        if (GC == null) yield break;

        while (GC != null)
        {
            // Edges come from the camera's world x at the left and right of the screen;
            // screenWrapOffset shifts both thresholds by the same amount.
            if (transform.position.x < Camera.main.ScreenToWorldPoint(new Vector3(0, 0, 0)).x + screenWrapOffset)
            {
                transform.position = new Vector3((Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, 0, 0)).x), transform.position.y, transform.position.z);
            }
            else if (transform.position.x > Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, 0, 0)).x + screenWrapOffset)
            {
                transform.position = new Vector3((Camera.main.ScreenToWorldPoint(new Vector3(0, 0, 0)).x), transform.position.y, transform.position.z);
            }
            yield return new WaitForSecondsRealtime(0.166f);
        }
    }

    public void GainFuel(bool fromWall = false)
    {
        float fuelPerMouthful = 20;
        int slimeScore = 10;

        AudioManager.Instance.PlaySound("slurp", 0f);

        // Adds 20 fuel capped at MaxFuel: 90 of 100 becomes 100, not 110.
        Fuel = Fuel + fuelPerMouthful <= MaxFuel ? Fuel + fuelPerMouthful : MaxFuel;
        // Slime from a wall scores 10 / 6, which integer division makes 1 point instead of 10.
        GC.SlimeSlurped = GC.SlimeSlurped + (!fromWall ? slimeScore : (slimeScore / 6));
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        // Stone hits give lighter haptic feedback and a breaking sound while the shield is up. A
        // side square also marks the player as rebounding, which the next fling boost clears.
        if (collision.gameObject.tag == "DarkSquare")
        {
            bool isSideSquare;
            var darkSquare = collision.gameObject.GetComponentInChildren<DarkSquareController>();
            if (darkSquare != null)
                isSideSquare = darkSquare.isSideSquare;
            else
                isSideSquare = false;

            //Vibrate
            if (GC.ShieldActive && UIManager.Instance.Vibrate)
                MoreMountains.NiceVibrations.MMVibrationManager.Haptic(MoreMountains.NiceVibrations.HapticTypes.LightImpact);
            else if (UIManager.Instance.Vibrate)
                MoreMountains.NiceVibrations.MMVibrationManager.Haptic(MoreMountains.NiceVibrations.HapticTypes.Warning);

            //Sound
            if (GC.ShieldActive)
                AudioManager.Instance.PlaySound("stoneBreak");
            else
                AudioManager.Instance.PlaySound("stoneHit");

            ScoreManager.Instance.ScoreEvent("StoneBreak", Guid.Empty);

            // Squares without a DarkSquareController in their children count as non-side squares.
            if (isSideSquare) ScoreManager.Instance.Rebounding = true;             
        }

        // Shards only give feedback; they neither score nor change rebound state.
        if (collision.gameObject.tag == "DarkSquareShard")
        {
            //Vibrate
            if (UIManager.Instance.Vibrate)
                MoreMountains.NiceVibrations.MMVibrationManager.Haptic(MoreMountains.NiceVibrations.HapticTypes.LightImpact);

            //Sound
            AudioManager.Instance.PlaySound("stoneHit");
        }
    }

    public Vector2 TopOfPlayer()
    {
        // 0.0174532925 is π/180, turning the z rotation in degrees into radians.
        float theta = 0.0174532925f * transform.rotation.eulerAngles.z;
        Bounds bounds = GetComponent<SpriteRenderer>().bounds;
        // Starts from the point straight above the centre by half the height of the renderer's
        // world bounds, then rotates it by theta around the player's position to follow the
        // sprite's tilt.
        return GameTools.ReturnWorldSpacePointFromSprite(transform.position, new Vector2(transform.position.x, transform.position.y + bounds.extents.y), theta);
    }

    public Vector2 BottomOfPlayer()
    {
        float theta = 0.0174532925f * transform.rotation.eulerAngles.z;
        Bounds bounds = GetComponent<SpriteRenderer>().bounds;
        // Mirror of TopOfPlayer, starting half the bounds height below the centre.
        return GameTools.ReturnWorldSpacePointFromSprite(transform.position, new Vector2(transform.position.x, transform.position.y - bounds.extents.y), theta);
    }
}
