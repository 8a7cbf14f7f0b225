/*
 * A falling pickup that, outside the Home scene, is collected when the player's own collider
 * touches it, not a collider used by an effector. On collection it plays a sound, may vibrate,
 * hands its sparkle child off to play the collect effect, credits GameController one to three
 * times, reports a "chmb" score event and destroys itself. Its animator runs on unscaled time, and
 * the pickup removes itself once it falls two units below the screen bottom.
 */
using UnityEngine;

public class CHMBController : MonoBehaviour
{
    public GameObject Sparkles;

    void Start()
    {
        GetComponentInChildren<Animator>().updateMode = AnimatorUpdateMode.UnscaledTime;//Unscaled Tick
    }

    private void Update()
    {
        if(transform.position.y <= GameTools.BottomOfScreen() - 2f)
        {
            Destroy(gameObject);
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Home")
        {
            return;
        }

        if (collision.gameObject.CompareTag("Player"))
        {
            if (!collision.usedByEffector)
            {
                AudioManager.Instance.PlaySound("coin");

                if (UIManager.Instance.Vibrate)
                {
                    MoreMountains.NiceVibrations.MMVibrationManager.Haptic(MoreMountains.NiceVibrations.HapticTypes.Selection);
                }                

                // Unparenting first lets the sparkle outlive the Destroy at the end, which would
                // otherwise take it down with this object.
                Sparkles.transform.SetParent(null);
                Sparkles.GetComponent<CoinSparkle>().CollectedSparkle();

                GameController.Instance.CollectCHMB();
                // Every pickup credits once. It credits two more when the PlayerPrefs key and the
                // pass are both present, and one more when only one of them is, so the total is 1,
                // 2 or 3.
                if (PlayerPrefs.HasKey("linked-nft-id") && UserTools.HasValleyPass())
                {
                    GameController.Instance.CollectCHMB();
                    GameController.Instance.CollectCHMB();
                }
                else if (PlayerPrefs.HasKey("linked-nft-id"))
                {
                    GameController.Instance.CollectCHMB();
                }
                else if (UserTools.HasValleyPass())
                {
                    GameController.Instance.CollectCHMB();
                }

                ScoreManager.Instance.ScoreEvent("chmb");

                Destroy(gameObject);
            }
        }
    }
}
