// Stand-in for the PlayFab server (the game's server): accounts, catalog, inventory, currencies, statistics and data, in memory (optionally in a file).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using PlayFab.ClientModels;

namespace PlayFab.StandIn
{
    public class Account
    {
        public string PlayFabId, CustomId, DisplayName, AvatarUrl;
        public Dictionary<string, int> Currencies = new Dictionary<string, int>();
        public List<Item> Inventory = new List<Item>();
        public Dictionary<string, Stat> Statistics = new Dictionary<string, Stat>();
        public Dictionary<string, string> Data = new Dictionary<string, string>();      // player data (getPlayerData)
        public Dictionary<string, string> Internal = new Dictionary<string, string>();  // server-only records (stats, quests, flags)
        public Dictionary<string, int> Friendships = new Dictionary<string, int>();     // NFT id -> friendship level
        public Dictionary<string, int> WalletCHMB = new Dictionary<string, int>();      // wallet -> CHMB earned with it (AddCH)

        public int Currency(string code) => Currencies.TryGetValue(code, out var v) ? v : 0;
        public int ItemCount(string itemId) => Inventory.Where(i => i.ItemId == itemId).Sum(i => i.RemainingUses ?? 1);
        public int? StatisticValue(string name) => PlayFabServer.CurrentStat(this, name)?.Value;
    }

    public class Item { public string ItemId, ItemInstanceId, ItemClass; public int? RemainingUses; public DateTime? Expires; }
    public class Stat { public int Value; public string Period; public long Seq; }

    public class CatalogEntry
    {
        public string ItemId, ItemClass, DisplayName;
        public Dictionary<string, uint> Prices;
        public int? Uses, Days;                 // consumable usage count; lifetime in days
        public Dictionary<string, int> Bundle;  // item id or currency code -> amount granted instead of the item
        public bool Paid;                       // sold for real money on outside pages: only CreditPaidItem credits it
    }

    public static partial class PlayFabServer
    {
        class State { public List<Account> Accounts = new List<Account>(); public long Counter; }
        class PromoCode { public string Code, Text, Skin; public int Coins; public List<string> Items; }
        class Config
        {
            public Dictionary<string, int> Currencies; public int ContinueCost; public double ShinyChance; public int MaxFriendshipLevel;
            public Dictionary<string, string> Statistics, TitleData; public List<CatalogEntry> Catalog; public List<PromoCode> PromoCodes;
        }

        static readonly object Gate = new object();
        static Config config;
        static State state;
        static Account session;
        static Random rng;

        public static Dictionary<string, string> TitleData;
        public static double ShinyChance;
        /// <summary>
        /// Clock can be replaced, so item expiry and statistic periods follow whatever time it
        /// returns, while PlayFab goes by its own server time.
        /// </summary>
        public static Func<DateTime> Clock;
        public static IReadOnlyList<Account> Accounts => state.Accounts;
        public static IReadOnlyList<CatalogEntry> Catalog => config.Catalog;
        public static Account LoggedIn => session;

        static PlayFabServer() => Start(true);

        static void Start(bool fromFile)
        {
            var asm = typeof(PlayFabServer).Assembly;
            using (var reader = new StreamReader(asm.GetManifestResourceStream(asm.GetManifestResourceNames().First(n => n.EndsWith("standin-data.json")))))
                config = JsonConvert.DeserializeObject<Config>(reader.ReadToEnd());
            TitleData = new Dictionary<string, string>(config.TitleData);
            ShinyChance = config.ShinyChance;
            Clock = () => DateTime.UtcNow;
            // The fixed seed makes new accounts get the same sequence of PlayFab IDs after every
            // start or Reset, while PlayFab's service assigns its own IDs.
            rng = new Random(1);
            session = null;
            string file = Environment.GetEnvironmentVariable("PLAYFAB_STANDIN_FILE");
            state = fromFile && !string.IsNullOrEmpty(file) && File.Exists(file)
                ? JsonConvert.DeserializeObject<State>(File.ReadAllText(file)) : new State();
        }

        public static void Reset() { lock (Gate) { Start(false); Save(); } }

        static void Save()
        {
            string file = Environment.GetEnvironmentVariable("PLAYFAB_STANDIN_FILE");
            if (!string.IsNullOrEmpty(file)) File.WriteAllText(file, JsonConvert.SerializeObject(state, Formatting.Indented));
        }

        public static Account FindByCustomId(string customId) => state.Accounts.FirstOrDefault(a => a.CustomId == customId);
        public static Account FindByPlayFabId(string playFabId) => state.Accounts.FirstOrDefault(a => a.PlayFabId == playFabId);

        // Credits an item bought with real money on an outside page (valley pass, lucky stars, fuel tanks, shiny charm).
        public static void CreditPaidItem(string playFabId, string itemId)
        {
            lock (Gate)
            {
                var account = FindByPlayFabId(playFabId) ?? throw new ArgumentException("no account " + playFabId);
                var item = config.Catalog.FirstOrDefault(c => c.ItemId == itemId && c.Paid) ?? throw new ArgumentException(itemId + " is not a paid item");
                Grant(account, item, 1);
                Save();
            }
        }

        class Failure : Exception { public readonly PlayFabErrorCode Code; public Failure(PlayFabErrorCode code, string message) : base(message) { Code = code; } }
        static Failure Fail(PlayFabErrorCode code, string message) => new Failure(code, message);

        // Answers at once, delivers the result or error on the next frame as the real client does.
        internal static void Call<TReq, TRes>(string api, TReq request, Func<TReq, TRes> op, Action<TRes> ok, Action<PlayFabError> fail)
        {
            TRes result = default;
            PlayFabError error = null;
            lock (Gate)
            {
                try
                {
                    if (request == null) throw Fail(PlayFabErrorCode.InvalidParams, "Request is required");
                    result = op(request);
                    Save();
                }
                catch (Failure f) { error = new PlayFabError { ApiEndpoint = api, Error = f.Code, ErrorMessage = f.Message }; }
            }
            UnityEngine.PlayerLoop.Post(() => { if (error != null) fail?.Invoke(error); else ok?.Invoke(result); });
        }

        static Account Me
        {
            get
            {
                if (session == null) throw Fail(PlayFabErrorCode.NotAuthenticated, "Must be logged in to call this method");
                session.Inventory.RemoveAll(i => i.Expires <= Clock());
                return session;
            }
        }

        static CatalogEntry CatalogItem(string itemId) =>
            config.Catalog.FirstOrDefault(c => c.ItemId == itemId) ?? throw Fail(PlayFabErrorCode.ItemNotFound, "Item not found: " + itemId);

        static void AddCurrency(Account a, string code, int amount) => a.Currencies[code] = a.Currency(code) + amount;

        static void Spend(Account a, string code, int amount)
        {
            if (a.Currency(code) < amount) throw Fail(PlayFabErrorCode.InsufficientFunds, "Insufficient funds: " + amount + " " + code + " needed");
            AddCurrency(a, code, -amount);
        }

        static void Grant(Account a, CatalogEntry c, int qty)
        {
            if (c.Bundle != null)
            {
                foreach (var b in c.Bundle)
                    if (config.Currencies.ContainsKey(b.Key)) AddCurrency(a, b.Key, b.Value * qty);
                    else Grant(a, CatalogItem(b.Key), b.Value * qty);
                return;
            }
            var stack = c.Uses == null ? null : a.Inventory.FirstOrDefault(i => i.ItemId == c.ItemId && i.RemainingUses != null);
            if (stack != null) { stack.RemainingUses += c.Uses * qty; return; }
            for (int n = 0; n < (c.Uses == null ? qty : 1); n++)
                a.Inventory.Add(new Item
                {
                    ItemId = c.ItemId, ItemClass = c.ItemClass, ItemInstanceId = (++state.Counter).ToString("X16"),
                    RemainingUses = c.Uses * qty, Expires = c.Days == null ? (DateTime?)null : Clock().AddDays(c.Days.Value)
                });
        }

        // ---- accounts

        internal static LoginResult LoginWithCustomID(LoginWithCustomIDRequest r)
        {
            if (string.IsNullOrEmpty(r.CustomId)) throw Fail(PlayFabErrorCode.InvalidParams, "CustomId is required");
            var account = FindByCustomId(r.CustomId);
            bool created = account == null;
            if (created)
            {
                if (r.CreateAccount != true) throw Fail(PlayFabErrorCode.AccountNotFound, "User not found");
                string id;
                do id = rng.Next().ToString("X8") + rng.Next().ToString("X8"); while (FindByPlayFabId(id) != null);
                account = new Account { PlayFabId = id, CustomId = r.CustomId, Currencies = new Dictionary<string, int>(config.Currencies) };
                state.Accounts.Add(account);
            }
            session = account;
            // Only PlayFabId and NewlyCreated are filled in; PlayFab's LoginResult also carries a
            // session ticket and other login data, which stay unset here.
            return new LoginResult { PlayFabId = account.PlayFabId, NewlyCreated = created };
        }

        internal static LinkCustomIDResult LinkCustomID(LinkCustomIDRequest r)
        {
            var me = Me;
            if (string.IsNullOrEmpty(r.CustomId)) throw Fail(PlayFabErrorCode.InvalidParams, "CustomId is required");
            var other = FindByCustomId(r.CustomId);
            if (other != null && other != me)
            {
                if (r.ForceLink != true) throw Fail(PlayFabErrorCode.LinkedAccountAlreadyClaimed, "This custom ID is already linked to another account");
                other.CustomId = null;
            }
            if (me.CustomId != null && me.CustomId != r.CustomId) throw Fail(PlayFabErrorCode.AccountAlreadyLinked, "This account is already linked to a custom ID");
            me.CustomId = r.CustomId;
            return new LinkCustomIDResult();
        }

        internal static UnlinkCustomIDResult UnlinkCustomID(UnlinkCustomIDRequest r)
        {
            var me = Me;
            if (me.CustomId == null || (r.CustomId != null && r.CustomId != me.CustomId)) throw Fail(PlayFabErrorCode.AccountNotLinked, "This account is not linked to that custom ID");
            me.CustomId = null;
            return new UnlinkCustomIDResult();
        }

        internal static UpdateUserTitleDisplayNameResult UpdateUserTitleDisplayName(UpdateUserTitleDisplayNameRequest r)
        {
            var me = Me;
            string name = r.DisplayName ?? "";
            if (name.Length < 3 || name.Length > 25) throw Fail(PlayFabErrorCode.InvalidParams, "DisplayName must be between 3 and 25 characters");
            if (state.Accounts.Any(a => a != me && string.Equals(a.DisplayName, name, StringComparison.OrdinalIgnoreCase)))
                throw Fail(PlayFabErrorCode.NameNotAvailable, "Name not available");
            me.DisplayName = name;
            // Returns an empty result, unlike PlayFab, whose result gives back the display name
            // that was set.
            return new UpdateUserTitleDisplayNameResult();
        }

        internal static EmptyResponse UpdateAvatarUrl(UpdateAvatarUrlRequest r) { Me.AvatarUrl = r.ImageUrl; return new EmptyResponse(); }

        // ---- catalog and inventory

        internal static GetCatalogItemsResult GetCatalogItems(GetCatalogItemsRequest r) => new GetCatalogItemsResult
        {
            Catalog = config.Catalog.Select(c => new CatalogItem
            {
                ItemId = c.ItemId, ItemClass = c.ItemClass, DisplayName = c.DisplayName,
                VirtualCurrencyPrices = new Dictionary<string, uint>(c.Prices ?? new Dictionary<string, uint>()),
                Consumable = new CatalogItemConsumableInfo { UsageCount = (uint?)c.Uses, UsagePeriod = (uint?)(c.Days * 86400) }
            }).ToList()
        };

        internal static GetUserInventoryResult GetUserInventory(GetUserInventoryRequest r)
        {
            var me = Me;
            return new GetUserInventoryResult
            {
                Inventory = me.Inventory.Select(i => new ItemInstance { ItemId = i.ItemId, ItemInstanceId = i.ItemInstanceId, ItemClass = i.ItemClass, RemainingUses = i.RemainingUses }).ToList(),
                VirtualCurrency = config.Currencies.Keys.Union(me.Currencies.Keys).ToDictionary(k => k, me.Currency)
            };
        }

        internal static PurchaseItemResult PurchaseItem(PurchaseItemRequest r)
        {
            var me = Me;
            var item = CatalogItem(r.ItemId);
            if (r.VirtualCurrency == null || item.Prices == null || !item.Prices.TryGetValue(r.VirtualCurrency, out uint price))
                throw Fail(PlayFabErrorCode.WrongVirtualCurrency, r.ItemId + " is not sold for " + r.VirtualCurrency);
            if (r.Price != price) throw Fail(PlayFabErrorCode.WrongPrice, r.ItemId + " costs " + price + " " + r.VirtualCurrency);
            Spend(me, r.VirtualCurrency, (int)price);
            Grant(me, item, 1);
            // The result is empty, while PlayFab's PurchaseItemResult lists the granted item
            // instances.
            return new PurchaseItemResult();
        }

        internal static ConsumeItemResult ConsumeItem(ConsumeItemRequest r)
        {
            var me = Me;
            var item = me.Inventory.FirstOrDefault(i => i.ItemInstanceId == r.ItemInstanceId)
                ?? throw Fail(PlayFabErrorCode.ItemNotFound, "Item instance not found: " + r.ItemInstanceId);
            if (r.ConsumeCount < 1) throw Fail(PlayFabErrorCode.InvalidParams, "ConsumeCount must be at least 1");
            if (item.RemainingUses == null || item.RemainingUses < r.ConsumeCount) throw Fail(PlayFabErrorCode.NoRemainingUses, "Not enough remaining uses");
            item.RemainingUses -= r.ConsumeCount;
            if (item.RemainingUses == 0) me.Inventory.Remove(item);
            // Returns an empty result, unlike PlayFab, which reports the instance id and its
            // remaining uses.
            return new ConsumeItemResult();
        }

        // ---- statistics and leaderboards (listed statistics keep the highest value and reset weekly/monthly)

        static string ResetOf(string name) => config.Statistics.TryGetValue(name, out var reset) ? reset : null;

        static DateTime WeekStart(DateTime now) => now.Date.AddDays(-(((int)now.DayOfWeek + 6) % 7));

        static string Period(string name) => ResetOf(name) switch
        {
            "Week" => WeekStart(Clock()).ToString("yyyy-MM-dd"),
            "Month" => Clock().ToString("yyyy-MM"),
            _ => ""
        };

        static DateTime? NextReset(string name)
        {
            var now = Clock();
            return ResetOf(name) switch
            {
                "Week" => DateTime.SpecifyKind(WeekStart(now).AddDays(7), DateTimeKind.Utc),
                "Month" => new DateTime(now.Year, now.Month, 1, 0, 0, 0, DateTimeKind.Utc).AddMonths(1),
                _ => (DateTime?)null
            };
        }

        internal static Stat CurrentStat(Account a, string name) =>
            a.Statistics.TryGetValue(name, out var s) && s.Period == Period(name) ? s : null;

        internal static UpdatePlayerStatisticsResult UpdatePlayerStatistics(UpdatePlayerStatisticsRequest r)
        {
            var me = Me;
            if (r.Statistics == null || r.Statistics.Any(u => string.IsNullOrEmpty(u?.StatisticName))) throw Fail(PlayFabErrorCode.InvalidParams, "StatisticName is required");
            foreach (var u in r.Statistics)
            {
                var current = CurrentStat(me, u.StatisticName);
                int value = current != null && ResetOf(u.StatisticName) != null ? Math.Max(current.Value, u.Value) : u.Value;
                if (current == null || current.Value != value)
                    me.Statistics[u.StatisticName] = new Stat { Value = value, Period = Period(u.StatisticName), Seq = ++state.Counter };
            }
            return new UpdatePlayerStatisticsResult();
        }

        static List<(Account account, int value)> Ranking(string name) => state.Accounts
            .Select(a => (account: a, stat: CurrentStat(a, name))).Where(x => x.stat != null)
            .OrderByDescending(x => x.stat.Value).ThenBy(x => x.stat.Seq).Select(x => (x.account, x.stat.Value)).ToList();

        static List<PlayerLeaderboardEntry> Entries(List<(Account account, int value)> rank, int start, int count, PlayerProfileViewConstraints show) =>
            rank.Skip(start).Take(count).Select((x, i) => new PlayerLeaderboardEntry
            {
                Position = start + i, StatValue = x.value,
                Profile = new PlayerProfileModel
                {
                    DisplayName = show?.ShowDisplayName == true ? x.account.DisplayName : null,
                    AvatarUrl = show?.ShowAvatarUrl == true ? x.account.AvatarUrl : null
                }
            }).ToList();

        internal static GetLeaderboardResult GetLeaderboard(GetLeaderboardRequest r)
        {
            _ = Me;
            if (string.IsNullOrEmpty(r.StatisticName)) throw Fail(PlayFabErrorCode.InvalidParams, "StatisticName is required");
            return new GetLeaderboardResult
            {
                Leaderboard = Entries(Ranking(r.StatisticName), Math.Max(0, r.StartPosition), Math.Clamp(r.MaxResultsCount ?? 10, 1, 100), r.ProfileConstraints),
                NextReset = NextReset(r.StatisticName)
            };
        }

        internal static GetLeaderboardAroundPlayerResult GetLeaderboardAroundPlayer(GetLeaderboardAroundPlayerRequest r)
        {
            var me = Me;
            if (string.IsNullOrEmpty(r.StatisticName)) throw Fail(PlayFabErrorCode.InvalidParams, "StatisticName is required");
            var rank = Ranking(r.StatisticName);
            int index = rank.FindIndex(x => x.account == me);
            if (index < 0) { rank.Add((me, 0)); index = rank.Count - 1; }
            int count = Math.Clamp(r.MaxResultsCount ?? 10, 1, 100);
            int start = Math.Max(0, Math.Min(index - (count - 1) / 2, rank.Count - count));
            return new GetLeaderboardAroundPlayerResult { Leaderboard = Entries(rank, start, count, r.ProfileConstraints), NextReset = NextReset(r.StatisticName) };
        }
    }
}
