/*
 * Holds the game's tuning values and the store catalogue as process-wide singletons. GameSettings
 * answers rule questions (free continue, free UFO, locked themes, level and energy curves) by
 * reading PlayerData.Instance at call time, so its answers follow the player's current data.
 * PlatformSettings builds its purchase list once, in its private constructor. Its theme entries
 * come from GameSettings.themes, so adding a theme there also adds that theme's two store entries.
 * DebugSettings carries a single debug flag.
 */
using System;
using System.Collections.Generic;

public class GameSettings {
    public static GameSettings Instance { get; } = new GameSettings();

    /// <summary>
    /// Theme codes. GetLockedTheme filters this list, and PlatformSettings turns each code into a
    /// theme_X and a theme_X_sale product.
    /// </summary>
    public static List<string> themes = new List<string> { "US", "CN", "JP", "EG" };

    public int i_levels = 16;
    public int i_cost_remove = 100;
    public int i_cost_remove2 = 150;
    public int i_cost_rewind = 50;
    public int i_cost_upgrade = 200;
    public int i_cost_shuffle = 100;
    public int i_cost_theme = 1000;
    public int i_adsReward = 500;
    public int i_dailyReward = 100;
    public int i_ufoGemReward_noAds = 20;
    public int i_headstart_dc_min = 10;
    public int i_headstart_trialTheme_hr = 24;

    [Serializable]
    public class Config {
        public int i_rec_doubleGem = 3;
        public int i_rec_headstartBuilding = 3;
        public int i_rec_bundle1 = 5;
        public int i_rec_freeItem = 5;
    }
    public Config config = new Config();

    /// <summary>
    /// Continuing costs no ad once no-ads has been bought.
    /// </summary>
    public bool FreeContinue() {
        return PlayerData.Instance.b_noAD;
    }

    /// <summary>
    /// The very first UFO is free; an ad wheel is also free once no-ads has been bought.
    /// </summary>
    public bool FreeUFO(bool _ad) {
        // The first clause is true while b_ufoOnce is still false, whatever _ad is. After that,
        // only ad-wheel requests made with no-ads bought are free.
        return !PlayerData.Instance.b_ufoOnce || (_ad && PlayerData.Instance.b_noAD);
    }

    public bool IsUnlockedAllTheme() {
        // Runs the full filter on every call. It is also true when themes is empty.
        return GetLockedTheme().Count == 0;
    }

    public List<string> GetLockedTheme() {
        // FindAll returns a new list in the order of themes, holding only codes PlayerData does
        // not report as unlocked.
        return themes.FindAll(x => !PlayerData.Instance.IsThemeUnlocked(x));
    }

    public int GetMaxMPLvl() {
        return 30;
    }

    public float GetMPExpForLvlUp(int _lvl) {
        // Linear curve: GetMPExpForLvlUp(3) returns 300 and level 4 returns 400.
        return 100f * _lvl;
    }

    public int GetMaxCharEnergy() {
        return 5;
    }

    public int GetCharMaxLvl() {
        return 10;
    }

    public float GetCharExpForLvlUp(string _ID, int _lvl) {
        // Every ID gets the same linear curve here, so level 4 returns 200 whatever _ID is.
        return 50f * _lvl;
    }

    public int GetCharEnergyRefreshTime() {
        return 600;
    }
}

/// <summary>
/// The build's platform values and its purchase list; "16" is no-ads, "ufo_iap1" the UFO's
/// coinPack2 at half price.
/// </summary>
public class PlatformSettings {
    public static PlatformSettings currentPlatform { get; } = new PlatformSettings();

    public string version = "1.0.0";
    public string bundleID = "com.ixnonia.merge";

    public List<InAppPurchaseInfo> l_purchases = new List<InAppPurchaseInfo>();

    PlatformSettings() {
        int[] gems = { 600, 3300, 7000, 15000 };
        // Builds coinPack1 to coinPack4 with 600, 3300, 7000 and 15000 gems; the product number is
        // the loop index plus one.
        for (int i = 0; i < gems.Length; i++) Add("coinPack" + (i + 1), gems[i]);
        Add("16", 0);
        Add("ufo_iap1", gems[1], 0.5f);
        // These entries carry amount 0, because what they give is applied by GameUtils.Grant
        // rather than read from this list.
        foreach (string s in new[] { "bundle_newbie", "bundle_daily", "bundle_monthly", "bundle_theme_all", "bundle1", "bundle2", "bundle3", "doubleGem", "headstartBuilding", "freeItemFiveTimes", "freeItemTwoTimesSale", "freeItemTwoTimesUpgradeSale" }) Add(s, 0);
        foreach (string t in GameSettings.themes) {
            Add("theme_" + t, 0);
            Add("theme_" + t + "_sale", 0);
        }
    }

    void Add(string _id, int _amount, float _percentOff = 0f) {
        // ID and productIdentifier get the same string, so a lookup by either finds the same
        // entry.
        l_purchases.Add(new InAppPurchaseInfo { ID = _id, productIdentifier = _id, amount = _amount, f_percent_off = _percentOff });
    }

    public InAppPurchaseInfo getInAppPurchaseInfoByID(string _id) {
        // Linear search that returns the first entry with that ID, or the type's default value
        // when none matches.
        return l_purchases.Find(x => x.ID == _id);
    }
}

public class DebugSettings {
    public static DebugSettings Instance { get; } = new DebugSettings();
    public bool b_alwaysContinue;
}
