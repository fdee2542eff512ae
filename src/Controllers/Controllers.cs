/*
 * Holds the game's small controllers, most of them MonoBehaviours that publish themselves through
 * a static Instance set in Awake, so other code must not reach them before the scene's Awake calls
 * have run. Time comes from the local clock. Theme, language and daily-reward state are read from
 * PlayerData and written back to it, while the music and sound switches live in PlayerPrefs.
 * DailyRewardController compares the clock with PlayerData's due time and hands the reward to
 * UIController once the title view is on top and clicks are allowed. Audio is only logged, and
 * bundle art is built as blank textures.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using DG.Tweening;

public class TimeController : MonoBehaviour {
    /// <summary>
    /// Set in Awake, so if a second instance wakes it replaces the first.
    /// </summary>
    public static TimeController Instance { get; private set; }

    public DateTime currentTime {
        get { return DateTime.Now; }
    }

    public double d_currentTime {
        // DailyRewardController compares this with PlayerData.d_dailyReward, so both values must
        // be on the same timestamp scale.
        get { return Ixnonia.Utils.DateTimeToUnixTimestamp(currentTime); }
    }

    void Awake() {
        Instance = this;
    }
}

public class ThemeController : MonoBehaviour {
    public static ThemeController Instance { get; private set; }

    public string s_theme {
        get { return PlayerData.Instance.s_theme; }
    }

    void Awake() {
        Instance = this;
    }

    /// <summary>
    /// After the delay the theme is switched and saved; restart starts a new game in it, otherwise
    /// the game goes back to the title.
    /// </summary>
    public void ChangeThemeAfter(string _theme, float _seconds, bool _restart) {
        // The delay runs on DOTween, so the switch happens only while tweens update. A second call
        // before it fires queues a second switch rather than replacing the first.
        DOTween.Sequence().AppendInterval(_seconds).AppendCallback(() => {
            PlayerData.Instance.s_theme = _theme;
            PlayerData.SaveAndWrite();
            PlayerData.d_seenBuilding.Clear();
            UIController.Instance.RemoveAllViews(UIView.Theme_Loading_Game);
            // Reset gets true when not restarting, which sends the game back to the title. On
            // restart the game view is set up again and play begins.
            GameController.Instance.Reset(!_restart);
            if (_restart) {
                UIController.Instance.comp_game.Init(false, false, false);
                GameController.Instance.Play(false);
            }
        });
    }
}

public class ResourceController : MonoBehaviour {
    public static ResourceController Instance { get; private set; }

    public class Bundle {
        public Texture tex;
        public string s_sprName;
        public string s_desc;
    }

    public List<string> l_bundles = new List<string> { "bundle_newbie", "bundle_daily", "bundle_monthly", "bundle_theme_all", "bundle1", "bundle2", "bundle3", "doubleGem", "headstartBuilding", "freeItemFiveTimes", "freeItemTwoTimesSale", "freeItemTwoTimesUpgradeSale" };

    void Awake() {
        Instance = this;
    }

    /// <summary>
    /// The art of a bundle (a blank placeholder texture here), or null for an unknown id.
    /// </summary>
    public Bundle GetBundle(string _id) {
        // Ids not in l_bundles give null, so callers must check before using the art.
        if (!l_bundles.Contains(_id)) return null;
        return new Bundle { tex = new Texture { name = _id }, s_sprName = "title_" + _id, s_desc = "desc_" + _id };
    }

    public Color GetGemTrailColor(string _theme) {
        // The theme's position in GameSettings.themes picks the colour. The first four themes get
        // yellow, red, white and green. An unknown theme (index -1) or a fifth or later theme
        // falls back to white.
        int i = GameSettings.themes.IndexOf(_theme);
        Color[] c = { Color.yellow, Color.red, Color.white, Color.green };
        return i >= 0 && i < c.Length ? c[i] : Color.white;
    }
}

public class LocalizationController : MonoBehaviour {
    public static LocalizationController Instance { get; private set; }

    void Awake() {
        Instance = this;
    }

    void Start() {
        // An empty or null saved language leaves Localization's current language as it is.
        if (!string.IsNullOrEmpty(PlayerData.Instance.s_lang)) Localization.language = PlayerData.Instance.s_lang;
    }

    public void SetCurrentLanguage(string _lang, bool _save) {
        Localization.language = _lang;
        // With _save false the change lasts only until the next launch, because Start applies the
        // saved language again.
        if (_save) {
            PlayerData.Instance.s_lang = _lang;
            PlayerData.SaveAndWrite();
        }
    }
}

/// <summary>
/// Music and sound switches, kept in prefs.
/// </summary>
public static class AudioController {
    public static bool IsMusicOn {
        // A missing key reads as 1, so both channels start on for a new player. Toggling writes 0
        // or 1.
        get { return PlayerPrefs.GetInt("music", 1) == 1; }
    }

    public static bool IsSoundOn {
        get { return PlayerPrefs.GetInt("sound", 1) == 1; }
    }

    public static void ToggleMusic() {
        PlayerPrefs.SetInt("music", IsMusicOn ? 0 : 1);
    }

    public static void ToggleSFX() {
        PlayerPrefs.SetInt("sound", IsSoundOn ? 0 : 1);
    }
}

/// <summary>
/// No sound device here: a clip is logged when its channel is on.
/// </summary>
public static class AudioSet {
    public static void playSFX(string _clip) {
        if (AudioController.IsSoundOn) Debug.Log("SFX: " + _clip);
    }

    public static void playGenericSFX() {
        playSFX("click");
    }

    public static void playBGM(string _clip, bool _restart) {
        if (AudioController.IsMusicOn) Debug.Log("BGM: " + _clip);
    }
}

/// <summary>
/// The daily reward is due from PlayerData.d_dailyReward on; UIController gives it on the title.
/// </summary>
public class DailyRewardController : MonoBehaviour {
    public static DailyRewardController Instance { get; private set; }
    public bool b_cachedDailyReward;

    void Awake() {
        Instance = this;
    }

    void Start() {
        RefreshDailyReward();
    }

    void OnApplicationPause(bool _paused) {
        if (!_paused) RefreshDailyReward();
    }

    public void RefreshDailyReward() {
        // The reward is due once now is at or past the stored time. The check runs at Start and on
        // resume, not every frame, so a reward that comes due while the app is open waits for the
        // next resume or explicit call.
        b_cachedDailyReward = TimeController.Instance.d_currentTime >= PlayerData.Instance.d_dailyReward;
    }

    /// <summary>
    /// The next local midnight.
    /// </summary>
    public double GetNextDailyRewardTime() {
        // .Date drops the time of day. For example, 00:01 and 23:59 on the same day both give the
        // following midnight.
        return Ixnonia.Utils.DateTimeToUnixTimestamp(TimeController.Instance.currentTime.Date.AddDays(1));
    }

    void Update() {
        // This runs every frame while the cached flag stays true. Nothing here clears
        // b_cachedDailyReward, so stopping repeats is left to DailyReward and the view change it
        // causes.
        if (b_cachedDailyReward && UIController.Instance != null && UIController.Instance.currentViewEnum == UIView.Start && UIController.Instance.CanClick()) {
            UIController.Instance.DailyReward();
        }
    }
}

/// <summary>
/// Theme sales from PlayerData's sale lists: "theme_T_sale" for the store, "theme_T" for coins.
/// </summary>
public class PriceController : MonoBehaviour {
    public static PriceController Instance { get; private set; }

    void Awake() {
        Instance = this;
    }

    SaleData Find(string _id) {
        // The player's own sales are searched first. A global sale with the same ID is used only
        // when the player list has no match.
        return PlayerData.Instance.l_sales.Find(x => x.ID == _id) ?? PlayerData.Instance.l_globalSales.Find(x => x.ID == _id);
    }

    public bool IsThemeOnSale_IAP(string _t) {
        return Find("theme_" + _t + "_sale") != null;
    }

    public bool IsThemeOnSale_Coin(string _t) {
        return Find("theme_" + _t) != null;
    }

    public SaleData GetThemeDiscountInfo_Coin(string _t) {
        return Find("theme_" + _t);
    }
}

public class TileViewController : MonoBehaviour {
    public GameObject go_parent;
    public GameObject go_shadow;
}

/// <summary>
/// The gem trail: flies from one point to another in Duration seconds.
/// </summary>
public class TrailVFX : MonoBehaviour {
    public ParticleSystem[] ps;
    public float f_duration = 0.8f;

    public float Duration() {
        return f_duration;
    }

    public void Play(Vector3 _from, Vector3 _to) {
        transform.position = _from;
        // The object waits at _from for f_duration seconds and then jumps to _to. Duration reports
        // the same value so callers can time follow-up work.
        DOTween.Sequence().AppendInterval(f_duration).AppendCallback(() => transform.position = _to);
    }
}

public class StatusBarHidden : MonoBehaviour {
}
