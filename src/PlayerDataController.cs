/*
 * MonoBehaviour that owns the single live PlayerData. Awake loads it from an encrypted JSON string
 * in PlayerPrefs, or builds a default, then validates it, handles a version change and persists
 * it. Save only writes PlayerPrefs in memory, while WriteToDisk flushes PlayerPrefs and
 * achievements. Static events raised by PlayerData are declared here, and IAP callbacks are
 * subscribed in Start and removed in OnDestroy.
 */
using Newtonsoft.Json;
using UnityEngine;
using System;
using Sabresaurus.PlayerPrefsExtensions;

public class PlayerDataController : MonoBehaviour {
    public static PlayerDataController Instance { get; private set; }
    public PlayerData data;
    public bool b_newSave;
    public bool b_newVersion;
    public static Action<int> OnSeenBuilding;
    public static Action<bool> OnQualityChanged;

    public static Action<int> OnMPLvlUp;
    public static Action<string, int> OnCharReadyLvlUp;

    /// <summary>
    /// Serializes, encrypts and stores under "data"; PlayerPrefs is not flushed until WriteToDisk.
    /// </summary>
    public void Save() {
        string s = JsonConvert.SerializeObject(data);
        string encoded = SimpleEncryption.EncryptString(s);
        PlayerPrefs.SetString("data", encoded);
    }

    public void WriteToDisk() {
        AchievementController.Instance.Save();
        PlayerPrefs.Save();
    }

    public bool isBoughtPackStillValid(string productID) {
		return true;
    }
    
    /// <summary>
    /// True while the timed boost has not passed, or whenever the permanent double-gem flag is set.
    /// </summary>
    public bool IsDoubleCoin() {
        return TimeController.Instance.d_currentTime <= data.d_doubleCoin || PlayerData.Instance.b_doubleGem && isBoughtPackStillValid("72");
    }

    /// <summary>
    /// Truncated to whole seconds and negative once the boost has passed.
    /// </summary>
    public TimeSpan GetDoubleCoinTimeLeft() {
        return TimeSpan.FromSeconds((int)(data.d_doubleCoin - TimeController.Instance.d_currentTime));
    }

    public bool CanTrialTheme() {
        Debug.Log("Trial Theme Time: " + TimeController.Instance.d_currentTime +"         "+data.d_trialThemeTime);
        return TimeController.Instance.d_currentTime >= data.d_trialThemeTime;
    }

    public void addListeners() {
        IAPController.OnPurchaseSuccess += _OnPurchaseSuccess;
        IAPController.OnFinishedInitialization += _OnFinishedInit;
    }

    public void removeListeners() {
        IAPController.OnPurchaseSuccess -= _OnPurchaseSuccess;
        IAPController.OnFinishedInitialization -= _OnFinishedInit;
    }
    private void _OnFinishedInit() {
        if (!PlayerData.Instance.b_boughtIAP && IAPController.GetInstance().HasBoughtAnyIAP()) {
            PlayerData.Instance.b_boughtIAP = true;
        }
    }

    /// <summary>
    /// Any coin amount is granted and saved at once; product "16" also sets the no-ads flag.
    /// </summary>
    private void _OnPurchaseSuccess(InAppPurchaseInfo _info) {
        if (_info.amount > 0) {
            PlayerData.Instance.i_coins += _info.amount;
            PlayerData.SaveAndWrite();
            ClientServerController.Instance.ReportG(true, null, null);
        }
        if (_info.productIdentifier == "16") {
            PlayerData.Instance.b_noAD = true;
            PlayerData.SaveAndWrite();
        }
    }

    void Awake() {
        Debug.Log("Awake: " + Time.realtimeSinceStartup);
        // Assigned first because PlayerData.Instance and Save both go through it during loading.
        Instance = this;
        if (PlayerPrefs.HasKey("data")) {
            // Load data if exists
            var d = SimpleEncryption.DecryptString(PlayerPrefs.GetString("data"));

            data = JsonConvert.DeserializeObject<PlayerData>(d);
            // Fallback when the stored data deserializes to null: a default save with a creation
            // time, but b_newSave stays false and the trial time is left at 0.
            if (data == null) {
                data = PlayerData.Default();
                data.d_creationTime = Ixnonia.Utils.DateTimeToUnixTimestamp(DateTime.Now);
                PlayerData.SaveAndWrite();
            }
        } else {
            data = PlayerData.Default();
            data.d_creationTime = Ixnonia.Utils.DateTimeToUnixTimestamp(DateTime.Now);
            data.d_trialThemeTime = Ixnonia.Utils.DateTimeToUnixTimestamp(DateTime.Now);
            PlayerData.SaveAndWrite();
            Debug.Log("New Save");
            b_newSave = true;
        }
        // Validating data
        data.Validate();
        PlayerData.SaveAndWrite();
        // New version
        if (PlatformSettings.currentPlatform.version != data.s_version) {
            Debug.Log("New Version: " + PlatformSettings.currentPlatform.version);
            data.s_version = PlatformSettings.currentPlatform.version;
            data.i_completedGamesThisVersion = 0;
            data.i_watchedAds = 0;
            data.b_askedRating = false;
            data.b_ratingLater = false;
            PlayerData.SaveAndWrite();
            b_newVersion = true;
        }
        i_cachedCoins = PlayerData.Instance.i_coins;
    }

    void Start() {
        addListeners();
    }
    void OnDestroy() {
        removeListeners();
        Instance = null;
    }
    int i_cachedCoins;

    public bool isNoADPurchased() {
        return PlayerData.Instance.b_noAD;
    }
    
    [ContextMenu("Debug")]
    private void d_debug() {
        PlayerPrefs.DeleteKey("data");
        PlayerPrefs.DeleteKey("Save");
        PlayerPrefs.DeleteKey("Save_Unsafe");
    }
    [ContextMenu("Clear All")]
    private void d_c() {
        PlayerPrefs.DeleteAll();
    }
}
