/*
 * A sparkle effect handed off by collected pickups. CollectedSparkle grows it and every child from
 * 1.5 to 3 in steps of 0.03 per frame, about 50 frames, and then destroys it. Until then it
 * despawns once it drops off the screen bottom.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CoinSparkle : MonoBehaviour
{
    private void Update()
    {
        GameTools.DespawnOffScreenBottom(gameObject, 12f);
    }

    public void CollectedSparkle()
    {
        StartCoroutine(CollectedSparkleCoroutine());
    }

    IEnumerator CollectedSparkleCoroutine()
    {
        float changeSpeed = 0.03f;
        float startSize = 1.5f;
        float largeSize = 3f;

        // The step is per frame, not per second, so the duration depends on the frame rate.
        for (float t = startSize; t < largeSize; t += changeSpeed)
        {
            foreach (Transform trans in GetComponentsInChildren<Transform>())
            {
                trans.localScale = new Vector3(t, t, 1f);
            }

            yield return null;
        }

        Destroy(gameObject);
        yield break;
    }

}
