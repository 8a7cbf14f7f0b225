/*
 * Drives one slime particle that belongs to a blob: after spawning it orbits a fixed centre
 * relative to its parent until it is consumed, frozen or of a non-orbiting type, and it reacts
 * when the player's trigger touches it. Start picks a random orbit and launches the movement
 * coroutine, which ends for good the first time its loop condition fails. Update hands the whole
 * blob to GameController for removal once the particle drops off the bottom of the screen.
 * OnTriggerEnter2D splits by particle type: fuel and wall particles feed the player and score,
 * while corrupt ones halve the tank unless the shield is up.
 */
using System;
using MoreMountains.NiceVibrations;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SlimeParticleController : MonoBehaviour
{
    public bool isBlob;
    public string particleType;
    public GameObject corruptParticles;

    /// <summary>
    /// Set fresh for each particle in Start; scoring and blob removal go by blobID, not by this.
    /// </summary>
    public Guid ID;
    public Guid blobID;
    public string blobIDString;
    [HideInInspector]
    public int wallID; // walls need to only count once when collecting them
    [HideInInspector]
    public int indexID;
    private float initializationTime;

    [HideInInspector]
    public bool beingConsumed;
    public Vector3 originalPos = Vector3.zero;
    float killTime = 1.5f;

    private bool kinSet = false;
    [HideInInspector]
    public bool dontMove;
    [HideInInspector]
    public bool wallEdge;
    float playerDifferenceY;


    // Start is called before the first frame update
    void Start()
    {
        ID = Guid.NewGuid();
        initializationTime = Time.timeSinceLevelLoad;

        
        RotateSpeed = UnityEngine.Random.Range(1.0f, 2.0f);
        Radius = UnityEngine.Random.Range(0.1f, 0.4f);

        // Random.Range on ints excludes the upper bound, so this is 1 or 2: with 1 the angle
        // rises, with 2 it falls.
        _direction = UnityEngine.Random.Range(1, 3);
        _centre = transform.localPosition;

        // In the OpenChest scene the radius grows ninety-fold, e.g. 0.2 becomes 18, and the orbit
        // centre's x is fixed at 190 while its y stays the spawn y.
        if (SceneManager.GetActiveScene().name == "OpenChest")
        {
            Radius = Radius * 90;
            _centre = new(190, _centre.y);
        }

        StartCoroutine(SlimeBlobParticleMovement());
    }


    float RotateSpeed;
    float Radius;
    Vector2 _centre;
    float _angle;
    int _direction;

    // Update is called once per frame
    void Update()
    {
        if (GameTools.DespawnOffScreenBottom(gameObject, 12))
        {
             GameController.Instance.DestroySlimeBlob(blobID);
        }

    }

    public System.Collections.IEnumerator SlimeBlobParticleMovement()
   {

            while (!beingConsumed && !dontMove && particleType != "trail" && particleType != "corrupt") // blob moves its children
            {

                if (_direction == 1)
                {
                    // Unscaled time keeps particles circling even while Time.timeScale is zero.
                    _angle += RotateSpeed * Time.unscaledDeltaTime;
                }
                else
                {
                    _angle -= RotateSpeed * Time.unscaledDeltaTime;
                }

                // At angle 0 the offset is (0, Radius), straight up; a rising angle swings it
                // toward +x, so direction 1 turns clockwise and direction 2 counter-clockwise.
                var offset = new Vector2(Mathf.Sin(_angle), Mathf.Cos(_angle)) * Radius;
                // _centre and the offset are both relative to the parent blob.
                transform.localPosition = _centre + offset;

                yield return null;
            }
    }
    
    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (!collision.gameObject.CompareTag("Player")) return;
        if (collision.usedByEffector) return;


        if (particleType != "corrupt")
        {
            if (!beingConsumed)
            {
                if (particleType != "wall")
                {
                    // With the magnet on, fuel skips the consume effect here because further down
                    // it is destroyed outright along with its blob.
                    if (!(GameController.Instance.MagnetActive && particleType == "fuel"))
                    {
                        // Play particles
                        SlimeManager.Instance.ConsumeFuelSlime(gameObject);
                    }
                }
                
                GameController.Instance.PlayerScript.GainFuel(particleType == "wall"); // if wall set to partial
                if (particleType == "fuel")
                {
                    if (UIManager.Instance.Vibrate)
                    {
                        MMVibrationManager.Haptic(HapticTypes.LightImpact);
                    }
                    ScoreManager.Instance.ScoreEvent("fuel", blobID);
                    SlimeManager.Instance.SlimeBurst(gameObject.transform.position, false, true);
                    GameController.Instance.AudioManager.PlaySound("slurpSplat");
                }
                if (particleType == "wall")
                {
                    if (UIManager.Instance.Vibrate)
                    {
                        MMVibrationManager.Haptic(HapticTypes.LightImpact); 
                    }
                
                    GameController.Instance.AudioManager.PlaySound("wall");
                
                    // Wall particles with the same wallID count once: only the first one touched
                    // scores and calls WallReached, and the rest still give fuel, sound and
                    // haptics.
                    if (wallID != SlimeManager.Instance.currentSlimeWallID)
                    {
                        // Score Event
                        ScoreManager.Instance.ScoreEvent("wall");
                    
                        SlimeManager.Instance.currentSlimeWallID = wallID;
                        GameController.Instance.WallReached();
                    }
                
                    // Deactivating the particle stops it from receiving further trigger events.
                    gameObject.SetActive(false);
                }
            }
        
        
            // kill and destroy coroutine if currently super/magnet
            if (GameController.Instance.MagnetActive && particleType == "fuel")
            {
                // This runs even for a particle already being consumed, and removes the whole
                // blob, not just this particle.
                GameController.Instance.DestroySlimeBlob(blobID);
                if (gameObject != null)
                {
                    Destroy(gameObject);
                }
            }
        
            
        
        
        }
        else
        {
            if (particleType == "corrupt") // Corrupt Particle
            {
                if (!beingConsumed)
                {
                    SlimeManager.Instance.ConsumeFuelSlime(gameObject);

                    // Counted whether or not the shield is up; only the penalties below depend on
                    // it.
                    GameController.Instance.CorruptSlimeSlurped++;
                    
              

                    if (!GameController.Instance.ShieldActive)
                    {
                        GameController.Instance.AudioManager.PlaySound("corrupt");
                        GameController.Instance.AudioManager.PlaySound("cursedSplat");
                        GameController.Instance.AudioManager.PlaySound("fail");
                        GameController.Instance.AudioManager.PlaySound("ouch");
                        
                        if (UIManager.Instance.Vibrate)
                        {
                            MMVibrationManager.Haptic(HapticTypes.Warning);
                        }
                        
                        GameController.Instance.PlayerScript.shake = true;
                        GameController.Instance.PlayerScript.HalfTank();
                        
                      

                        ScoreManager.Instance.UpdateScoreStreak(false);
                    
                        
                    
                        // A corrupt hit also cancels an active magnet by zeroing its remaining
                        // time.
                        if (GameController.Instance.MagnetActive)
                        {
                            GameController.Instance.MagnetActive = false;
                            GameController.Instance.MagnetActiveTime = 0;
                        }
                        
          
                    }
                }
            }
        }
    }
}
