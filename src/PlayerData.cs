/*
 * Holds the player's whole save state as one JSON-serialized object, along with the rules that
 * change it. That state covers per-theme highest levels, theme unlocks, multiplayer level and
 * experience, owned characters and skins, ad counters, merge counts, bundle and IAP entitlements,
 * and offer seeds. The live object is reached through the static Instance, which reads it from
 * PlayerDataController. The static Save, SaveAndWrite and Write route persistence through that
 * controller unless d_disableSave is set. Default builds a fresh object and Validate repairs
 * whichever object was loaded. Seen-building flags and the quality setting are kept in PlayerPrefs
 * instead, with static or private caches in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using CN_PB;

[Serializable()]
public class PlayerData
{
    /// <summary>
    /// Static event raised by SetCurrentHighestLevel, only when a theme's stored level goes above
    /// both 2 and its previous value.
    /// </summary>
    public static Action OnNewHighestLevel;
    
    //Headstart
    [JsonProperty("iuc")]
    public int i_ufo_clicked;
    [JsonProperty("icu")]
    public int i_cont_used;
    [JsonProperty("fgt")]
    public float f_game_time;
    [JsonProperty("ih")]
    public int i_headstart;
    [JsonProperty("ihb")]
    public int i_headstart_b;
    [JsonProperty("ihd")]
    public int i_headstart_dc;
    [JsonProperty("iiu")]
    public int i_item_used;
    
    /// <summary>
    /// Bought extra uses per item type; addExtraFreeItems raises all four by the same amount.
    /// </summary>
    public int i_remove_extra;
    public int i_rewind_extra;
    public int i_remove2_extra;
    public int i_upgrade_extra;

    /// <summary>
    /// Counters of free uses taken, kept apart from the bought extras above.
    /// </summary>
    public int i_used_remove_free_perDay;
    public int i_used_remove2_free_perDay;
    public int i_used_upgrade_free_perDay;
    public int i_used_rewind_free_perDay;

    /// <summary>
    /// Initializers are the values a new save starts with, and also what deserialization leaves for
    /// keys missing from an older save.
    /// </summary>
    public int i_coins = 1000;
    /// <summary>
    /// Level 2 is the baseline: GetCurrentHighestLevel returns 2 for an unknown theme, and
    /// HasSeenBuilding treats levels up to 2 as seen.
    /// </summary>
    public int i_hLevel = 2;
    public List<ThemeData> l_theme = new List<ThemeData>();
    public bool b_notif = true;
    public string s_lang = string.Empty;
    public string s_version = string.Empty;
    public bool b_noAD = false;
    public int i_hScore = 0;
    /// <summary>
    /// Default overrides this per platform, so the initializer only matters for objects built some
    /// other way.
    /// </summary>
    public float f_sen = 0.3f;
    public string s_theme = "US";
    public bool b_multiTheme = true;
    public List<string> l_purchasedThemes = new List<string>();
    public bool b_allTheme = false;
    public bool b_showedTutorial;
    
    public double d_dailyReward;
    public int i_completedGames = 0;
    public int i_completedGamesThisVersion = 0;

    public int i_watchedAds = 0;

    /// <summary>
    /// Unix timestamp set by PlayerDataController.Awake when a save is first created; used as the
    /// lower bound for the bundle dates below.
    /// </summary>
    public double d_creationTime;
    public bool b_askedRating;
    public double d_askForRatingTime;
    public bool b_ratingLater;
    public int i_surv_rm_stone;
    public int i_surv_rm_building;
    public double d_doubleCoin;
    public bool b_ufoOnce;
    public bool b_playedOnce;

    /// <summary>
    /// The short JsonProperty keys are the names actually stored; changing one makes existing saves
    /// load that field as its default.
    /// </summary>
    [JsonProperty("brb1")]
    public bool b_rec_bundle1;
    [JsonProperty("brb1eh")]
    public bool b_rec_bundle1_else_headstart;
    [JsonProperty("brb1ed")]
    public bool b_rec_bundle1_else_doublegem;
    [JsonProperty("brb2")]
    public bool b_rec_bundle2;
    [JsonProperty("brb3")]
    public bool b_rec_bundle3;
    [JsonProperty("brfi2")]
    public bool b_rec_freeItemTwoTimes;
    [JsonProperty("brfi5")]
    public bool b_rec_freeItemFiveTimes;
    [JsonProperty("brfi2u")]
    public bool b_rec_freeItemTwoTimesUpgrade;

    // Bundle unlocks
    [JsonProperty("bhb")]
    public bool b_headstartBuilding;
    [JsonProperty("bdg")]
    public bool b_doubleGem;
    [JsonProperty("bfi2")]
    public bool b_freeItemTwoTimes_perDay;
    [JsonProperty("bfi3")]
    public bool b_freeItemThreeTimes_perDay;
    [JsonProperty("bfi5")]
    public bool b_freeItemFiveTimes_perDay;
    [JsonProperty("bd3")]
    public bool b_tripleDaily;
    [JsonProperty("bd2")]
    public bool b_doubleDaily;

    [JsonProperty("bb1")]
    public bool b_bundle1;
    [JsonProperty("bb2")]
    public bool b_bundle2;
    [JsonProperty("bb3")]
    public bool b_bundle3;

    // Dates that must be checked with d_creationTime
    [JsonProperty("drb1e")]
    public double d_rec_bundle1_else;
    [JsonProperty("drb2b3")]
    public double d_rec_bundle2_bundle3;
    
    /// <summary>
    /// Returns the later of the stored date and the creation time, so an unset value never reads
    /// earlier than the save itself; creation 1000 and stored 0 give 1000.
    /// </summary>
    public double d_rec_bundle1_else_real {
        get {
            if (d_creationTime > d_rec_bundle1_else)
                return d_creationTime;
            return d_rec_bundle1_else;
        }
    }

    /// <summary>
    /// Same clamp as d_rec_bundle1_else_real, applied to the bundle 2/3 date.
    /// </summary>
    public double d_rec_bundle2_bundle3_real {
        get {
            if (d_creationTime > d_rec_bundle2_bundle3)
                return d_creationTime;
            return d_rec_bundle2_bundle3;
        }
    }

    /// <summary>
    /// Keyed by product id; entries are created by initBoughtProduct and hold times in Unix
    /// seconds.
    /// </summary>
    public Dictionary<string, BoughtIAPStatus> boughtBundleIDs = new Dictionary<string, BoughtIAPStatus>();

    /// <summary>
    /// expiryTime of -1 means the product never expires; nextCanBuyTime becomes long.MaxValue after
    /// a once-per-lifetime purchase.
    /// </summary>
    public class BoughtIAPStatus {
        public long expiryTime;
        public long nextCanBuyTime;
    }
    
    [JsonProperty("bbiap")]
    public bool b_boughtIAP;
    [JsonProperty("bjbiap")]
    public bool b_justBoughtIAP;

    /// <summary>
    /// Static, so it is not part of the saved object; while true, Save, SaveAndWrite and Write all
    /// return at once.
    /// </summary>
    public static bool d_disableSave = false;

    /// <summary>
    /// Linear scan by theme key that returns the first match, or the baseline 2 when the theme has
    /// no entry.
    /// </summary>
    public int GetCurrentHighestLevel(string _theme) {
        for (int i = 0; i < l_theme.Count; i++) {
            if (l_theme[i].s_key == _theme) {
                return l_theme[i].i_hLevel;
            }
        }
        return 2;
    }

    /// <summary>
    /// Creates the theme entry on first use and stores _i even when it is lower than the current
    /// value. It saves to PlayerPrefs without flushing before raising the event. Stored 5 with _i 7
    /// raises the event; _i 4 lowers the value to 4 silently.
    /// </summary>
    public void SetCurrentHighestLevel(int _i, string _theme) {
        ThemeData data = l_theme.Find(x => x.s_key == _theme);
        if (data == null) {
            data = new ThemeData();
            data.s_key = _theme;
            l_theme.Add(data);
        }
        // Must be computed before the assignment below, which overwrites the old value it compares
        // against.
        bool newHighest = _i > 2 && _i > data.i_hLevel;
        data.i_hLevel = _i;
        PlayerData.Save();
        if (newHighest) {
            Ixnonia.Utils.Callback(PlayerData.OnNewHighestLevel);
        }
    }
    
    /// <summary>
    /// Only valid after PlayerDataController.Awake has assigned its data field.
    /// </summary>
    public static PlayerData Instance {
        get { return PlayerDataController.Instance.data; }
    }

    /// <summary>
    /// Serializes into PlayerPrefs only; SaveAndWrite also flushes to disk, and Write only flushes.
    /// </summary>
    public static void Save() {
        if (d_disableSave) {
            return;
        }
        PlayerDataController.Instance.Save();
    }

    public static void SaveAndWrite() {
        if (d_disableSave) {
            return;
        }
        PlayerDataController.Instance.Save();
        PlayerDataController.Instance.WriteToDisk();
    }

    public static void Write() {
        if (d_disableSave) {
            return;
        }
        PlayerDataController.Instance.WriteToDisk();
    }

    /// <summary>
    /// Builds a fresh save: sensitivity by platform, MP level 1 with 30 exp, the current version, a
    /// name cut to the first 16 characters of the device model, and the default character unlocked.
    /// It does not set d_creationTime; the caller does.
    /// </summary>
    public static PlayerData Default() {
        PlayerData data = new PlayerData();
        if (Application.platform == RuntimePlatform.Android) {
            data.f_sen = 0.35f;
        } else {
            data.f_sen = 0.3f;
        }
        data.i_mpLv = 1;
        data.f_mpExp = 30f;
        data.s_version = PlatformSettings.currentPlatform.version;
        data.s_name = SystemInfo.deviceModel.Substring(0, Mathf.Min(16, SystemInfo.deviceModel.Length));
        data.UnlockChar(Chars.wolverine);
        // Keeps Validate from unlocking the "US" theme on its own.
        data.b_pendingTheme = true;
        return data;
    }

    /// <summary>
    /// Checks levels 3 through the configured level count and reports whether any level at or below
    /// this theme's highest is unseen. HasSeenBuilding runs first in the condition, so levels above
    /// the highest are still looked up and cached.
    /// </summary>
    public static bool AnyUnseenBuilding(string _theme) {
        for (int i = 3; i <= GameSettings.Instance.i_levels; i++) {
            if (!HasSeenBuilding(i, _theme) && i <= Instance.GetCurrentHighestLevel(_theme)) {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Levels up to 2 always count as seen. The cache key joins level and theme, giving "5US" for
    /// level 5 of "US". The PlayerPrefs key drops a "_US" suffix, giving "seen_5" for "US" and
    /// "seen_5_X" for a theme "X".
    /// </summary>
    public static bool HasSeenBuilding(int _i, string _theme) {
        if (_i <= 2) {
            return true;
        }
        if (d_seenBuilding.ContainsKey(_i + _theme)) {
            return d_seenBuilding[_i + _theme];
        }
        string s = "_" + _theme;
        s = s.Replace("_US", string.Empty);
        // The answer is cached in a static dictionary, so PlayerPrefs is read only once per level
        // and theme per run.
        d_seenBuilding[_i + _theme] = PlayerPrefs.HasKey("seen_" + _i + s);
        return d_seenBuilding[_i + _theme];
    }
    public static Dictionary<string, bool> d_seenBuilding = new Dictionary<string, bool>();

    /// <summary>
    /// Writes the PlayerPrefs flag and the cache and notifies listeners, but does not flush
    /// PlayerPrefs to disk.
    /// </summary>
    public static void SetSeenBuilding(int _i, string _theme) {
        string s = "_" + _theme;
        s = s.Replace("_US", string.Empty);
        PlayerPrefs.SetInt("seen_" + _i + s, 1);
        d_seenBuilding[_i + _theme] = true;
        if (PlayerDataController.OnSeenBuilding != null)
            PlayerDataController.OnSeenBuilding(_i);
    }
    private bool _quality;
    private bool _quality_cached;
    /// <summary>
    /// On first read with no stored "quality" key, picks high quality only with at least 1024 MB
    /// graphics memory, a 2300 MHz processor and more than 4 render targets. It stores that choice
    /// so later runs reuse it. The setter stores the new value, updates the cache and raises
    /// OnQualityChanged.
    /// </summary>
    public bool b_quality {
        get {
            if (!_quality_cached) {
                if (!PlayerPrefs.HasKey("quality")) {
                    if (SystemInfo.graphicsMemorySize >= 1024 && SystemInfo.processorFrequency >= 2300 && SystemInfo.supportedRenderTargetCount > 4) {
                        PlayerPrefs.SetInt("quality", 1);
                    } else {
                        PlayerPrefs.SetInt("quality", 0);
                    }
                }
                _quality = PlayerPrefs.GetInt("quality", 0) == 1;
                _quality_cached = true;
            }
            return _quality;
        }
        set {
            Debug.Log("quality: " + value);
            PlayerPrefs.SetInt("quality", value == true ? 1 : 0);
            _quality = value;
            _quality_cached = true;
            if (PlayerDataController.OnQualityChanged != null) {
                PlayerDataController.OnQualityChanged(value);
            }
        }
    }

    /// <summary>
    /// Adds the theme only if absent, so the list holds no duplicates from this path.
    /// </summary>
    public void UnlockTheme(string _theme) {
        if (!l_purchasedThemes.Contains(_theme)) {
            l_purchasedThemes.Add(_theme);
        }
    }

    /// <summary>
    /// b_allTheme unlocks every theme whatever the list holds.
    /// </summary>
    public bool IsThemeUnlocked(string _theme) {
        return b_allTheme || l_purchasedThemes.Contains(_theme);
    }
    
    /// <summary>
    /// True when below the max level and the experience has reached the amount needed for the
    /// current level.
    /// </summary>
    public bool CanLvlUp() {
        return i_mpLv < GameSettings.Instance.GetMaxMPLvl() && f_mpExp >= GameSettings.Instance.GetMPExpForLvlUp(i_mpLv);
    }

    /// <summary>
    /// Resets experience to 0 after the increment; AddExp's clamp means there is never surplus to
    /// carry over.
    /// </summary>
    public void LvlUp() {
        if (i_mpLv >= GameSettings.Instance.GetMaxMPLvl()) {
            Debug.LogError("Already at max lvl");
            return;
        }
        i_mpLv++;
        f_mpExp = 0f;
        if (PlayerDataController.OnMPLvlUp != null) {
            PlayerDataController.OnMPLvlUp(i_mpLv);
        }
    }
    /// <summary>
    /// Clamps to the range 0 to the current level's requirement: needing 100, holding 90 and adding
    /// 30 stores 100. Negative input cannot go below 0.
    /// </summary>
    public void AddExp(float _e) {
        f_mpExp += _e;
        f_mpExp = Mathf.Clamp(f_mpExp, 0f, GameSettings.Instance.GetMPExpForLvlUp(i_mpLv));
    }
    public void AddMPCoins(int _i) {
        i_mpCoins += _i;
    }
    /// <summary>
    /// Creates the record or resets an existing one to level 1, zero exp, full energy and refresh
    /// -1. It adds a default skin id made by turning every 'c' in the id into 's' and appending
    /// "_1", so "c1" gives "s1_1".
    /// </summary>
    public void UnlockChar(string _ID) {
        CharData charData = l_charData.Find(__c => __c.ID == _ID);
        if (charData == null) {
            charData = new CharData();
            charData.ID = _ID;
            l_charData.Add(charData);
        }
        charData.b_locked = false;
        charData.i_lvl = 1;
        charData.f_exp = 0f;
        charData.i_energyLeft = GameSettings.Instance.GetMaxCharEnergy();
        charData.d_energyRefresh = -1;
        charData.b_readyEnergyFullNotified = false;
        charData.l_csIDs.Add(_ID.Replace('c', 's') + "_1");
    }
    /// <summary>
    /// Needs an existing record and logs an error otherwise; the id is appended without a duplicate
    /// check.
    /// </summary>
    public void UnlockCharSkin(string _ID, string _sID) {
        CharData charData = l_charData.Find(__c => __c.ID == _ID);
        if (charData == null) {
            Debug.LogError("Cannot unlock skin before owning char");
            return;
        }
        charData.l_csIDs.Add(_sID);
    }
    public bool CanLvlUpChar(string _ID) {
        CharData charData = l_charData.Find(__c => __c.ID == _ID);
        if (charData == null) {
            Debug.LogError("Cannot lvl up char before owning char");
            return false;
        }
        if (charData.i_lvl >= GameSettings.Instance.GetCharMaxLvl()) {
            return false;
        }
        if (charData.f_exp < GameSettings.Instance.GetCharExpForLvlUp(_ID, charData.i_lvl)) {
            return false;
        }
        return true;
    }
    /// <summary>
    /// Does not check experience; callers use CanLvlUpChar first.
    /// </summary>
    public void LvlUpChar(string _ID) {
        CharData charData = l_charData.Find(__c => __c.ID == _ID);
        if (charData == null) {
            Debug.LogError("Cannot lvl up char before owning char");
            return;
        }
        if (charData.i_lvl >= GameSettings.Instance.GetCharMaxLvl()) {
            Debug.LogError("Char already at max lvl");
            return;
        }
        charData.i_lvl++;
        charData.f_exp = 0f;
    }
    /// <summary>
    /// Each id comes from the list itself, so the per-id lookup always finds its record.
    /// </summary>
    public void FullyRefillCharEnergy() {
        for (int i = 0; i < l_charData.Count; i++) {
            FullyRefillCharEnergy(l_charData[i].ID);
        }
    }
    /// <summary>
    /// A refresh time of -1 and a cleared notified flag go with a full energy bar.
    /// </summary>
    public void FullyRefillCharEnergy(string _ID) {
        CharData charData = l_charData.Find(__c => __c.ID == _ID);
        if (charData == null) {
            Debug.LogError("Cannot lvl up char before owning char");
            return;
        }
        charData.d_energyRefresh = -1;
        charData.b_readyEnergyFullNotified = false;
        charData.i_energyLeft = GameSettings.Instance.GetMaxCharEnergy();
    }
    /// <summary>
    /// A missing record counts as locked.
    /// </summary>
    public bool IsCharLocked(string _ID) {
        CharData charData = l_charData.Find(__c => __c.ID == _ID);
        return charData == null || charData.b_locked;
    }

    /// <summary>
    /// The default skin is unlocked even for characters with no record.
    /// </summary>
    public bool IsCharSkinLocked(string _ID, string _sID) {
        // ALWAYS UNLOCK DEFAULT CHAR SKIN
        if (GameUtils.DefaultSkin(_ID) == _sID) {
            return false;
        }
        CharData charData = l_charData.Find(__c => __c.ID == _ID);
        return charData == null || !charData.l_csIDs.Contains(_sID);
    }

    /// <summary>
    /// Returns null for characters never unlocked.
    /// </summary>
    public CharData GetCharData(string _ID) {
        return l_charData.Find(__c => __c.ID == _ID);
    }

    /// <summary>
    /// Clamps exp to the level requirement and raises OnCharReadyLvlUp only on the call that
    /// reaches it. Needing 50, holding 40 and adding 20 fires it; a later add of 5 stays at 50 and
    /// does not fire again.
    /// </summary>
    public void AddCharExp(string _ID, float _e) {
        CharData charData = l_charData.Find(__c => __c.ID == _ID);
        if (charData == null) {
            Debug.LogError("Cannot lvl up char before owning char");
            return;
        }
        float lastG = charData.f_exp;
        charData.f_exp += _e;
        charData.f_exp = Mathf.Clamp(charData.f_exp, 0f, GameSettings.Instance.GetCharExpForLvlUp(_ID, charData.i_lvl));
        if (charData.f_exp == GameSettings.Instance.GetCharExpForLvlUp(_ID, charData.i_lvl) && lastG < GameSettings.Instance.GetCharExpForLvlUp(_ID, charData.i_lvl)) {
            if (PlayerDataController.OnCharReadyLvlUp != null) {
                PlayerDataController.OnCharReadyLvlUp(_ID, charData.i_lvl);
            }
        }
    }

    /// <summary>
    /// Grants the ad rewards from the result without saving; the caller persists.
    /// </summary>
    public void FinishSurvAd(string _ID, ResultData _data) {
        AddCharExp(_ID, _data.f_charExp_gain_ad);
        AddMPCoins(_data.i_coin_gain_ad);
    }

    public bool b_pendingTheme;

    public string s_name = string.Empty;
    [JsonProperty("new")]
    public bool b_new_player_free = true;

    public int i_mpCoins;
    public int i_mpLv = 1;
    public float f_mpExp;

    /// <summary>
    /// Returns 0 when the id has no entry.
    /// </summary>
    public int GetCurrentAdCount(string _ID) {
        AdData aD = l_adCount.Find(__x => __x.s_ID == _ID);
        if (aD == null) {
            return 0;
        }
        return aD.i_count;
    }
    /// <summary>
    /// Creates the entry on first use and overwrites the count rather than adding to it.
    /// </summary>
    public void UpdateAdCount(string _ID, int _count) {
        AdData aD = l_adCount.Find(__x => __x.s_ID == _ID);
        if (aD == null) {
            aD = new AdData();
            aD.s_ID = _ID;
            aD.i_count = 0;
            l_adCount.Add(aD);
        }
        aD.i_count = _count;
    }

    public string s_cID = string.Empty;
    public string s_csID = string.Empty;
    public List<CharData> l_charData = new List<CharData>();
    public List<AdData> l_adCount = new List<AdData>();
    public double d_firstWin;

    // Offers
    public List<SaleData> l_globalSales = new List<SaleData>();
    public List<SaleData> l_sales = new List<SaleData>();
    public string s_hash;

    /// <summary>
    /// Repairs a loaded or default save. A locked default character resets the MP level, exp and
    /// name before unlocking it. Missing skin and merge counts are restored. Both sale lists are
    /// cleared, so offers never survive a restart. Any zero offer seed is replaced.
    /// </summary>
    public void Validate() {
        if (IsCharLocked(Chars.wolverine)) {
            i_mpLv = 1;
            f_mpExp = 0f;
            s_name = SystemInfo.deviceModel.Substring(0, Mathf.Min(16, SystemInfo.deviceModel.Length));
            UnlockChar(Chars.wolverine);
        }
        if (IsCharSkinLocked(Chars.wolverine, "s1_1")) {
            UnlockCharSkin(Chars.wolverine, "s1_1");
        }
        if (l_mergedBuildings.Count == 0) {
            l_mergedBuildings = new List<int>();
            for (int i = 0; i < 17; i++) {
                l_mergedBuildings.Add(0);
            }
        }
        // Both sale lists are emptied here on every load.
        l_sales.Clear();
        l_globalSales.Clear();
        if (!b_pendingTheme && l_purchasedThemes.Count == 0) {
            UnlockTheme("US");
        }

        // ENSURE RANDOM OFFERS SEEDS
        if (seed_free == 0) {
            // Integer Random.Range excludes the upper bound, giving 1 to 255, never 0, so the seed
            // is not replaced again on later loads.
            seed_free = UnityEngine.Random.Range(1, 256);
            pos_free = 0;
        }
        if (seed_AD == 0) {
            seed_AD = UnityEngine.Random.Range(1, 256);
            pos_AD = 0;
        }

        if (seed_free_type == 0) {
            seed_free_type = UnityEngine.Random.Range(1, 256);
            pos_free_type = 0;
        }
        if (seed_AD_type == 0) {
            seed_AD_type = UnityEngine.Random.Range(1, 256);
            pos_AD_type = 0;
        }

    }
    /// <summary>
    /// Replaces any sale with the same ID, so each ID appears at most once.
    /// </summary>
    public void AddGlobalSaleData(SaleData _s) {
        l_globalSales.RemoveAll(__v => __v.ID == _s.ID);
        l_globalSales.Add(_s);
    }
    public void AddSaleData(SaleData _s) {
        l_sales.RemoveAll(__v => __v.ID == _s.ID);
        l_sales.Add(_s);
    }
    
    /// <summary>
    /// Capacity only; the list starts empty and Validate fills it with 17 zeros.
    /// </summary>
    public List<int> l_mergedBuildings = new List<int>(17);
    /// <summary>
    /// Pads with zeros up to index _lvl, then increments it: with 17 entries, _lvl 20 adds indices
    /// 17 to 20 first. A negative level makes the indexer throw.
    /// </summary>
    public void AddMerged(int _lvl) {
        for (int i = 0; i <= _lvl; i++) {
            if (i >= l_mergedBuildings.Count) {
                l_mergedBuildings.Add(0);
            }
        }
        l_mergedBuildings[_lvl]++;
    }
    /// <summary>
    /// Zeroes the counts but keeps the list length.
    /// </summary>
    public void ClearMerged() {
        for (int i = 0; i < l_mergedBuildings.Count; i++) {
            l_mergedBuildings[i] = 0;
        }
    }

    /// <summary>
    /// Sets flags on PlayerData.Instance rather than this object and does not save. Each higher
    /// bundle repeats the flags of the lower ones.
    /// </summary>
    public void UnlockBundle1() {
        PlayerData.Instance.b_headstartBuilding = true;
        PlayerData.Instance.b_doubleGem = true;
        PlayerData.Instance.b_tripleDaily = true;
        PlayerData.Instance.b_bundle1 = true;
    }
    public void UnlockBundle2() {
        //add 5 free perday, all bundle 1
        PlayerData.Instance.b_freeItemFiveTimes_perDay = true;
        PlayerData.Instance.b_headstartBuilding = true;
        PlayerData.Instance.b_doubleGem = true;
        PlayerData.Instance.b_tripleDaily = true;
        PlayerData.Instance.b_bundle1 = true;
        PlayerData.Instance.b_bundle2 = true;
    }
    public void UnlockBundle3() {
        //add 5 free perday, all bundle 1+2
        PlayerData.Instance.b_freeItemFiveTimes_perDay = true;
        PlayerData.Instance.b_headstartBuilding = true;
        PlayerData.Instance.b_doubleGem = true;
        PlayerData.Instance.b_tripleDaily = true;
        PlayerData.Instance.b_allTheme = true;
        PlayerData.Instance.b_bundle1 = true;
        PlayerData.Instance.b_bundle2 = true;
        PlayerData.Instance.b_bundle3 = true;
    }

    /// <summary>
    /// On restore, only the lasting flags are set again; coins and free items are granted only on a
    /// real purchase. Purchase timers are extended only on a real purchase. Every call ends by
    /// refreshing the power display and saving with a flush.
    /// </summary>
    public void unlockBundle(string bundleID, bool restore) {
        Debug.Log("unlockBundle :" + bundleID);
        switch (bundleID) {
            case "bundle_theme_all":
                PlayerData.Instance.b_allTheme = true;
                PlayerData.Instance.b_noAD = true;
                break;
            case "bundle_newbie":
                if (!restore) {
                    PlayerData.Instance.i_coins += 5000;
                    addExtraFreeItems(10);
                    ClientServerController.Instance.ReportG(true, null, null);
                }
                break;
            case "bundle_daily":
                if (!restore) {
                    addExtraFreeItems(10);
                }
                break;
            case "bundle_monthly":
                PlayerData.Instance.b_doubleDaily = true;
                PlayerData.Instance.b_freeItemThreeTimes_perDay = true;
                PlayerData.Instance.b_headstartBuilding = true;
                PlayerData.Instance.b_doubleGem = true;
                PlayerData.Instance.b_noAD = true;
                break;
        }
        if (!restore) {
            extendBoughtProductExpiry(bundleID);
            extendBoughtProductNextCanBuyTime(bundleID);
        }
        UIController.Instance.comp_game.UpdatePower();
        PlayerData.SaveAndWrite();
    }

    /// <summary>
    /// Ensures an entry exists, then, for per-day items, adds 86400 seconds to the stored time
    /// rather than to now. A first purchase at time T gives T+86400, and per-lifetime items become
    /// long.MaxValue.
    /// </summary>
    private void extendBoughtProductNextCanBuyTime(string bundleID) {
        Product product = IAPController.GetInstance().getProductByIAPID(bundleID);
        initBoughtProduct(product.id);
        if (product.purchaseLimit == PurchaseLimit.NoLimit) {
            Debug.Log("no-limit item");
            return;
        }

        Debug.Log("extend nextCanBuyTime from " + boughtBundleIDs[product.id].nextCanBuyTime);
        if (product.purchaseLimit == PurchaseLimit.PerDay) {
            boughtBundleIDs[product.id].nextCanBuyTime += 1 * 24 * 60 * 60;
        } else if (product.purchaseLimit == PurchaseLimit.PerLifeTime) {
            boughtBundleIDs[product.id].nextCanBuyTime = long.MaxValue;
        }
        Debug.Log("to " + boughtBundleIDs[product.id].nextCanBuyTime);
    }

    /// <summary>
    /// A product expiry of -1 marks the entry as never expiring. Otherwise days times 86400 are
    /// added to the stored expiry, so repeat purchases stack: 30 days from T gives T+2592000. The
    /// long cast keeps the product out of int range.
    /// </summary>
    private void extendBoughtProductExpiry(string bundleID) {
        Product product = IAPController.GetInstance().getProductByIAPID(bundleID);
        initBoughtProduct(product.id);

        if (product.timeUntilExpiry == -1) {
            Debug.Log("non-expired item");
            boughtBundleIDs[product.id].expiryTime = -1;
            return;
        }

        Debug.Log("extend expiry date from " + boughtBundleIDs[product.id].expiryTime);
        boughtBundleIDs[product.id].expiryTime += ((long)product.timeUntilExpiry * 24 * 60 * 60);
        Debug.Log("to " + boughtBundleIDs[product.id].expiryTime);
    }

    /// <summary>
    /// A first purchase seeds both times with the current Unix seconds from local DateTime.Now.
    /// </summary>
    private void initBoughtProduct(string productID) {
        if (!boughtBundleIDs.ContainsKey(productID)) {
            Debug.Log("first time purchasing " + productID);
            long lt = (long)Ixnonia.Utils.DateTimeToUnixTimestamp(DateTime.Now);
            boughtBundleIDs.Add(productID, new BoughtIAPStatus() {expiryTime = lt, nextCanBuyTime = lt});
        }
    }

    private void addExtraFreeItems(int amount) {
        PlayerData.Instance.i_remove2_extra += amount;
        PlayerData.Instance.i_remove_extra += amount;
        PlayerData.Instance.i_upgrade_extra += amount;
        PlayerData.Instance.i_rewind_extra += amount;
    }

    // NEW OFFERS
    public int seed_free = 0;
    /// <summary>
    /// Each seed pairs with a position; Validate treats a zero seed as unset and resets its
    /// position with it.
    /// </summary>
    public int pos_free = 0;
    public int seed_free_type = 0;
    public int pos_free_type = 0;
    public int seed_AD = 0;
    public int pos_AD = 0;
    public int seed_AD_type = 0;
    public int pos_AD_type = 0;

    public string trialTheme;
    public string beforeTrialTheme;
    /// <summary>
    /// CanTrialTheme allows a trial once the current time reaches this value; a new save sets it to
    /// the creation time.
    /// </summary>
    public double d_trialThemeTime = 0;
}
/// <summary>
/// d_energyRefresh is -1 after a full refill. b_readyEnergyFullNotified starts true but is set
/// false by UnlockChar and the refill methods.
/// </summary>
[Serializable]
public class CharData {
    public string ID;
    public bool b_locked;
    public int i_lvl;
    public float f_exp;
    public int i_energyLeft;
    public double d_energyRefresh;
    public List<string> l_csIDs = new List<string>();
    public bool b_readyEnergyFullNotified = true;
}
[Serializable]
public class AdData {
    public int i_count;
    public string s_ID;
}
