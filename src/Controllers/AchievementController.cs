/*
 * Holds four singleton controllers: achievement progress counted per ID and saved as JSON in the
 * "ach" pref, the choice of the next UFO reward from the UFO click count, the shared views with
 * their view controller, and multiplayer steps that open views through UIController. Each sets its
 * static Instance in Awake, so other code can reach it only after it has woken;
 * AchievementController and UIController_Global clear it again on destroy. A claimed achievement
 * pays coins and MP coins into PlayerData, then its progress restarts at zero and both the "ach"
 * pref and player data are written.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// The achievements the game names; progress is kept in the "ach" pref. A completed achievement is
/// claimed for its reward and starts over.
/// </summary>
public class AchievementController : MonoBehaviour {
    public static AchievementController Instance { get; private set; }

    /// <summary>
    /// These IDs key both d_progress and l_profiles.
    /// </summary>
    public static string s_ufo = "ufo";
    public static string s_cont = "cont";
    public static string s_ads = "ads";

    public class Profile {
        public string ID;
        public int i_target;
        public int i_coin;
        public int i_mpCoin;
        public bool b_server;
    }

    /// <summary>
    /// ufo needs 10 for 100 coins, cont needs 5 for 200 and ads needs 10 for 300; none gives MP
    /// coins or needs the server.
    /// </summary>
    public List<Profile> l_profiles = new List<Profile> {
        new Profile { ID = s_ufo, i_target = 10, i_coin = 100 },
        new Profile { ID = s_cont, i_target = 5, i_coin = 200 },
        new Profile { ID = s_ads, i_target = 10, i_coin = 300 }
    };

    public Dictionary<string, int> d_progress = new Dictionary<string, int>();

    void Awake() {
        Instance = this;
        // A saved "ach" replaces the empty dictionary; an ID missing from it reads as 0 through
        // GetProgress.
        if (PlayerPrefs.HasKey("ach")) d_progress = JsonConvert.DeserializeObject<Dictionary<string, int>>(PlayerPrefs.GetString("ach"));
    }

    void OnDestroy() {
        Instance = null;
    }

    public Profile GetProfile(string _id) {
        // Returns null for an ID with no profile.
        return l_profiles.Find(x => x.ID == _id);
    }

    public int GetProgress(string _id) {
        int i;
        return d_progress.TryGetValue(_id, out i) ? i : 0;
    }

    public void Add(string _id, int _n, bool _save = false) {
        // Progress is capped at the target: with ufo at 9 of 10, Add(ufo, 3) stores 10, not 12.
        d_progress[_id] = Math.Min(GetProgress(_id) + _n, GetProfile(_id).i_target);
        if (_save) Save();
    }

    public void WatchedAdsForSP() {
        Add(s_ads, 1, true);
    }

    public bool HasCompleted(string _id) {
        return GetProgress(_id) >= GetProfile(_id).i_target;
    }

    public bool RequiresConnection(string _id) {
        return GetProfile(_id).b_server;
    }

    public int GetExpectedGemsAfter(string _id) {
        // Only a forecast; the coins are not changed.
        return PlayerData.Instance.i_coins + GetProfile(_id).i_coin;
    }

    public void GetRewardAndReset(string _id, bool _b) {
        // Coins are added here, then GetLocalRewardOnly adds the MP coins, zeroes progress and
        // writes both prefs.
        PlayerData.Instance.i_coins += GetProfile(_id).i_coin;
        GetLocalRewardOnly(_id);
    }

    public void GetLocalRewardOnly(string _id) {
        PlayerData.Instance.AddMPCoins(GetProfile(_id).i_mpCoin);
        // Progress restarts at 0, so the same achievement can be completed again.
        d_progress[_id] = 0;
        Save();
        PlayerData.SaveAndWrite();
    }

    public void Save() {
        PlayerPrefs.SetString("ach", JsonConvert.SerializeObject(d_progress));
    }
}

/// <summary>
/// What the next UFO gives: every sixth UFO is the store offer, the other thirds the ad wheel.
/// </summary>
public class UfoController : MonoBehaviour {
    public static UfoController Instance { get; private set; }

    public class Reward {
        public bool b_ad;
        public bool b_iap;
        public string s_iap;
        public string s_iap_original;
    }

    public Reward currentReward = new Reward();

    void Awake() {
        Instance = this;
    }

    public void Restart() {
        currentReward = new Reward { s_iap = "ufo_iap1", s_iap_original = "coinPack2" };
        // The store offer comes when the click count is a multiple of 6 and the platform knows the
        // ufo_iap1 product; at 0, 6 or 12 clicks with the product, b_iap is true.
        currentReward.b_iap = PlayerData.Instance.i_ufo_clicked % 6 == 0 && PlatformSettings.currentPlatform.getInAppPurchaseInfoByID(currentReward.s_iap) != null;
        // Otherwise the ad comes at multiples of 3: 3, 9 and 15 give the ad, and 6 or 12 do too
        // when the product is missing; other counts give neither.
        currentReward.b_ad = !currentReward.b_iap && PlayerData.Instance.i_ufo_clicked % 3 == 0;
    }

    public bool CanShowReward() {
        // A reward is offered only while the game takes input and no item selection is open.
        return GameController.Instance.AllowInput() && !GameController.Instance.gc_power.b_openedSelection;
    }
}

/// <summary>
/// Holds the views shared by every scene; Title_Start and Title_StartMP hand on to UIController.
/// </summary>
public class UIController_Global : MonoBehaviour {
    public static UIController_Global Instance { get; private set; }

    public TopComponent comp_top;
    public StartComponent comp_start;
    public ShopComponent comp_shop;
    public ThemeComponent comp_theme;
    public PopupPackageComponent comp_popup_bundle;
    public AchievementComponent comp_ach;
    public PopupGiftCodeComponent comp_gift_code;
    public GenericMenuViewController viewController = new GenericMenuViewController();

    void Awake() {
        Instance = this;
        // Inactive children are included, so the hidden views are registered with the view
        // controller too; the top bar is left out.
        foreach (GenericMenuViewComponent c in GetComponentsInChildren(typeof(GenericMenuViewComponent), true)) {
            if (c != comp_top) viewController.SetMenuViewActive(c);
        }
    }

    void OnDestroy() {
        Instance = null;
    }

    public void Title_Start() {
        UIController.Instance.Title_Start();
    }

    public void Title_StartMP() {
        UIController.Instance.Title_StartMP();
    }
}

/// <summary>
/// Multiplayer flow; no game server is reached here, so search waits until cancelled.
/// </summary>
public class UIController_MP : MonoBehaviour {
    public static UIController_MP Instance { get; private set; }

    void Awake() {
        Instance = this;
    }

    public void Main_Init() {
        UIController.Instance.AddViewOnTop(UIView.MP_Start, false, false);
    }

    public void Surv_Start() {
        UIController.Instance.AddViewOnTop(UIView.Game, false, false);
    }

    public void Game_ReturnTitle() {
        // A game in progress is written first, then Reset clears the board and goes to the title
        // while keeping the saved game.
        if (GameController.Instance.m_state == GameState.Playing) GameController.Instance.ForceSave();
        GameController.Instance.Reset(true, true);
    }

    public void Popup_Error(int _code, string _msg) {
        // Connecting views are cleared before the message popup is added.
        UIController.Instance.RemoveAllViews(UIView.Connecting);
        UIController.Instance.NewPopup(_msg);
    }
}
