/*
 * Shared enums and small data holders used across controllers and views, several marked
 * [Serializable]; Progress is the single-player save that GameController writes as JSON to the
 * "Save" pref and reads back.
 */
using System;
using System.Collections.Generic;

public enum UIView { Start, Game, Theme, Theme_Loading_Game, Connecting, Popup, Popup_Bundle, Popup_MP, Popup_Comment, Popup_Gem, Popup_Rating, UFO_Gem, UFO_IAP, CP_Quit, Daily_Reward, Wheel, Headstart_DC, Headstart_Upgrade, Headstart_Theme, GameOver, Result, IAP, Settings, Settings_Language, Achievement, Gift_Code, MP_Start, MP_Search, Surv_Char, Surv_Result }
public enum UIBtn { Back }
public enum UFOReward { gem_30, gem_40, gem_50, gem_1000, gem_1500, gem_2000, Remove, Rewind, Renew, Upgrade, Shuffle, Swap, gem2_3m, gem2_10m, gem2_30m }
public enum GameState { Start, Playing, Continue, GameOver }
public enum GameMode { Single, Survival }
public enum TileType { Stone, Building }
public enum PriceType { IAP, Coin, MPCoin }
public enum ShopType { Gem, Pack }

public class UFORewardChance {
    public UFOReward reward;
    public int chance_real;
}

public class PriceData {
    public PriceType type;
    public string s_iapID;
    public int i_coin;
    public int i_mpCoin;
}

[Serializable]
public class InAppPurchaseInfo {
    public string ID;
    public string productIdentifier;
    public int amount;
    public float f_percent_off;
}

[Serializable]
public class ThemeData {
    public string s_key;
    public int i_hLevel = 2;
}

[Serializable]
public class SaleData {
    public string ID;
    public float f_priceOff_pc;
}

[Serializable]
public class ResultData {
    public float f_charExp_gain_ad;
    public int i_coin_gain_ad;
}

public static class Chars {
    public const string wolverine = "c1";
}

/// <summary>
/// A saved single-player game: the board's levels row by row, the next tile and the score.
/// </summary>
[Serializable]
public class Progress {
    /// <summary>
    /// Holds size_x*size_y entries in row order, index y*size_x + x, with 0 for an empty cell; a
    /// 4x4 board gives 16 entries.
    /// </summary>
    public List<int> lvls = new List<int>();
    public int i_next;
    public int i_score;
}
