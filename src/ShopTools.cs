public static class ShopTools
{
    // Coins a continue costs. The continueForCoins CloudScript charges the same amount on the
    // server, so the two must stay equal.
    public const int ContinueCost = 500;
}
