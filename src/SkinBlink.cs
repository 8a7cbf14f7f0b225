using System.Collections;
using UnityEngine;

/// <summary>
/// Idle blink of the skin shown in the shop: every few seconds the sprite shows blinkSprite for a
/// moment. ShopManager turns canAnimate on for the selected skin only.
/// </summary>
public class SkinBlink : MonoBehaviour
{
    public bool canAnimate = false;
    public Sprite blinkSprite;
    public float blinkTime = 0.12f;

    IEnumerator Start()
    {
        SpriteRenderer skinRenderer = GetComponentInChildren<SpriteRenderer>();
        while (true)
        {
            yield return new WaitForSeconds(Random.Range(2f, 5f));
            if (!canAnimate || skinRenderer == null || blinkSprite == null) continue;

            Sprite openSprite = skinRenderer.sprite;
            skinRenderer.sprite = blinkSprite;
            yield return new WaitForSeconds(blinkTime);
            skinRenderer.sprite = openSprite;
        }
    }
}
