// Stand-in for the PlayFab server's CloudScript (the game's server): each function the game calls, done plainly on the stand-in state.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;
using PlayFab.ClientModels;
using PlayFab.Json;

namespace PlayFab.StandIn
{
    public static partial class PlayFabServer
    {
        static readonly Dictionary<string, Func<Account, JObject, object>> Functions = new Dictionary<string, Func<Account, JObject, object>>
        {
            ["getTitleData"] = (me, p) => new { Data = TitleData },
            ["getPlayerData"] = (me, p) => new { Data = me.Data.ToDictionary(x => x.Key, x => new { x.Value }) },
            ["getStatsAndQuestData"] = (me, p) => new
            {
                starter = Get(me.Data, "starter"), stats = Get(me.Internal, "stats"),
                completedQuests = Get(me.Internal, "completedQuests"), claimedQuests = Get(me.Internal, "claimedQuests")
            },
            // the starter is the player's first skin: saved and owned (a skin is owned through the inventory)
            ["saveStarter"] = (me, p) =>
            {
                string starter = me.Data["starter"] = Required(p, "starter");
                if (me.ItemCount(starter) == 0) Grant(me, CatalogItem(starter), 1);
                return new { starter };
            },
            ["updateXPandLevel"] = (me, p) =>
            {
                if (p["XP"] != null) me.Data["playerXP"] = Int(p, "XP").ToString(CultureInfo.InvariantCulture);
                if (p["Level"] != null) me.Data["playerLevel"] = Int(p, "Level").ToString(CultureInfo.InvariantCulture);
                return new { playerXP = Get(me.Data, "playerXP"), playerLevel = Get(me.Data, "playerLevel") };
            },
            ["createUsername"] = CreateUsername,
            ["shinySkin"] = ShinySkin,

            // currencies: SC (lucky stars, coins) and CH (CHMB)
            ["collectCoins"] = (me, p) =>
            {
                int coins = Int(p, "CoinAmount"), chmb = Int(p, "CHMBAmount");
                if (coins < 0 || chmb < 0) return new { success = false };
                AddCurrency(me, "SC", coins);
                AddCurrency(me, "CH", chmb);
                return new { success = true };
            },
            ["cloudGameOver"] = (me, p) =>
            {
                AddCurrency(me, "SC", NotNegative(p, "coins"));
                AddCurrency(me, "CH", NotNegative(p, "chmb"));
                var stats = Split(Get(me.Internal, "stats")).Select(s => s.Split('|')).ToDictionary(s => s[0], s => s[1]);
                foreach (var s in Split(Str(p, "AkJzTkKaStats")).Select(s => s.Split('|')))
                    if (s.Length == 2 && int.TryParse(s[1], out _)) stats[s[0]] = s[1];
                me.Internal["stats"] = string.Join(",", stats.Select(s => s.Key + "|" + s.Value));
                return new { success = true };
            },
            ["continueForCoins"] = (me, p) => { Spend(me, "SC", config.ContinueCost); return new { success = true }; },
            ["grantCurrency"] = (me, p) =>
            {
                int amount = Int(p, "purchasedAmount");
                if (amount < 1) throw Fail(PlayFabErrorCode.InvalidParams, "purchasedAmount must be positive");
                AddCurrency(me, "SC", amount);
                return new { SC = me.Currency("SC") };
            },
            ["grantCoins"] = (me, p) => throw Fail(PlayFabErrorCode.NotAuthorized,
                "coin bundles are paid for on outside pages; the stand-in credits none (PlayFabServer.CreditPaidItem)"),
            // the CHMB earned with a linked wallet, kept per wallet on the account; the run's CHMB reach CH once, through cloudGameOver
            ["AddCH"] = (me, p) =>
            {
                string id = Str(p, "PlayerId"), wallet = Str(p, "Wallet") ?? "";
                var target = string.IsNullOrEmpty(id) ? me : FindByPlayFabId(id) ?? throw Fail(PlayFabErrorCode.AccountNotFound, "User not found");
                if (wallet != "") target.Internal["wallet"] = wallet;
                target.WalletCHMB[wallet] = target.WalletCHMB.GetValueOrDefault(wallet) + NotNegative(p, "Amount");
                return new { Wallet = wallet, CH = target.WalletCHMB[wallet] };
            },
            ["grantItem"] = (me, p) =>
            {
                var item = CatalogItem(Str(p, "purchasedItemID"));
                // Rewards give what is also sold for coins; what is sold only for real money comes only with its payment.
                if (item.Paid && item.Prices == null) throw Fail(PlayFabErrorCode.NotAuthorized,
                    item.ItemId + " is paid for on outside pages; the stand-in credits it only through PlayFabServer.CreditPaidItem");
                int qty = Math.Max(1, Int(p, "itemQty"));
                Grant(me, item, qty);
                return new { item.ItemId, qty };
            },
            ["galacticPassDailyRewards"] = (me, p) =>
            {
                string today = Clock().ToString("yyyy-MM-dd");
                bool grant = me.Inventory.Any(i => i.ItemClass == "valley-pass") && Get(me.Internal, "gpLastDaily") != today;
                int coins = grant ? int.Parse(TitleData["gpDailyCoins"]) : 0, xp = grant ? int.Parse(TitleData["gpDailyXP"]) : 0;
                if (grant) { me.Internal["gpLastDaily"] = today; AddCurrency(me, "SC", coins); }
                return new { grantRewards = grant ? "true" : "false", coinAmount = coins, xpAmount = xp };
            },
            ["cloudPromoCode"] = RedeemPromoCode,

            // first-play gifts: "has received" asks, "received" records
            ["hasReceivedFreeChest"] = (me, p) => new { status = Get(me.Internal, "receivedFreeChest") == "true" ? "true" : "false" },
            ["hasReceivedFreeCoins"] = (me, p) => new { status = Get(me.Internal, "receivedFreeCoins") == "true" ? "true" : "false" },
            ["receivedFreeChest"] = (me, p) => new { status = me.Internal["receivedFreeChest"] = "true" },
            ["receivedFreeCoins"] = (me, p) => new { status = me.Internal["receivedFreeCoins"] = "true" },

            ["cloudQuests"] = (me, p) => new
            {
                completedQuests = Merge(me, "completedQuests", Str(p, "COMPQUESTS")),
                claimedQuests = Merge(me, "claimedQuests", Str(p, "CLAIMQUEST"))
            },
            ["cloudResetScoresAndStats"] = (me, p) => { me.Statistics.Clear(); me.Internal.Remove("stats"); return new { success = true }; },
            ["updatePlayerWallet"] = (me, p) => new { wallet = me.Internal["wallet"] = Required(p, "ExternalWallet") },

            // NFT friendships: a linked NFT gains one level on each day with recorded activity
            ["recordPlayerActivity"] = (me, p) =>
            {
                string today = Clock().ToString("yyyy-MM-dd");
                if (me.Internal.TryGetValue("linkedNft", out var nft) && Get(me.Internal, "friendshipDay") != today)
                {
                    me.Friendships[nft] = Math.Min(config.MaxFriendshipLevel, me.Friendships.GetValueOrDefault(nft) + 1);
                    me.Internal["friendshipDay"] = today;
                }
                return new { lastActivity = me.Internal["lastActivity"] = Clock().ToString("o") };
            },
            ["initializeNFTFriendship"] = (me, p) =>
            {
                string id = Required(p, "id");
                if (!me.Friendships.ContainsKey(id)) me.Friendships[id] = 0;
                me.Internal["linkedNft"] = id;
                return Friendships(me);
            },
            ["getPlayerNFTFriendships"] = (me, p) => Friendships(me),
            ["unlinkFriendship"] = (me, p) => { me.Internal.Remove("linkedNft"); return Friendships(me); },
        };

        internal static ExecuteCloudScriptResult ExecuteCloudScript(ExecuteCloudScriptRequest r)
        {
            var me = Me;
            if (r.FunctionName == null || !Functions.TryGetValue(r.FunctionName, out var function))
                throw Fail(PlayFabErrorCode.CloudScriptNotFound, "No function named " + r.FunctionName + " was found to execute");
            var p = r.FunctionParameter == null ? new JObject() : JObject.FromObject(r.FunctionParameter);
            object result;
            try { result = function(me, p); }
            catch (Exception e) when (!(e is Failure)) { throw Fail(PlayFabErrorCode.CloudScriptAPIRequestError, r.FunctionName + ": " + e.Message); }
            return new ExecuteCloudScriptResult { FunctionResult = FromJson(JToken.FromObject(result)) };
        }

        // As the real client parses it: objects become JsonObject, integers long.
        static object FromJson(JToken t)
        {
            switch (t)
            {
                case JObject o:
                    var json = new JsonObject();
                    foreach (var x in o.Properties()) json[x.Name] = FromJson(x.Value);
                    return json;
                case JArray a: return a.Select(FromJson).ToList();
                case JValue v: return v.Type == JTokenType.Integer ? Convert.ToInt64(v.Value) : v.Value;
                default: return null;
            }
        }

        static string Str(JObject p, string key) => (string)p[key];
        static int Int(JObject p, string key) => (int)Math.Round((double?)p[key] ?? 0);
        static bool Bool(JObject p, string key) => (bool?)p[key] ?? false;
        static string Get(Dictionary<string, string> d, string key) => d.TryGetValue(key, out var v) ? v : "";
        static IEnumerable<string> Split(string list) => (list ?? "").Split(',').Where(s => s != "");

        static string Required(JObject p, string key)
        {
            string value = Str(p, key);
            return string.IsNullOrEmpty(value) ? throw Fail(PlayFabErrorCode.InvalidParams, key + " is required") : value;
        }

        static int NotNegative(JObject p, string key)
        {
            int value = Int(p, key);
            return value < 0 ? throw Fail(PlayFabErrorCode.InvalidParams, key + " must not be negative") : value;
        }

        static string Merge(Account a, string key, string add) => a.Internal[key] = string.Join(",", Split(Get(a.Internal, key)).Union(Split(add)));

        static object Friendships(Account a) => new { friendships = a.Friendships.ToDictionary(x => x.Key, x => new { friendshipLevel = x.Value }) };

        // code "#NNNN" for a free name, "-1" when another player has the name, "error" for an empty or too long name.
        static object CreateUsername(Account me, JObject p)
        {
            string name = (Str(p, "username") ?? "").Trim();
            if (name.Length == 0 || name.Length > 20 || name.Contains('#')) return new { code = "error" };
            if (state.Accounts.Any(a => a != me && string.Equals(Get(a.Data, "_username"), name, StringComparison.OrdinalIgnoreCase)))
                return new { code = "-1" };
            string code;
            do code = "#" + rng.Next(1000, 10000); while (state.Accounts.Any(a => a != me && a.DisplayName == name + code));
            me.Data["_username"] = name;
            me.Data["_username-code"] = code;
            if (!Bool(p, "initialRandName")) me.Data["_username-changed"] = "true";
            return new { code };
        }

        // shinySkins holds "skin|retries|won" entries. The first spin of a skin is free, each retry costs
        // shinyRetryBaseCost * 2^retries lucky stars; a shiny charm always wins.
        static object ShinySkin(Account me, JObject p)
        {
            string skin = Required(p, "SkinName");
            bool charm = Bool(p, "shinyCharm");
            var entries = Split(Get(me.Data, "shinySkins")).Select(e => e.Split('|')).Where(e => e.Length == 3).ToList();
            var entry = entries.FirstOrDefault(e => e[0] == skin);
            if (entry == null) entries.Add(entry = new[] { skin, "0", "false" });
            else if (entry[2] != "true" && !charm)
            {
                int retries = int.Parse(entry[1]);
                Spend(me, "SC", int.Parse(TitleData["shinyRetryBaseCost"]) << retries);
                entry[1] = (retries + 1).ToString(CultureInfo.InvariantCulture);
            }
            if (entry[2] != "true") entry[2] = charm || rng.NextDouble() < ShinyChance ? "true" : "false";
            string data = me.Data["shinySkins"] = string.Join(",", entries.Select(e => string.Join("|", e)));
            return new { GrantShiny = entry[2], NewShinyData = data };
        }

        // Codes from the stand-in data, each usable once per player.
        static object RedeemPromoCode(Account me, JObject p)
        {
            string tried = (Str(p, "triedCode") ?? "").Trim();
            var code = config.PromoCodes.FirstOrDefault(c => string.Equals(c.Code, tried, StringComparison.OrdinalIgnoreCase));
            var used = Split(Get(me.Internal, "usedPromoCodes")).ToList();
            if (code == null || used.Contains(code.Code)) return new { codeResult = "error", skinID = "null" };
            var items = (code.Items ?? new List<string>()).Append(code.Skin).Where(id => id != null).Select(CatalogItem).ToList();
            me.Internal["usedPromoCodes"] = string.Join(",", used.Append(code.Code));
            AddCurrency(me, "SC", code.Coins);
            foreach (var item in items) Grant(me, item, 1);
            return new { codeResult = code.Text, skinID = code.Skin ?? "null" };
        }
    }
}
