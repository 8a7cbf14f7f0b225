// Stand-in for the PlayFab client SDK's models (PlayFab is the game's server): only the members the game uses.
using System;
using System.Collections.Generic;

namespace PlayFab.ClientModels
{
    public class LoginWithCustomIDRequest { public string CustomId; public bool? CreateAccount; public string TitleId; }
    public class LoginResult { public string PlayFabId; public bool NewlyCreated; }
    public class LinkCustomIDRequest { public string CustomId; public bool? ForceLink; }
    public class LinkCustomIDResult { }
    public class UnlinkCustomIDRequest { public string CustomId; }
    public class UnlinkCustomIDResult { }

    public class GetUserInventoryRequest { }
    public class GetUserInventoryResult { public List<ItemInstance> Inventory; public Dictionary<string, int> VirtualCurrency; }
    public class ItemInstance { public string ItemId; public string ItemInstanceId; public string ItemClass; public int? RemainingUses; }

    public class GetCatalogItemsRequest { }
    public class GetCatalogItemsResult { public List<CatalogItem> Catalog; }
    public class CatalogItem
    {
        public string ItemId; public string ItemClass; public string DisplayName;
        public Dictionary<string, uint> VirtualCurrencyPrices; public CatalogItemConsumableInfo Consumable;
    }
    public class CatalogItemConsumableInfo { public uint? UsageCount; public uint? UsagePeriod; }

    public class PurchaseItemRequest { public string ItemId; public int Price; public string VirtualCurrency; }
    public class PurchaseItemResult { }
    public class ConsumeItemRequest { public string ItemInstanceId; public int ConsumeCount; }
    public class ConsumeItemResult { }

    public class ExecuteCloudScriptRequest { public string FunctionName; public object FunctionParameter; }
    public class ExecuteCloudScriptResult { public object FunctionResult; }

    public class UpdateUserTitleDisplayNameRequest { public string DisplayName; }
    public class UpdateUserTitleDisplayNameResult { }
    public class UpdateAvatarUrlRequest { public string ImageUrl; }
    public class EmptyResponse { }

    public class UpdatePlayerStatisticsRequest { public List<StatisticUpdate> Statistics; }
    public class StatisticUpdate { public string StatisticName; public int Value; }
    public class UpdatePlayerStatisticsResult { }

    public class PlayerProfileViewConstraints { public bool ShowAvatarUrl; public bool ShowDisplayName; }
    public class GetLeaderboardRequest { public string StatisticName; public int StartPosition; public int? MaxResultsCount; public PlayerProfileViewConstraints ProfileConstraints; }
    public class GetLeaderboardAroundPlayerRequest { public string StatisticName; public int? MaxResultsCount; public PlayerProfileViewConstraints ProfileConstraints; }
    public class GetLeaderboardResult { public List<PlayerLeaderboardEntry> Leaderboard; public DateTime? NextReset; }
    public class GetLeaderboardAroundPlayerResult { public List<PlayerLeaderboardEntry> Leaderboard; public DateTime? NextReset; }
    public class PlayerLeaderboardEntry { public int Position; public int StatValue; public PlayerProfileModel Profile; }
    public class PlayerProfileModel { public string DisplayName; public string AvatarUrl; }
}
