/*
 * Keeps one scene-wide manager that spawns slime particles, particle blobs and moving double
 * corrupt-slime towers, builds fuel-refilling slime walls, and sets the slime fill and stroke
 * colors on the camera and fuel-tank materials. Start finds those materials, fills two color
 * tables indexed in parallel by currentFuelSlimeColor, places and skins the fuel tank, and
 * launches two endless coroutines: one cycles rainbow colors and one polls whether the player has
 * climbed past the current wall. SlimeWallSpawner sets cellSize and the row count, which
 * GetSlimeWallHeight, PosIsInWall and the wall poll then read. Consumed slime is pulled into the
 * player over about a second, and its blob is removed from GameController.Instance.slimeBlobs once
 * the last particle arrives.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityStandardAssets.ImageEffects;

public class SlimeManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake; a second manager that wakes while one is already set destroys its own
    /// GameObject instead.
    /// </summary>
    public static SlimeManager Instance; //creates singleton
    public GameObject FuelTank;

    //FUEL TANK
    public Sprite SilverFuelTankSprite;
    public Sprite GoldFuelTankSprite;
    public GameObject SlimeBurstPrefab;
    public GameObject SlimeBurstLargePrefab;
    /// <summary>
    /// Prefab for the particle-system aura; SlimeWallSpawner resizes its emission shape to cover
    /// the whole wall.
    /// </summary>
    public GameObject SlimeWallSparkles;

    //SPAWNING
    public GameObject trailSlimePrefab; // this one spawns behind other slimes
    public GameObject fuelSlimePrefab; //regular fuel slime
    public GameObject corruptSlimePrefab; //spawns in the in game dead slime generator, when a new slime is loaded in.
    public GameObject doubleCorruptSlimePrefab; //spawns in the in game dead slime generator, when a new slime is loaded in.


    //SLIME WALLS
    [HideInInspector] public float slimeWallOffset = 60;
    /// <summary>
    /// Incremented once per spawned wall, and its new value becomes that wall's wallID, so the
    /// first wall gets ID 1 and the count also gates the wall-exit poll.
    /// </summary>
    [HideInInspector] public int numberOfSlimeWalls = 0;
    [HideInInspector] public int currentSlimeWallID;
    [HideInInspector] public bool passedWall = false;
    bool addSlimeWallSparkles = true;
    bool checkForWallExit = true;
    /// <summary>
    /// Rewritten by every SlimeWallSpawner call, so the wall height reported later always describes
    /// the most recently spawned wall.
    /// </summary>
    int slimeWallRows = 24;
    int slimeWallCols = 16;

    //EFFECTS
    SlimeCameraEffect SlimeCameraEffect;
    /// <summary>
    /// Stays null when no GameController exists, and most writes to it check for null first.
    /// </summary>
    Material FuelTankCameraEffect;

    //VARS
    [HideInInspector] public System.Guid mostRecentFuelBlob;
    [HideInInspector] public System.Guid mostRecentCorruptBlob;

    //PRIVATE
    private float cellSize;
    /// <summary>
    /// Shares its index with FuelSlimeBorderColors, so index i of both arrays is one fill and
    /// stroke pair.
    /// </summary>
    private Color[] FuelSlimeColors = new Color[10];
    private Color[] FuelSlimeBorderColors = new Color[12];
    /// <summary>
    /// Passed to each burst's particle-system trigger module as its collider; it is the camera
    /// container in game, or the main camera otherwise.
    /// </summary>
    private Transform particleBounds;

    /// <summary>
    /// Index into both color tables; Start picks it at random, and ChangeSlimeColor and
    /// UpdateSlimeColor replace it.
    /// </summary>
    int currentFuelSlimeColor;
    void Awake()
    {
        // Only the first manager to wake keeps the static reference; any later copy destroys its
        // own GameObject.
        if (Instance == null) //singleton boilerplate
            Instance = this;
        else if (Instance != null && Instance != this)
        {
            Destroy(this.gameObject);
        }
    }

    void Start()
    {
        //find the camera material
        SlimeCameraEffect = GameObject.FindGameObjectWithTag("SlimeCamera").GetComponent<SlimeCameraEffect>();

        //find the fuel tank, for when we load the beginning of the game
        if (GameController.Instance != null)
        {
            // The fuel-tank material exists only in scenes that have a GameController, which is
            // why many later writes check it for null.
            FuelTankCameraEffect = GameObject.FindGameObjectWithTag("FuelTankTexture").GetComponent<MeshRenderer>().material;
        }

        if (GameController.Instance != null)
        {
            //mostly for testing (to spawn slimes outside its little UI view)
            particleBounds = GameController.Instance.CameraContainer.GetComponent<Transform>();
        }
        else
        {
            // Outside the game scene there is no camera container, so burst particles are bounded
            // by the main camera instead.
            particleBounds = Camera.main.GetComponent<Transform>();
        }

        FuelSlimeColors[0] = GameTools.CreateColor(255, 0, 0, 255);
        FuelSlimeColors[1] = GameTools.CreateColor(0, 255, 0, 255);
        FuelSlimeColors[2] = GameTools.CreateColor(255, 0, 100, 255);
        FuelSlimeColors[3] = GameTools.CreateColor(255, 0, 100, 255);
        FuelSlimeColors[4] = GameTools.CreateColor(0, 255, 100, 255);
        FuelSlimeColors[5] = GameTools.CreateColor(255, 100, 0, 255);
        FuelSlimeColors[6] = GameTools.CreateColor(255, 255, 255, 255);
        FuelSlimeColors[7] = GameTools.CreateColor(255, 255, 255, 255); //zero colors
        FuelSlimeColors[8] = GameTools.CreateColor(255, 255, 0, 255);
        FuelSlimeColors[9] = GameTools.CreateColor(0, 200, 200, 255);


        FuelSlimeBorderColors[0] = GameTools.CreateColor(100, 0, 0, 255);
        FuelSlimeBorderColors[1] = GameTools.CreateColor(0, 100, 0, 255);
        FuelSlimeBorderColors[2] = GameTools.CreateColor(100, 0, 50, 255);
        FuelSlimeBorderColors[3] = GameTools.CreateColor(100, 0, 50, 255);
        FuelSlimeBorderColors[4] = GameTools.CreateColor(0, 100, 50, 255);
        FuelSlimeBorderColors[5] = GameTools.CreateColor(100, 50, 0, 255);
        FuelSlimeBorderColors[6] = GameTools.CreateColor(100, 100, 100, 255);
        FuelSlimeBorderColors[7] = GameTools.CreateColor(100, 100, 100, 255); //zero
        FuelSlimeBorderColors[8] = GameTools.CreateColor(125, 125, 0, 255);
        FuelSlimeBorderColors[9] = GameTools.CreateColor(0, 100, 100, 255);
        FuelSlimeBorderColors[10] = GameTools.CreateColor(255, 255, 0, 255);
        FuelSlimeBorderColors[11] = GameTools.CreateColor(255, 255, 255, 255);


        // The integer Random.Range overload excludes its upper bound, so the pick is 0 to 9 and
        // always has a matching border entry.
        currentFuelSlimeColor = UnityEngine.Random.Range(0, FuelSlimeColors.Length);

        SlimeCameraEffect.cutOutMaterial.SetColor("_FuelSlimeColor", FuelSlimeColors[currentFuelSlimeColor]);
        SlimeCameraEffect.cutOutMaterial.SetColor("_FuelSlimeStroke", FuelSlimeBorderColors[currentFuelSlimeColor]);


        if (GameController.Instance != null)
        {
            SpriteRenderer sprite = GameTools.GetComponentByName<SpriteRenderer>(this.FuelTank, "FuelTankSprite");

            if (UserTools.HasFuelTankUpgrade("gold_fuel_tank"))
            {
                sprite.sprite = this.GoldFuelTankSprite;
            }
            else if (UserTools.HasFuelTankUpgrade("silver_fuel_tank"))
            {
                sprite.sprite = this.SilverFuelTankSprite;
            }
        }

        if (FuelTankCameraEffect != null)
        {
            float buffer = 30;
            float tankWidth = FuelTank.GetComponentInChildren<BoxCollider2D>().bounds.size.x;
            float tankHeight = FuelTank.GetComponentInChildren<BoxCollider2D>().bounds.size.y;

            // Converts a point 30 pixels in from the screen's top-right corner to world space,
            // then shifts it by half the collider size so the tank's top-right corner, not its
            // center, lands there; z is reset because ScreenToWorldPoint with z 0 returns the
            // camera's own z.
            Vector3 fuelTankPos = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width - buffer, Screen.height - buffer, 0));
            fuelTankPos.x -= tankWidth / 2;
            fuelTankPos.y -= tankHeight / 2;
            fuelTankPos.z = 0;

            FuelTank.transform.position = fuelTankPos;
        }

        float strokeMax = .4f; // at top
        float strokeMin = .30f; // at bottom

        float sizeThreshold = 144; //dpi
        // Screens under 144 dpi, including devices where Unity reports dpi as 0, get the thinner
        // 0.30 stroke; others get 0.4.
        float strokeSize = Screen.dpi < sizeThreshold ? strokeMin : strokeMax;
        SlimeCameraEffect.cutOutMaterial.SetFloat("_StrokeSize", strokeSize);
        if (FuelTankCameraEffect != null)
        {
            // The tank gets twice the camera stroke, clamped to 0..1, so 0.30 becomes 0.6 and 0.4
            // becomes 0.8.
            FuelTankCameraEffect.SetFloat("_StrokeSize", Mathf.Clamp(strokeSize * 2, 0, 1));
        }


        // Runs for the manager's lifetime and only writes colors while a rainbow condition holds.
        StartCoroutine(RainbowSlime());

        if (SceneManager.GetActiveScene().name == "ShopCoins" || SceneManager.GetActiveScene().name == "ShopChests" || SceneManager.GetActiveScene().name == "ShopItems")
        {
            // "shop" matches no skin case in SkinBasedColor, so shop scenes skip the Player lookup
            // and give the tank and trail the randomly chosen color pair.
            SkinBasedColor("shop");
        }

        // The poll ends at once when no GameController exists, so it only matters in game.
        StartCoroutine(LeaveSlimeWallCheck());
    }

    void Update()
    {
    } //END UPDATE



    //when a player leaves the slime wall, this marks the wall as passed and refills the player's fuel

    IEnumerator LeaveSlimeWallCheck()
    {
        // Polls every half second in real time while a GameController exists, so it keeps running
        // even when timeScale is 0.
        while (GameController.Instance != null)
        {
            // SlimeWallYPositions holds the bottom y of each wall. With a bottom at 100 and a
            // height of 24 rows × 0.5 = 12, the check passes once the player is above 112. The
            // wall-count guard ensures SlimeWallSpawner has already set cellSize, because it sets
            // the count and the cell size before its first yield.
            if (numberOfSlimeWalls > 0 && GameController.Instance.Player.transform.position.y > GameController.Instance.SlimeWallYPositions[GameController.Instance.CurrentWallIndex] + GetSlimeWallHeight())
            {
                passedWall = true;

                // Jumps to the newest wall rather than the next one, so any walls in between are
                // skipped for later checks.
                GameController.Instance.CurrentWallIndex = GameController.Instance.SlimeWallYPositions.Count - 1; //dirty, but works

                // Refills again on every poll while the player stays above the wall top, not just
                // once per crossing.
                GameController.Instance.PlayerScript.Fuel = GameController.Instance.PlayerScript.MaxFuel;


            }
            yield return new WaitForSecondsRealtime(.5f);
        }
    }

    public GameObject SpawnSlimeParticle(Vector3 pos, float minScale, float maxScale, string type, Vector3 velocity = new Vector3())
    {
        GameObject particlePrefab;

        // "wall" and any unknown type use the fuel prefab, but the type string passed in is still
        // stored on the controller, so wall particles keep the type "wall".
        switch (type)
        {
            case "fuel":
                particlePrefab = fuelSlimePrefab;
                break;
            case "corrupt":
                particlePrefab = corruptSlimePrefab;
                break;
            case "trail":
                particlePrefab = trailSlimePrefab;
                break;
            case "wall":
                particlePrefab = fuelSlimePrefab;
                break;
            default:
                particlePrefab = fuelSlimePrefab;
                break;
        }

        GameObject particle = Instantiate(particlePrefab, new Vector3(pos.x, pos.y, 0), Quaternion.identity);

        // The float Random.Range overload includes both ends, so equal min and max give a fixed
        // size, as the wall spawner relies on; z scale is set to 0.
        float randomSize = UnityEngine.Random.Range(minScale, maxScale);
        particle.transform.localScale = new Vector3(randomSize, randomSize, 0);

        particle.GetComponent<SlimeParticleController>().particleType = type;

        // Only a velocity other than the default value turns on gravity and launches the particle;
        // otherwise the prefab's Rigidbody2D settings stay as they are.
        if (!velocity.IsNullOrDefault<Vector3>()) //add an initial velocity if specified
        {
            particle.GetComponent<Rigidbody2D>().gravityScale = 2f;
            particle.GetComponent<Rigidbody2D>().velocity = velocity;
        }

        return particle;
    }

    /// <summary>
    /// Unlike the blobs made in CreateDoubleCorruptSlime, blobs returned here and by the other
    /// Spawn…Blob methods are not added to GameController.Instance.slimeBlobs, whose entries
    /// ConsumeFuelSlime looks up by blob ID.
    /// </summary>
    public SlimeBlob SpawnFuelSlimeBlob()
    {
        return new SlimeBlob("fuel");
    }

    public SlimeBlob SpawnCorruptSlimeBlob(bool inGame = true)
    {
        return new SlimeBlob("corrupt", inGame);

    }

    public GameObject CreateDoubleCorruptSlime(Vector3 pos, bool thicc)
    {
        GameObject _double = Instantiate(doubleCorruptSlimePrefab, pos, Quaternion.identity);

        Transform left = GameTools.GetComponentByName<Transform>(_double, "Left");
        Transform left2 = GameTools.GetComponentByName<Transform>(_double, "Left2");
        Transform left3 = GameTools.GetComponentByName<Transform>(_double, "Left3");
        Transform right = GameTools.GetComponentByName<Transform>(_double, "Right");
        Transform right2 = GameTools.GetComponentByName<Transform>(_double, "Right2");
        Transform right3 = GameTools.GetComponentByName<Transform>(_double, "Right3");

        // Left2 and Right2 always get a blob, so a plain tower carries 2 blobs and a thick one
        // carries 6. Each blob is parented to its anchor and placed at the anchor's local origin
        // before being registered by ID.
        var left2Blob = new SlimeBlob("corrupt", true, true);
        left2Blob.SetParent(left2);
        left2Blob.SetPosition(new Vector3());
        GameController.Instance.slimeBlobs.Add(left2Blob.GetBlobID(), left2Blob);

        var right2Blob = new SlimeBlob("corrupt", true, true);
        right2Blob.SetParent(right2);
        right2Blob.SetPosition(new Vector3());
        GameController.Instance.slimeBlobs.Add(right2Blob.GetBlobID(), right2Blob);

        if (thicc)
        {
            var leftBlob = new SlimeBlob("corrupt", true, true);
            leftBlob.SetParent(left);
            leftBlob.SetPosition(new Vector3());
            GameController.Instance.slimeBlobs.Add(leftBlob.GetBlobID(), leftBlob);

            var left3Blob = new SlimeBlob("corrupt", true, true);
            left3Blob.SetParent(left3);
            left3Blob.SetPosition(new Vector3());
            GameController.Instance.slimeBlobs.Add(left3Blob.GetBlobID(), left3Blob);

            var rightBlob = new SlimeBlob("corrupt", true, true);
            rightBlob.SetParent(right);
            rightBlob.SetPosition(new Vector3());
            GameController.Instance.slimeBlobs.Add(rightBlob.GetBlobID(), rightBlob);

            var right3Blob = new SlimeBlob("corrupt", true, true);
            right3Blob.SetParent(right3);
            right3Blob.SetPosition(new Vector3());
            GameController.Instance.slimeBlobs.Add(right3Blob.GetBlobID(), right3Blob);
        }

        return _double;
    }

    public GameObject SpawnDoubleCorruptSlime(Vector3 pos)
    {
        bool rotate = GameTools.CoinFlip(.5f);
        // The rolls are chained so that each outcome excludes the others: a tower either rotates,
        // crosses, is thick, or is none of these.
        bool doubleCross = rotate ? false : GameTools.CoinFlip(.5f); //Both cross and rotate shouldn't be possible
        // Thicc is only rolled when neither rotating nor crossing.
        bool thicc = rotate || doubleCross ? false : GameTools.CoinFlip(.5f); //Thicc shouldn't be possible with rotate or cross

        GameObject _double = CreateDoubleCorruptSlime(pos, thicc);

        if (rotate)
        {
            // A rotating tower gets a random spin speed between -1.2 and 1.2, where the sign sets
            // the direction, and it never opens and closes.
            Rotate rotation = _double.AddComponent<Rotate>();
            rotation.speed = UnityEngine.Random.Range(-1.2f, 1.2f);
        }
        else
        {
            // The coroutine runs on GameController rather than on this manager, so it belongs to
            // that object's lifetime.
            GameController.Instance.StartCoroutine(CrossingDoubleSlime(_double, doubleCross));
        }

        if (doubleCross)
        {
            // The second tower spawns at the same point with the same thickness. Rotating the two
            // by -45° and +45° forms an X, and since the crossing speed is fixed at 2 for crosses,
            // both towers open and close in step. Only the first tower is returned.
            GameObject tower2 = CreateDoubleCorruptSlime(pos, thicc);
            _double.transform.Rotate(new Vector3(0, 0, -45));
            tower2.transform.Rotate(new Vector3(0, 0, 45));
            GameController.Instance.StartCoroutine(CrossingDoubleSlime(tower2, doubleCross));
        }

        return _double;
    }

    private IEnumerator CrossingDoubleSlime(GameObject _double, bool doubleCross)
    {
        GameObject left = GameTools.GetComponentByName<Transform>(_double, "Left").gameObject;
        GameObject left2 = GameTools.GetComponentByName<Transform>(_double, "Left2").gameObject;
        GameObject left3 = GameTools.GetComponentByName<Transform>(_double, "Left3").gameObject;
        GameObject right = GameTools.GetComponentByName<Transform>(_double, "Right").gameObject;
        GameObject right2 = GameTools.GetComponentByName<Transform>(_double, "Right2").gameObject;
        GameObject right3 = GameTools.GetComponentByName<Transform>(_double, "Right3").gameObject;

        // All six anchors start at local x 0 with their y kept, so both sides open outward from
        // the center line.
        left.transform.localPosition = new Vector3(0, left.transform.localPosition.y, 0);
        left2.transform.localPosition = new Vector3(0, left2.transform.localPosition.y, 0);
        left3.transform.localPosition = new Vector3(0, left3.transform.localPosition.y, 0);
        right.transform.localPosition = new Vector3(0, right.transform.localPosition.y, 0);
        right2.transform.localPosition = new Vector3(0, right2.transform.localPosition.y, 0);
        right3.transform.localPosition = new Vector3(0, right3.transform.localPosition.y, 0);

        Vector3 leftInitialPos = left.transform.localPosition;
        Vector3 rightInitialPos = right.transform.localPosition;

        float leftX = 0f;
        float leftPos = 0f;
        float rightX = 0f;
        float rightPos = 0f;

        // Crossed towers share a fixed 2-second cycle so their motion matches; other towers get a
        // random cycle of 1.5 to 2.5 seconds.
        float moveSpeed = doubleCross ? 2f : UnityEngine.Random.Range(1.5f, 2.5f);
        float dist = 9f;

        while (_double != null)
        {
            float time = Time.unscaledTime;

            // PingPong bounces between 0 and π, and the sine of that goes 0→1→0, so each side
            // moves out to 9 units and back once per moveSpeed seconds. With moveSpeed 2 at t = 1,
            // the argument is π/2, so the left side sits at x -9 and the right at +9. Using
            // unscaledTime keeps towers moving while paused and keeps towers with the same speed
            // in phase.
            leftX = Mathf.Sin(Mathf.PingPong(time * Mathf.PI / moveSpeed, Mathf.PI)) * dist;
            leftPos = leftInitialPos.x - leftX;

            rightX = Mathf.Sin(Mathf.PingPong(time * Mathf.PI / moveSpeed, Mathf.PI)) * dist;
            rightPos = rightInitialPos.x + rightX;

            // Each anchor is checked separately because Unity reports a destroyed object as null,
            // and single anchors can go away while the tower remains.
            if (left != null)
            {
                left.transform.localPosition = new Vector3(leftPos, left.transform.localPosition.y, left.transform.localPosition.z);
            }

            if (left2 != null)
            {
                left2.transform.localPosition = new Vector3(leftPos, left2.transform.localPosition.y, left2.transform.localPosition.z);
            }

            if (left3 != null)
            {
                left3.transform.localPosition = new Vector3(leftPos, left3.transform.localPosition.y, left3.transform.localPosition.z);
            }

            if (right != null)
            {
                right.transform.localPosition = new Vector3(rightPos, right.transform.localPosition.y, right.transform.localPosition.z);
            }

            if (right2 != null)
            {
                right2.transform.localPosition = new Vector3(rightPos, right2.transform.localPosition.y, right2.transform.localPosition.z);
            }

            if (right3 != null)
            {
                right3.transform.localPosition = new Vector3(rightPos, right3.transform.localPosition.y, right3.transform.localPosition.z);
            }

            // Runs once per frame until the tower object itself is destroyed.
            yield return null;
        }

        yield break;
    }

    //in some cases tries if the player has already passed through the same wall
    public bool PosIsInWall(Vector3 pos, float buffer = 0)
    {
        // Uses the bottom of the current wall. The buffer is subtracted here and added back on the
        // top, so it widens the range downward only: bottom 100, height 12 and buffer 2 give an
        // inclusive range of 98 to 112.
        float wallY = GameController.Instance.SlimeWallYPositions[GameController.Instance.CurrentWallIndex] - buffer;
        float wallTop = wallY + GetSlimeWallHeight() + buffer;

        if (pos.y >= wallY && pos.y <= wallTop)
        {
            return true;
        }

        return false;
    }

    public SlimeBlob SpawnDeadSlimeBlob()
    {
        return new SlimeBlob("dead");

    }

    public float GetSlimeWallHeight()
    {
        // Returns 0 until a wall has been spawned, because cellSize starts at 0.
        return cellSize * slimeWallRows;
    }

    public void SpawnSlimeWall(float posY)
    {
        StartCoroutine(SlimeWallSpawner(posY));
    }


    IEnumerator SlimeWallSpawner(float posY)
    {
        numberOfSlimeWalls++;
        slimeWallRows = GameTools.ResponsiveSize(24) <= 25 ? (int)GameTools.ResponsiveSize(24) : 25;

        // ResponsiveSize's result is truncated to an int here, and rows are capped at 25.
        slimeWallCols = (int)GameTools.ResponsiveSize(16);

        //determine total amount of slimeWallCols

        cellSize = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, 0, 0)).x / (float)slimeWallCols * 2f;

        // cellSize takes the world x of the screen's right edge, which is half the visible width
        // when the camera sits at x 0, doubles it and divides by the column count: an edge at x 8
        // with 16 columns gives 1. The extra column lets a row run from the left edge at -8
        // through the right edge at 8.
        slimeWallCols++;
        int particlesSpawned = 0;
        int particlesPerFrame = 15;

        float particleSize = 2.75f;
        float edgeParticleSize = 5f;
        float bodyParticleSize = 2.75f;
        string type = "wall";

        bool isEdge = false;

        float currentPosX = Camera.main.ScreenToWorldPoint(new Vector3(0, 0, 0)).x;
        float currentPosY = posY;

        if (addSlimeWallSparkles)
        {
            GameObject wallSprite = Instantiate(SlimeWallSparkles);

            Color sparkleColor = FuelSlimeColors[currentFuelSlimeColor];

            // For channels in 0..1 this sum lies between 0 and 765; a white slime gives 765 and
            // gets the grey aura. A sum of exactly 300 or exactly 500 matches no branch and keeps
            // the slime's own color.
            float brightness = ((sparkleColor.r * 255) + (sparkleColor.g * 255) + (sparkleColor.b * 255));

            if (brightness < 300)
            {
                sparkleColor = GameTools.CreateColor(255, 255, 255, 100); //white auro on black slime
            }
            else if (brightness > 300 && brightness < 500)
            {
                sparkleColor = GameTools.CreateColor(255, 255, 255, 200); //more white aura on moderately colored slime
            }
            else if (brightness > 500)
            {
                sparkleColor = GameTools.CreateColor(150, 150, 150, 120); //light grey aura on white slime
            }

            wallSprite.GetComponentInChildren<Renderer>().material.SetColor("_Color", sparkleColor);
            var shape = wallSprite.GetComponent<ParticleSystem>().shape;
            shape.scale = new Vector3(cellSize * slimeWallCols, cellSize * slimeWallRows, 0);
            // The aura is centered horizontally at x 0 and vertically at posY plus half the wall
            // height. The integer division makes 25 rows give 12 cells, which puts the center half
            // a cell below the true middle.
            wallSprite.transform.position = new Vector3(0, currentPosY + (cellSize * (slimeWallRows / 2)), 0);
        }

        for (int row = 0; row < slimeWallRows; row++)
        {
            for (int col = 0; col < slimeWallCols; col++)
            {
                // Only the first and last rows count as edges and use the larger particle size.
                isEdge = row == 0 || row == slimeWallRows - 1 ? true : false;

                particleSize = isEdge ? edgeParticleSize : bodyParticleSize;

                GameObject particle = SpawnSlimeParticle(new Vector3(currentPosX, currentPosY, 0), particleSize, particleSize, type);

                // Wall particles are spawned from the fuel prefab, so any light that prefab
                // carries is removed from every wall cell.
                UnityEngine.Object.Destroy(particle.GetComponentInChildren<Light>()); //destroy all lights on the wall particles

                var particleScript = particle.GetComponent<SlimeParticleController>();

                particleScript.wallEdge = isEdge;
                // Ties each particle to this wall's number, the count just incremented above.
                particleScript.wallID = numberOfSlimeWalls;

                if (col % 2 != 0)
                {
                    particleScript.dontMove = true; //dont move half of the wall slimes for performance reasons
                }

                //resets x pos
                currentPosX = col != slimeWallCols - 1 ? currentPosX + cellSize : Camera.main.ScreenToWorldPoint(new Vector3(0, 0, 0)).x;
                // After the last column, x returns to the screen's left edge, and y then moves up
                // one cell, so posY is the wall's bottom and rows stack upward.
                particlesSpawned++;

                // Spreads the work over frames: at most 15 particles per frame, plus a yield at
                // the end of every row. With 17 columns, the first row yields after particles 15
                // and 17.
                if (particlesSpawned % particlesPerFrame == 0 || col == slimeWallCols - 1)
                {
                    yield return null;
                }
            }
            //move particle spawner down one
            currentPosY += cellSize;
        }
    }


    #region GAME FUNCTIONS
    public void ConsumeFuelSlime(GameObject slime)
    {
        float ogTime = 1f;

        SlimeParticleController particleController = slime.GetComponent<SlimeParticleController>();

        // Cells flagged dontMove, which are the odd wall columns, vanish at once instead of flying
        // to the player.
        if (particleController.dontMove)
        {
            Destroy(slime);
        }
        else
        {
            if (particleController.particleType == "fuel" || particleController.particleType == "corrupt")
            {
                // Requires the particle's blob to be registered in
                // GameController.Instance.slimeBlobs, and the whole blob is consumed together.
                SlimeBlob thisBlob = GameController.Instance.slimeBlobs[particleController.blobID];

                for (int i = 0; i < thisBlob.slimeParticles.Length; i++)
                {
                    thisBlob.slimeParticles[i].GetComponent<SlimeParticleController>().beingConsumed = true;
                    UnityEngine.Object.Destroy(thisBlob.slimeParticles[i].GetComponentInChildren<Light>());

                    // Only the last particle's coroutine is told it is last, so the blob is
                    // destroyed once, after that particle's movement finishes.
                    StartCoroutine(FuelSlimeConsumptionMovement(particleController.blobID, thisBlob.slimeParticles[i].transform, ogTime, i == thisBlob.slimeParticles.Length - 1));
                }
            }
            else if (particleController.particleType == "wall" || particleController.particleType == "wall-edge")
            {
                // Removing the collider keeps a wall cell from being picked up again while it
                // flies to the player.
                Destroy(slime.GetComponent<CircleCollider2D>());

                StartCoroutine(FuelSlimeConsumptionMovement(particleController.blobID, slime.transform, ogTime, true));
            }
        }
    }

    public IEnumerator FuelSlimeConsumptionMovement(System.Guid blobID, Transform slimeTransform, float timeToMove, bool isLastParticle)
    {
        float elapsedTime = 0f;
        float scaleRate = .14f;

        while (elapsedTime < 1)
        {
            // Progress is measured in scaled time, so with timeToMove 1 it ends after about one
            // second and stops advancing while timeScale is 0.
            elapsedTime += Time.deltaTime * (1 / timeToMove);

            if (slimeTransform != null)
            {
                // The target is read again each frame, so the slime follows a moving player.
                // Lerping from its current position with a rising factor makes it speed up and
                // reach the target exactly when the factor hits 1.
                slimeTransform.position = Vector3.Lerp(slimeTransform.position, GameController.Instance.Player.GetComponent<Player>().TopOfPlayer(), elapsedTime);
                // Shrinks by a fixed 0.14 per frame regardless of frame time, so a 2.75-scale cell
                // reaches zero in about 20 frames and is then clamped at zero.
                slimeTransform.localScale = new Vector3(slimeTransform.localScale.x - scaleRate, slimeTransform.localScale.y - scaleRate, slimeTransform.localScale.z - scaleRate);

                if (slimeTransform.localScale.x < 0)
                {
                    slimeTransform.localScale = Vector3.zero;
                }
            }

            yield return null;
        }

        if (isLastParticle)
        {
            GameController.Instance.DestroySlimeBlob(blobID);
        }
    }

    public void SlimeBurst(Vector3 position, bool large = false, bool sound = true)
    {
        GameObject burstToInstantiate = large ? SlimeBurstLargePrefab : SlimeBurstPrefab;
        if (sound) AudioManager.Instance.PlaySound("splat", 0);

        var burst = Instantiate(burstToInstantiate, position, Quaternion.identity);

        // Sets the camera or camera-container transform as collider slot 0 of the burst's trigger
        // module.
        burst.GetComponent<ParticleSystem>().trigger.SetCollider(0, particleBounds);


        // Removes the burst after 5 seconds; the null check covers a burst already destroyed by
        // then.
        GameTools.DoAfter(() =>
        {
            if (burst != null)
            {
                Destroy(burst);
            }
        }, 5, true);
    }

    //FUEL TANK STUFF
    public void UpdateSlimeColor(int main)
    {
        currentFuelSlimeColor = main;

        // The main camera's fuel colors change only in game, while the trail colors below are set
        // in every scene.
        if (GameController.Instance != null)
        {
            SlimeCameraEffect.cutOutMaterial.SetColor("_FuelSlimeColor", FuelSlimeColors[currentFuelSlimeColor]);
            SlimeCameraEffect.cutOutMaterial.SetColor("_FuelSlimeStroke", FuelSlimeBorderColors[currentFuelSlimeColor]);
        }

        if (FuelTankCameraEffect != null)
        {
            FuelTankCameraEffect.SetColor("_FuelSlimeColor", FuelSlimeColors[currentFuelSlimeColor]);
            FuelTankCameraEffect.SetColor("_FuelSlimeStroke", FuelSlimeBorderColors[currentFuelSlimeColor]);
        }

        SlimeCameraEffect.cutOutMaterial.SetColor("_TrailSlimeColor", FuelSlimeColors[currentFuelSlimeColor]);
        SlimeCameraEffect.cutOutMaterial.SetColor("_TrailSlimeStroke", FuelSlimeBorderColors[currentFuelSlimeColor]);
    }

    public void ChangeSlimeColor()
    {
        // Passes the current index as the value to exclude, then fades toward the new pair.
        currentFuelSlimeColor = GameTools.RandomIntExcept(0, FuelSlimeColors.Length, currentFuelSlimeColor);
        StartCoroutine(ChangeSlimeColorRoutine());
    }

    private IEnumerator ChangeSlimeColorRoutine()
    {
        float fadeTime = 0.8f;

        Color newColor = FuelSlimeColors[currentFuelSlimeColor];
        Color newBorder = FuelSlimeBorderColors[currentFuelSlimeColor];

        // The fade starts from whatever the material shows now, including a half-finished earlier
        // fade.
        Color ogColor = SlimeCameraEffect.cutOutMaterial.GetColor("_FuelSlimeColor");
        Color ogBorder = SlimeCameraEffect.cutOutMaterial.GetColor("_FuelSlimeStroke");

        float elapsedTime = 0f;

        while (elapsedTime < 1)
        {
            // Only RGB is interpolated, and the three-argument Color constructor sets alpha to 1.
            // The factor starts at 0 and grows by unscaled time over 0.8 seconds, so the fade runs
            // during pauses.
            Color color = new Color(Mathf.Lerp(ogColor.r, newColor.r, elapsedTime), Mathf.Lerp(ogColor.g, newColor.g, elapsedTime), Mathf.Lerp(ogColor.b, newColor.b, elapsedTime));
            Color border = new Color(Mathf.Lerp(ogBorder.r, newBorder.r, elapsedTime), Mathf.Lerp(ogBorder.g, newBorder.g, elapsedTime), Mathf.Lerp(ogBorder.b, newBorder.b, elapsedTime));

            SlimeCameraEffect.cutOutMaterial.SetColor("_FuelSlimeColor", color);
            SlimeCameraEffect.cutOutMaterial.SetColor("_FuelSlimeStroke", border);

            // Only this skin also fades the tank and trail colors along with the main slime.
            if (SkinManager.Instance.GetCurrentSkinName().ToLower() == "old-faithful")
            {
                FuelTankCameraEffect.SetColor("_FuelSlimeColor", color);
                FuelTankCameraEffect.SetColor("_FuelSlimeStroke", border);


                SlimeCameraEffect.cutOutMaterial.SetColor("_TrailSlimeColor", color);
                SlimeCameraEffect.cutOutMaterial.SetColor("_TrailSlimeStroke", border);
            }

            yield return null;
            elapsedTime += Time.unscaledDeltaTime * (1 / fadeTime);
        }

        yield break;
    }
    #endregion

    private IEnumerator RainbowSlime()
    {
        // Waits a single frame when the user is not ready, then continues either way.
        if (!UserTools.UserReady())
        {
            yield return null;
        }

        string rainbowSkins = "slurpy unicorn"; //slurpy killed in Transition manager

        float fadeTime = 0.1f;
        // Each hue step fades over 0.1 seconds of unscaled time; fill uses full brightness and the
        // border uses half brightness of the same hue.
        float hue = .1f;
        float hueSpeed = .05f;

        Color newColor = FuelSlimeColors[currentFuelSlimeColor];
        Color newBorder = FuelSlimeBorderColors[currentFuelSlimeColor];

        Color ogColor = SlimeCameraEffect.cutOutMaterial.GetColor("_FuelSlimeColor");
        Color ogBorder = SlimeCameraEffect.cutOutMaterial.GetColor("_FuelSlimeStroke");

        while (true)
        {
            newColor = Color.HSVToRGB(hue, 1f, 1f);
            newBorder = Color.HSVToRGB(hue, 1f, 0.5f);

            // Scene checks run once per hue step, not every frame.
            bool inGame = SceneManager.GetActiveScene().name == "Main";
            bool inShop = SceneManager.GetActiveScene().name == "Shop" || SceneManager.GetActiveScene().name == "MySkins";

            float elapsedTime = 0f;
            Color color;
            Color border;

            while (elapsedTime < 1)
            {
                if (!UserTools.UserReady())
                {
                    yield return null;
                }

                color = new Color(Mathf.Lerp(ogColor.r, newColor.r, elapsedTime), Mathf.Lerp(ogColor.g, newColor.g, elapsedTime), Mathf.Lerp(ogColor.b, newColor.b, elapsedTime));
                border = new Color(Mathf.Lerp(ogBorder.r, newBorder.r, elapsedTime), Mathf.Lerp(ogBorder.g, newBorder.g, elapsedTime), Mathf.Lerp(ogBorder.b, newBorder.b, elapsedTime));


                // The && short-circuit means GameController.Instance is read only in the Main
                // scene, and ShopManager only in shop scenes.
                bool conditionOne = inGame && GameController.Instance.SuperItemActive;
                // && binds tighter than ||, so IsShiny() turns the rainbow on in every scene, shop
                // included. Contains is a substring test on the combined string, so any name found
                // anywhere inside it matches.
                bool conditionTwo = !inShop && rainbowSkins.Contains(SkinManager.Instance.GetCurrentSkinName().ToLower()) || SkinManager.Instance.IsShiny();
                bool conditionThree = inShop && rainbowSkins.Contains(ShopManager.Instance.GetSelectedSkinID());
                // Matching this skin paints the stroke with the fill color instead of the darker
                // border.
                bool conditionFour = (inShop && ShopManager.Instance.GetSelectedSkinID() == "unicorn") || (!inShop && SkinManager.Instance.GetCurrentSkinName().ToLower() == "unicorn");
                if (conditionOne || conditionTwo || conditionThree)
                {
                    if (FuelTankCameraEffect != null)
                    {
                        FuelTankCameraEffect.SetColor("_FuelSlimeColor", color);

                        if (!conditionFour)
                        {
                            FuelTankCameraEffect.SetColor("_FuelSlimeStroke", border);
                        }
                        else
                        {
                            FuelTankCameraEffect.SetColor("_FuelSlimeStroke", color);
                        }
                    }


                    SlimeCameraEffect.cutOutMaterial.SetColor("_TrailSlimeColor", color);

                    if (!conditionFour)
                    {
                        SlimeCameraEffect.cutOutMaterial.SetColor("_TrailSlimeStroke", border);
                    }
                    else
                    {
                        SlimeCameraEffect.cutOutMaterial.SetColor("_TrailSlimeStroke", color);
                    }
                }
                yield return null;
                // Interpolation keeps running when no condition holds, so the hue keeps advancing
                // even while nothing is written.
                elapsedTime += Time.unscaledDeltaTime * (1 / fadeTime);
            }

            ogColor = newColor;
            ogBorder = newBorder;
            // The hue steps by 0.05 and resets to 0 once the next step would exceed 1, giving a
            // cycle of roughly 21 steps, about 2.1 seconds. Hue 1.0 and hue 0 are both red in HSV,
            // so red appears on two steps in a row.
            hue = hue + hueSpeed <= 1f ? hue + hueSpeed : 0;
        }
    }

    public void SkinBasedColor(string name = "")
    {
        Color slimeColor;
        Color trailBorder;

        // An empty name reads the ItemID of the Player-tagged object, which must then exist; any
        // given name is lowercased.
        string id = name == "" ? GameObject.FindGameObjectWithTag("Player").GetComponent<Player>().ItemID.ToLower() : name.ToLower();

        // Fill colors come from either the fuel table or fixed RGBA values; an id with no case
        // falls back to the current random fill.
        switch (id)
        {
            case "raiden":
                slimeColor = FuelSlimeColors[8];
                break;
            case "atsu":
                slimeColor = FuelSlimeColors[5];
                break;
            case "nami":
                slimeColor = FuelSlimeColors[9];
                break;
            case "moku":
                slimeColor = FuelSlimeColors[1];
                break;
            case "anko":
                slimeColor = GameTools.CreateColor(120, 100, 80, 255);
                break;
            case "hei":
                slimeColor = GameTools.CreateColor(255, 255, 255, 255);
                break;
            case "tiku":
                slimeColor = GameTools.CreateColor(160, 160, 80, 255);
                break;
            case "ishi":
                slimeColor = GameTools.CreateColor(120, 100, 80, 255);
                break;
            case "haku":
                slimeColor = GameTools.CreateColor(140, 40, 150, 255);
                break;
            case "fuji":
                slimeColor = FuelSlimeColors[3]; //most pinkish
                break;
            case "kaze":
                slimeColor = FuelSlimeColors[5];
                break;
            case "kori":
                slimeColor = GameTools.CreateColor(140, 170, 180, 255);
                break;
            case "kishi":
                slimeColor = GameTools.CreateColor(30, 100, 100, 255);
                break;
            case "kaidan":
                slimeColor = GameTools.CreateColor(60, 60, 120, 255);
                break;
            case "zero":
                slimeColor = GameTools.CreateColor(0, 0, 0, 255);
                break;
            case "toto":
                slimeColor = GameTools.CreateColor(0, 0, 0, 255);
                break;
            case "mimi-mi":
                slimeColor = GameTools.CreateColor(255, 255, 255, 255);
                break;
            case "denki-mi":
                slimeColor = FuelSlimeColors[8];
                break;
            case "renge-mi":
                slimeColor = FuelSlimeColors[3]; //most pinkish
                break;
            case "kishi-mi":
                slimeColor = GameTools.CreateColor(30, 100, 100, 255);
                break;
            case "yokait-mi":
                slimeColor = GameTools.CreateColor(60, 60, 120, 255);
                break;
            case "yami-mi":
                slimeColor = GameTools.CreateColor(0, 0, 0, 255);
                break;
            case "kin-dai":
                slimeColor = GameTools.CreateColor(240, 170, 0, 255);
                break;
            case "kin":
                slimeColor = GameTools.CreateColor(240, 170, 0, 255);
                break;
            case "kin-mi":
                slimeColor = GameTools.CreateColor(240, 170, 0, 255);
                break;
            default:
                slimeColor = FuelSlimeColors[currentFuelSlimeColor];
                break;
        }
        // Border lookup uses the same ids. Some cases reuse the fill color itself, so for those
        // skins the border matches the fill; unmatched ids fall back to the current border.
        switch (id)
        {
            case "raiden":
                trailBorder = FuelSlimeColors[8];
                break;
            case "atsu":
                trailBorder = FuelSlimeColors[5];
                break;
            case "nami":
                trailBorder = FuelSlimeColors[9];
                break;
            case "moku":
                trailBorder = FuelSlimeColors[1];
                break;
            case "anko":
                trailBorder = GameTools.CreateColor(120, 100, 80, 255);
                break;
            case "hei":
                trailBorder = GameTools.CreateColor(255, 255, 255, 255);
                break;
            case "tiku":
                trailBorder = GameTools.CreateColor(160, 160, 80, 255);
                break;
            case "ishi":
                trailBorder = GameTools.CreateColor(120, 100, 80, 255);
                break;
            case "haku":
                trailBorder = GameTools.CreateColor(70, 20, 75, 255);
                break;
            case "fuji":
                trailBorder = FuelSlimeBorderColors[3];
                break;
            case "kaze":
                trailBorder = FuelSlimeBorderColors[5];
                break;
            case "kori":
                trailBorder = GameTools.CreateColor(70, 85, 90, 255);
                break;
            case "kishi":
                trailBorder = GameTools.CreateColor(15, 50, 50, 255);
                break;
            case "kaidan":
                trailBorder = GameTools.CreateColor(30, 30, 50, 255);
                break;
            case "zero":
                trailBorder = GameTools.CreateColor(50, 50, 50, 255);
                break;
            case "toto":
                trailBorder = GameTools.CreateColor(50, 50, 50, 255);
                break;
            case "mimi-mi":
                trailBorder = GameTools.CreateColor(125, 125, 125, 255);
                break;
            case "denki-mi":
                trailBorder = FuelSlimeBorderColors[8];
                break;
            case "renge-mi":
                trailBorder = FuelSlimeBorderColors[3];
                break;
            case "kishi-mi":
                trailBorder = GameTools.CreateColor(15, 50, 50, 255);
                break;
            case "yokait-mi":
                trailBorder = GameTools.CreateColor(30, 30, 50, 255);
                break;
            case "yami-mi":
                trailBorder = GameTools.CreateColor(50, 50, 50, 255);
                break;
            case "kin-dai":
                trailBorder = GameTools.CreateColor(120, 80, 0, 255);
                break;
            case "kin":
                trailBorder = GameTools.CreateColor(120, 80, 0, 255);
                break;
            case "kin-mi":
                trailBorder = GameTools.CreateColor(120, 80, 0, 255);
                break;
            default:
                trailBorder = FuelSlimeBorderColors[currentFuelSlimeColor];
                break;
        }

        // Only the tank's fuel colors and the camera's trail colors change; the main camera fuel
        // slime color is left as it was.
        if (FuelTankCameraEffect != null)
        {
            FuelTankCameraEffect.SetColor("_FuelSlimeColor", slimeColor);
            FuelTankCameraEffect.SetColor("_FuelSlimeStroke", trailBorder);
        }

        SlimeCameraEffect.cutOutMaterial.SetColor("_TrailSlimeColor", slimeColor);
        SlimeCameraEffect.cutOutMaterial.SetColor("_TrailSlimeStroke", trailBorder);
    }
}
