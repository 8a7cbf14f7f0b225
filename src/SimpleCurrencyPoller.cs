using System.Collections;
using UnityEngine;

/// <summary>
/// Purchases are paid on outside pages, so the game cannot see when they finish. After such a
/// page is opened, the PlayFab inventory is refreshed every few seconds for a while, until the
/// coins or the items change.
/// </summary>
public class SimpleCurrencyPoller
{
    private const float PollInterval = 5f;
    private const float PollDuration = 120f;

    private Coroutine pollRoutine;

    public void StartPollingAfterPurchase()
    {
        // UIManager is kept across scenes, so the polling survives a scene change.
        if (UIManager.Instance == null) return;
        if (pollRoutine != null) UIManager.Instance.StopCoroutine(pollRoutine);
        pollRoutine = UIManager.Instance.StartCoroutine(Poll());
    }

    private IEnumerator Poll()
    {
        // The counts to compare with come from a fresh inventory, not from a local copy that may be out of date.
        bool answered = false;
        UserTools.UpdateLocalInventory(() => answered = true);
        yield return new WaitUntil(() => answered);
        int startCoins = UserTools.Coins;
        int startItems = CountItems();
        float waited = 0f;
        while (waited < PollDuration)
        {
            // Realtime: the player is away on the payment page, whatever the game's time scale.
            yield return new WaitForSecondsRealtime(PollInterval);
            waited += PollInterval;

            answered = false;
            UserTools.UpdateLocalInventory(() => answered = true);
            yield return new WaitUntil(() => answered);

            if (UserTools.Coins != startCoins || CountItems() != startItems) break;
        }
        pollRoutine = null;
    }

    // Stacked items gain uses rather than instances, so the uses are counted too.
    private static int CountItems()
    {
        int count = 0;
        if (UserTools.Inventory != null)
            foreach (PlayFab.ClientModels.ItemInstance item in UserTools.Inventory) count += 1 + (item.RemainingUses ?? 0);
        return count;
    }
}
