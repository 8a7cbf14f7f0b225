// Stand-in for the PlayFab client API (PlayFab is the game's server): each call is answered by the in-memory PlayFabServer, its callback runs on the next frame.
using System;
using Newtonsoft.Json;
using PlayFab.ClientModels;
using PlayFab.StandIn;

namespace PlayFab
{
    public static class PlayFabClientAPI
    {
        /// <summary>
        /// Each method takes only the request and two callbacks, without the optional custom data
        /// and extra headers arguments that PlayFab's client methods also accept.
        /// </summary>
        public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
            => PlayFabServer.Call("/Client/LoginWithCustomID", request, PlayFabServer.LoginWithCustomID, resultCallback, errorCallback);
        public static void LinkCustomID(LinkCustomIDRequest request, Action<LinkCustomIDResult> resultCallback, Action<PlayFabError> errorCallback)
            => PlayFabServer.Call("/Client/LinkCustomID", request, PlayFabServer.LinkCustomID, resultCallback, errorCallback);
        public static void UnlinkCustomID(UnlinkCustomIDRequest request, Action<UnlinkCustomIDResult> resultCallback, Action<PlayFabError> errorCallback)
            => PlayFabServer.Call("/Client/UnlinkCustomID", request, PlayFabServer.UnlinkCustomID, resultCallback, errorCallback);
        public static void GetUserInventory(GetUserInventoryRequest request, Action<GetUserInventoryResult> resultCallback, Action<PlayFabError> errorCallback)
            => PlayFabServer.Call("/Client/GetUserInventory", request, PlayFabServer.GetUserInventory, resultCallback, errorCallback);
        public static void GetCatalogItems(GetCatalogItemsRequest request, Action<GetCatalogItemsResult> resultCallback, Action<PlayFabError> errorCallback)
            => PlayFabServer.Call("/Client/GetCatalogItems", request, PlayFabServer.GetCatalogItems, resultCallback, errorCallback);
        public static void PurchaseItem(PurchaseItemRequest request, Action<PurchaseItemResult> resultCallback, Action<PlayFabError> errorCallback)
            => PlayFabServer.Call("/Client/PurchaseItem", request, PlayFabServer.PurchaseItem, resultCallback, errorCallback);
        public static void ConsumeItem(ConsumeItemRequest request, Action<ConsumeItemResult> resultCallback, Action<PlayFabError> errorCallback)
            => PlayFabServer.Call("/Client/ConsumeItem", request, PlayFabServer.ConsumeItem, resultCallback, errorCallback);
        public static void ExecuteCloudScript(ExecuteCloudScriptRequest request, Action<ExecuteCloudScriptResult> resultCallback, Action<PlayFabError> errorCallback)
            => PlayFabServer.Call("/Client/ExecuteCloudScript", request, PlayFabServer.ExecuteCloudScript, resultCallback, errorCallback);
        public static void UpdateUserTitleDisplayName(UpdateUserTitleDisplayNameRequest request, Action<UpdateUserTitleDisplayNameResult> resultCallback, Action<PlayFabError> errorCallback)
            => PlayFabServer.Call("/Client/UpdateUserTitleDisplayName", request, PlayFabServer.UpdateUserTitleDisplayName, resultCallback, errorCallback);
        public static void UpdateAvatarUrl(UpdateAvatarUrlRequest request, Action<EmptyResponse> resultCallback, Action<PlayFabError> errorCallback)
            => PlayFabServer.Call("/Client/UpdateAvatarUrl", request, PlayFabServer.UpdateAvatarUrl, resultCallback, errorCallback);
        public static void UpdatePlayerStatistics(UpdatePlayerStatisticsRequest request, Action<UpdatePlayerStatisticsResult> resultCallback, Action<PlayFabError> errorCallback)
            => PlayFabServer.Call("/Client/UpdatePlayerStatistics", request, PlayFabServer.UpdatePlayerStatistics, resultCallback, errorCallback);
        public static void GetLeaderboard(GetLeaderboardRequest request, Action<GetLeaderboardResult> resultCallback, Action<PlayFabError> errorCallback)
            => PlayFabServer.Call("/Client/GetLeaderboard", request, PlayFabServer.GetLeaderboard, resultCallback, errorCallback);
        public static void GetLeaderboardAroundPlayer(GetLeaderboardAroundPlayerRequest request, Action<GetLeaderboardAroundPlayerResult> resultCallback, Action<PlayFabError> errorCallback)
            => PlayFabServer.Call("/Client/GetLeaderboardAroundPlayer", request, PlayFabServer.GetLeaderboardAroundPlayer, resultCallback, errorCallback);
    }

    public enum PlayFabErrorCode
    {
        /// <summary>
        /// These codes count up from zero by default, unlike PlayFab's PlayFabErrorCode, where each
        /// code has its own fixed number, so compare them by name.
        /// </summary>
        InvalidParams, AccountNotFound, NotAuthenticated, AccountAlreadyLinked, LinkedAccountAlreadyClaimed, AccountNotLinked,
        NameNotAvailable, ItemNotFound, WrongVirtualCurrency, WrongPrice, InsufficientFunds, NoRemainingUses,
        NotAuthorized, CloudScriptNotFound, CloudScriptAPIRequestError
    }

    public class PlayFabError
    {
        public string ApiEndpoint;
        public PlayFabErrorCode Error;
        public string ErrorMessage;
        public string GenerateErrorReport() => ApiEndpoint + ": " + ErrorMessage;
        public override string ToString() => GenerateErrorReport();
    }

    public enum PluginContract { PlayFab_Serializer }

    public interface ISerializerPlugin { string SerializeObject(object json); }

    public static class PluginManager
    {
        class NewtonsoftSerializer : ISerializerPlugin { public string SerializeObject(object json) => JsonConvert.SerializeObject(json); }
        static readonly ISerializerPlugin serializer = new NewtonsoftSerializer();
        /// <summary>
        /// The contract argument is ignored: every call gets the one Newtonsoft serializer, or null
        /// when T is not a type it implements, whereas PlayFab's PluginManager looks the plugin up
        /// by contract.
        /// </summary>
        public static T GetPlugin<T>(PluginContract contract) where T : class => serializer as T;
    }
}

namespace PlayFab.Json
{
    // What CloudScript results arrive as: JSON objects become JsonObject, numbers long/double.
    public class JsonObject : System.Collections.Generic.Dictionary<string, object>
    {
        public override string ToString() => JsonConvert.SerializeObject(this);
    }
}
