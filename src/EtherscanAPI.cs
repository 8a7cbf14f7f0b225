/// <summary>
/// Created at sign-in and kept in UserTools.etherscanAPI; nothing is asked of it yet.
/// </summary>
public class EtherscanAPI
{
}
