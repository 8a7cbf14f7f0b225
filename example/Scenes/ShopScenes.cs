// The shop's scenes, built in code as the missing scene files would hold them (see Scenes.cs): the skins shop and the
// player's skins, the lucky-star packs, the chests and items shops and the chest opening, each run by its ShopManager.
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using static Example.Kit;

namespace Example
{
    public static partial class Scenes
    {
        static void RegisterShop()
        {
            SceneManager.RegisterScene("Shop", () => SkinShop(true));
            SceneManager.RegisterScene("MySkins", () => SkinShop(false));
            SceneManager.RegisterScene("ShopCoins", () => Pages(("Coins10k", "10000luckystars"), ("Coins50k", "50000luckystars"), ("Coins250k", "250000luckystars"), ("Coins500k", "500000luckystars")));
            SceneManager.RegisterScene("ShopChests", ShopChests);
            SceneManager.RegisterScene("ShopItems", () => Pages(("ShieldItem", "shield"), ("MagnetItem", "magnet"), ("ShinyCharmItem", "shiny-charm"),
                ("SilverTankItem", "silver_fuel_tank"), ("GoldTankItem", "gold_fuel_tank")));
            SceneManager.RegisterScene("OpenChest", OpenChest);
        }

        // The pages' scroll snap (ShopManager's SkinScroller; its pages are the children of Content).
        static readonly string[] scroller = { "SkinScroller:ScrollRect,HorizontalScrollSnap", "SkinScroller/Content" };
        static readonly string[] purchase = { "PurchaseButton:Image,Button", "PurchaseButton/Price:Text", "PurchaseButton/Icon:Image" };

        // What every shop scene holds: a meta screen's canvas, camera and top bar (MetaScenes.cs) with the page heading and the
        // pages' scroller, the slime manager and the ShopManager.
        static GameObject ShopScene(params object[] specs)
        {
            var ui = Meta("SkinHeading:Text", scroller, S(specs));
            SlimeManager();
            Set(Root("ShopManager:ShopManager"), ":ShopManager", "Loot", Loot, "RarityBadges", Sprites(5), "Sparkles", Prefabs.Particles("ShopSparkles"),
                "Confetti", Enumerable.Range(0, 5).Select(i => Prefabs.Particles("ChestConfetti" + i)).ToArray(), "SpriteMaterial", new Material(Shader.Find("Sprites/Default")));
            return ui;
        }

        // Shop and MySkins: the skin pages are added by ShopManager; the buy/equip button, the shiny buttons and, in the shop,
        // the buttons shown instead of a price for skins got otherwise.
        static void SkinShop(bool shop) => ShopScene("SkinDetails", purchase, "PurchaseButton/Tick:Image -", "PurchaseButton/Play:Text -", Buttons("SparklyButton", "NoSparklyButton"),
            shop ? S(Buttons("MySkinsButton", "FoundInChestsButton", "QuestSkinsButton", "GalacticPass", "InstagramButton", "InviteButton"), Button("VideoSkinButton", "Price:Text")) : new string[0]);

        // ShopCoins and ShopItems: one page per pack or item (its _Data ID), with what ShopManager shows for the page selected.
        static GameObject Pages(params (string name, string id)[] pages)
        {
            var ui = ShopScene(purchase, Button("WatchAdButton"), "WatchAdButton -", "SkinSubHeading:Text", "QtyOwned:Text -", "CHMBQtyOwned:Text -", "RarityGlow:Light",
                "CHMBPurchaseButton:Image,Button -", "CHMBPurchaseButton/Price:Text", "CHMBPurchaseButton/Loading:Image -", Button("DisabledButton"), "DisabledButton -",
                pages.SelectMany(p => new[] { "SkinScroller/Content/" + p.name + ":Image,Button,_Data", "SkinScroller/Content/" + p.name + "/ItemImage:Image" }).ToArray());
            foreach (var p in pages) Set(ui, p.name + ":_Data", "ID", p.id);
            return ui;
        }

        // ShopChests: the owned chests (opened with OpenChestButton), one chest and ten chests; a tap on a chest bounces it.
        static void ShopChests()
        {
            var ui = Pages(("OwnedChests", "chest"), ("OneChest", "chest"), ("TenChests", "10-chests"));
            Build(ui, "OpenChestButton:Image,Button", "OpenChestButton/standardText:Text", "OpenChestButton/videoCont", "OpenChestButton/Loading:Image -");
            Get(ui, "QtyOwned").SetActive(true);
            Click(ui, Object.FindObjectOfType<ShopManager>(), "OwnedChests", "ChestSlimeBounce", "OneChest", "ChestSlimeBounce", "TenChests", "ChestSlimeBounce");
        }

        // OpenChest: the strip of loot ShopManager fills and rolls, the prize's glow and heading, its claim buttons, the hidden
        // purchase buttons that ShopManager.UpdateFuelTankButtons (run on each inventory update) finds when a jelly tank
        // passes, and the coin counts (no top buttons: UIManager wires no settings here).
        static void OpenChest()
        {
            var ui = ShopScene("Backgrounds:Image", "ChestGlow:Image", "ChestImage:Image", "RadialSunburst:Image -", "WhiteFadeOut:Image -", "RarityGlow:Light", "DoubleItContainer -",
                Buttons("DoubleItContainer/ClaimButton2", "DoubleItContainer/DoubleItButton", "ClaimButton", "BackToChestsButton"), "ClaimButton -", "BackToChestsButton -",
                purchase, "PurchaseButton -", "CHMBPurchaseButton:Image,Button -", Button("DisabledButton"), "DisabledButton -");
            Get(ui, "TopButtons").SetActive(false);
            Set(ui, "SkinScroller:RectTransform", "sizeDelta", new Vector2(720f, 720f));
        }

        // The chest's loot (ShopManager.Loot): _Data holds the ID, the weight (Percent) and the display name and rarity (OtherData);
        // a skin prize holds the skin itself, any other prize its image in "SkinContainer".
        static readonly (string id, string name, string rarity, int percent)[] loot = { ("small-coins", "Lucky Stars", "common", 28), ("medium-coins", "Lucky Stars", "rare", 14),
            ("large-coins", "Lucky Stars", "legendary", 3), ("shield", "Shield", "common", 15), ("magnet", "Magnet", "common", 15), ("chest", "Chest", "rare", 8),
            ("silver_fuel_tank", "Silver Jelly Tank", "epic", 4), ("gold_fuel_tank", "Gold Jelly Tank", "legendary", 2), ("ghost", "???", "chest-prize", 3),
            ("skull", "???", "chest-prize", 3), ("corrupt", "Corrupt Slime", "bad", 5) };
        static GameObject[] Loot => loot.Select(l =>
        {
            bool skin = l.rarity == "chest-prize";
            var p = Prefab("Loot-" + l.id + ":RectTransform,_Data", skin ? new string[0] : new[] { "SkinContainer:Image", "SkinContainer/ItemImage:Image" });
            Fields(p.GetComponent<_Data>(), "ID", l.id, "Percent", (float)l.percent, "OtherData", new[] { l.name, l.rarity });
            if (skin && p.transform.childCount == 0) Object.Instantiate(Prefabs.Skins.First(s => s.GetComponent<Player>().ItemID == l.id), p.transform);
            return p;
        }).ToArray();
    }
}
