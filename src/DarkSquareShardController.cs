/*
 * Each frame it fades the shard and removes it once the shard falls well below the screen.
 */
using UnityEngine;

public class DarkSquareShardController : MonoBehaviour
{
    void Start()
    {
    }

    private void Update()
    {
        GameTools.FadeOut(gameObject, 1.6f, true, true);
        GameTools.DespawnOffScreenBottom(gameObject, 12f);
    }
}
