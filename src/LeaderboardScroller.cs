using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sits on the leaderboard's ScrollRect. ScrollToPosition eases the list to a 1-based row over
/// scrollDuration seconds; RankManager waits scrollDuration before it stops the row's highlight.
/// </summary>
public class LeaderboardScroller : MonoBehaviour
{
    public float scrollDuration = 1f;

    private Coroutine scrollRoutine;

    public void ScrollToPosition(int row)
    {
        ScrollRect scrollRect = GetComponent<ScrollRect>();
        if (scrollRect == null || scrollRect.content == null) return;

        // Row 1 is the top (normalized position 1) and the last row the bottom (0).
        int rows = scrollRect.content.childCount;
        float target = rows <= 1 ? 1f : 1f - Mathf.Clamp((row - 1) / (float)(rows - 1), 0f, 1f);

        if (scrollRoutine != null) StopCoroutine(scrollRoutine);
        scrollRoutine = StartCoroutine(ScrollTo(scrollRect, target));
    }

    private IEnumerator ScrollTo(ScrollRect scrollRect, float target)
    {
        float start = scrollRect.verticalNormalizedPosition;
        float t = 0f;
        while (t < 1f)
        {
            t = scrollDuration > 0f ? Mathf.Clamp(t + Time.deltaTime / scrollDuration, 0f, 1f) : 1f;
            scrollRect.verticalNormalizedPosition = Mathf.Lerp(start, target, GameTools.EaseInOutQuad(t));
            yield return null;
        }
        scrollRoutine = null;
    }
}
