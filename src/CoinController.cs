/*
 * A falling coin that gets a random tint and a size that depends on the scene when it spawns.
 * Outside the Home scene, touching the player's own collider (not an effector's) collects it.
 * Collection plays a tick plus one of three random star sounds, may vibrate, and hands the sparkle
 * child off to its collect effect. It then credits GameController one to three times, reports a
 * "coin" score event and destroys the coin. Its animator runs on unscaled time, and the coin
 * removes itself two units below the screen bottom.
 */
using System.Collections.Generic;
using UnityEngine;

public class CoinController : MonoBehaviour
{
    public GameObject Sparkles;

    void Start()
    {
        GetComponentInChildren<Animator>().updateMode = AnimatorUpdateMode.UnscaledTime;//Unscaled Tick
        
        List<Color> colours = new List<Color>();
        colours.Add(GameTools.CreateColor(20, 200, 46));//green
        colours.Add(GameTools.CreateColor(236, 27, 189));//pink
        colours.Add(GameTools.CreateColor(255, 198, 0));//yellow
        colours.Add(GameTools.CreateColor(0, 184, 203));//light blue
        colours.Add(GameTools.CreateColor(246, 68, 83));//red
        colours.Add(GameTools.CreateColor(255, 255, 255));//white

        // The integer Random.Range excludes its maximum, so index 0 to 5 picks any of the six
        // colours with equal chance.
        GetComponentInChildren<SpriteRenderer>().color = colours[Random.Range(0, colours.Count)];

        // GetComponentInChildren checks the object itself first, so this scales the coin's own
        // transform, and its children with it. Home shows coins at 0.45, play scenes at 0.3.
        if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Home")
        {
            GetComponentInChildren<Transform>().localScale = new Vector3(0.45f, 0.45f, 0.45f);
        }
        else
        {
            GetComponentInChildren<Transform>().localScale = new Vector3(0.3f, 0.3f, 0.3f);
        }        
    }

    private void Update()
    {
        if (transform.position.y <= GameTools.BottomOfScreen() - 2f)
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
                AudioManager.Instance.PlaySound("chestTick");

                // The integer overload excludes 4, so this yields 1, 2 or 3 and every case below
                // can occur.
                int valueToPlay = UnityEngine.Random.Range(1, 4);
                switch (valueToPlay)
                {
                    case 1:
                        GameController.Instance.AudioManager.PlaySound("star1");
                        break;
                    case 2:
                        GameController.Instance.AudioManager.PlaySound("star2");
                        break;
                    case 3:
                        GameController.Instance.AudioManager.PlaySound("star3");
                        break;
                }

                if (UIManager.Instance.Vibrate)
                {
                    MoreMountains.NiceVibrations.MMVibrationManager.Haptic(MoreMountains.NiceVibrations.HapticTypes.Selection);
                }                

                // Detached first so the sparkle survives the Destroy at the end and can finish its
                // growth animation.
                Sparkles.transform.SetParent(null);
                Sparkles.GetComponent<CoinSparkle>().CollectedSparkle();

                GameController.Instance.CollectCoin();

                // Totals per coin are 1 when neither the key nor the pass is present, 2 with one
                // of them and 3 with both.
                if (PlayerPrefs.HasKey("linked-nft-id") && UserTools.HasValleyPass())
                {
                    GameController.Instance.CollectCoin();
                    GameController.Instance.CollectCoin();
                }
                else if (PlayerPrefs.HasKey("linked-nft-id"))
                {
                    GameController.Instance.CollectCoin();
                }
                else if (UserTools.HasValleyPass())
                {
                    GameController.Instance.CollectCoin();
                }

                ScoreManager.Instance.ScoreEvent("coin");

                Destroy(gameObject);
            }
        }
    }
}
