/*
 * A pickup that bobs above its spawn height. When the player touches it, it turns on the super
 * item, shield and magnet for the same duration, adding that duration to any of them already
 * active. After collection its sparkles are detached, its collider is disabled and GameController
 * shrinks it away.
 */
using MoreMountains.NiceVibrations;
using UnityEngine;

public class SuperItemController : MonoBehaviour
{
    public GameObject Sparkles;
    
    Vector3 SpawnPosition;
    
    private void Start()
    {
        SpawnPosition = transform.position;
    }

    /// <summary>
    /// Read from GameTools once, when the component is created.
    /// </summary>
    private int ActiveTime = GameTools.SuperItemUseTime;

    private void Update()
    {
        float speed = 2f;
        // PingPong keeps the angle within 0..π, so the sine runs 0 to 1 to 0: the item rises from
        // 1.2 to 2.2 units above its spawn y and back every 2 seconds, on unscaled time.
        float yOffset = Mathf.Sin(Mathf.PingPong(Time.unscaledTime * Mathf.PI / speed, Mathf.PI)) + 1.2f;
        
        transform.position = new Vector3(transform.position.x, SpawnPosition.y + yOffset, transform.position.z);


        GameTools.DespawnOffScreenBottom(gameObject, 12);
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (!collision.gameObject.CompareTag("Player")) return;
        if (collision.usedByEffector) return;
        
        if (UIManager.Instance.Vibrate)
        {
            MMVibrationManager.Haptic(HapticTypes.Selection);
        }
        
        // Detached first so the sparkle effect is not shrunk along with the item.
        Sparkles.transform.SetParent(null);
        Sparkles.GetComponent<CoinSparkle>().CollectedSparkle();
        
        if (!GameController.Instance.SuperItemActive)
        {
            GameController.Instance.UseSuperItem(ActiveTime);
        }
        else
        {
            // Already active: the remaining time is extended instead of restarted.
            GameController.Instance.SuperItemActiveTime += ActiveTime;
        }
        
        if (!GameController.Instance.ShieldActive)
        {
            GameController.Instance.UseShield(ActiveTime, false, true, false);
        }
        else
        {
            GameController.Instance.ShieldActiveTime += ActiveTime;
        }
        
        if (!GameController.Instance.MagnetActive)
        {
            GameController.Instance.UseMagnet(ActiveTime, false, true);
        }
        else
        {
            GameController.Instance.MagnetActiveTime += ActiveTime;
        }

        // Disabled so the player cannot collect it again while it shrinks.
        GetComponent<BoxCollider2D>().enabled = false;
        
        GameController.Instance.ShrinkTransform(transform, 0.03f);
    }
}
