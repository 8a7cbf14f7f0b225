/*
 * A shield pickup that bobs above its spawn height and despawns below the screen; on physical
 * player contact it grants or extends the shield through GameController, then shrinks away.
 */
using UnityEngine;
using MoreMountains.NiceVibrations;

public class ShieldController : MonoBehaviour {
    public GameObject Sparkles;

    int ActiveTime = 5;

    Vector3 SpawnPosition;

    void Start() {
        SpawnPosition = transform.position;
    }

    void Update() {
        float waveInterval = 2; // seconds
        // Sin over a 0..PI ping-pong swings 0 to 1 to 0 every 2 unscaled seconds, so the offset
        // spans 1.2 to 2.2 above spawn.
        float waveInput = Mathf.Sin(Mathf.PingPong(Time.unscaledTime * Mathf.PI / waveInterval, Mathf.PI));
        float waveAmount = waveInput + .2f + 1;
        transform.position = new Vector3(transform.position.x, SpawnPosition.y + waveAmount, transform.position.z);

        GameTools.DespawnOffScreenBottom(gameObject, 12);
    }

    void OnTriggerEnter2D(Collider2D collision) { //When other collides with this
        if (collision.gameObject.CompareTag("Player")) {
            if (!collision.usedByEffector) { //Physical collisions only
                if (UIManager.Instance.Vibrate)
                    MMVibrationManager.Haptic(HapticTypes.Selection);

                Sparkles.transform.SetParent(null);
                Sparkles.GetComponent<CoinSparkle>().CollectedSparkle();

                // Starts a fresh shield when none is active or the arrow boost shield is,
                // otherwise adds 5 seconds.
                if (GameController.Instance.ArrowBoostShieldActive || GameController.Instance.ShieldActive == false) {
                    GameController.Instance.UseShield(ActiveTime, false);
                } else {
                    GameController.Instance.ShieldActiveTime += ActiveTime;
                }
                
                // Disabling the collider stops repeat pickups while shrinking.
                GetComponent<BoxCollider2D>().enabled = false;
                GameController.Instance.ShrinkTransform(transform, 0.03f);
            }
        }
    }
}
