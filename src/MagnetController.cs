using UnityEngine;
using MoreMountains.NiceVibrations;

/// <summary>
/// Magnet pickup (GameController.SpawnMagnet): grants the magnet for ActiveTime seconds without
/// using the inventory, or adds the time to a magnet already active.
/// </summary>
public class MagnetController : MonoBehaviour {
    public GameObject Sparkles;

    int ActiveTime = 5;

    void Update() {
        GameTools.DespawnOffScreenBottom(gameObject, 12);
    }

    void OnTriggerEnter2D(Collider2D collision) { //When other collides with this
        // Only the player's body collects it, not its magnet field.
        if (!collision.gameObject.CompareTag("Player") || collision.usedByEffector) return;

        if (UIManager.Instance.Vibrate)
            MMVibrationManager.Haptic(HapticTypes.Selection);

        Sparkles.transform.SetParent(null);
        Sparkles.GetComponent<CoinSparkle>().CollectedSparkle();

        if (GameController.Instance.MagnetActive) {
            GameController.Instance.MagnetActiveTime += ActiveTime;
        } else {
            GameController.Instance.UseMagnet(ActiveTime, false);
        }

        // Disabled so a second trigger during the shrink cannot grant the magnet again.
        GetComponent<BoxCollider2D>().enabled = false;
        GameController.Instance.ShrinkTransform(transform, 0.03f);
    }
}
