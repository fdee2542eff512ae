// Stand-ins for the ad, publisher, sign-in, sharing, analytics, game-server and device services: each answers plainly so the game runs on without them.
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class AdsController {
    public static AdsController Instance { get; } = new AdsController();
    public int i_games;
    public int i_shown;

    public bool CanShowIncentivizedAd() {
        return true;
    }

    public bool IsLoadingIncentivizedAd() {
        return false;
    }

    /// <summary>
    /// The ad is watched through; the reward comes a frame later.
    /// </summary>
    public void ShowIncentivizedAd(Action _onReward) {
        i_shown++;
        Debug.Log("Ad: rewarded");
        DOTween.Sequence().AppendCallback(() => Ixnonia.Utils.Callback(_onReward));
    }

    public bool CanShowInterstitialAd() {
        return i_games % 3 == 0;
    }

    public void ShowInterstitialAd() {
        Debug.Log("Ad: interstitial");
    }
}

public class BELTEVANBridge {
    public static BELTEVANBridge Instance { get; } = new BELTEVANBridge();

    /// <summary>
    /// No publisher server here: every code is refused.
    /// </summary>
    public void GiftCode(string _code, Action<bool, int> _callback) {
        Debug.Log("GiftCode: " + _code);
        DOTween.Sequence().AppendCallback(() => _callback(false, 0));
    }

    public void ToRating() {
        Debug.Log("ToRating");
    }

    public void Quit() {
        Application.Quit();
    }
}

public class BELTEVANInterface {
    public static BELTEVANInterface Instance { get; } = new BELTEVANInterface();

    public bool GetRateFlag() {
        return true;
    }

    public void HideBanner() {
        Debug.Log("HideBanner");
    }
}

public class ASCSDKBridge {
    public static ASCSDKBridge Instance { get; } = new ASCSDKBridge();

    public bool ShowingBanner() {
        return false;
    }
}

public class SocialController {
    public static SocialController Instance { get; } = new SocialController();
    public bool b_authenicated;

    public void ShowLeaderboard() {
        Debug.Log("Leaderboard: sign-in needed");
    }
}

public class ShareController {
    public static ShareController Instance { get; } = new ShareController();

    public void ShareText() {
        Debug.Log("Share");
    }
}

public static class AnalyticsController {
    public static List<string> l_events = new List<string>();

    public static void LogEvent(string _name) {
        l_events.Add(_name);
        Debug.Log("Event: " + _name);
    }
}

/// <summary>
/// No game server: reports are dropped, an empty restore is accepted, anything else fails.
/// </summary>
public class ClientServerController {
    public static ClientServerController Instance { get; } = new ClientServerController();

    public void ReportG(bool _b, Action _ok, Action _fail) {
        Ixnonia.Utils.Callback(_ok);
    }

    public void RestorePurchases(List<string> _l, Action _ok, Action<int, string> _fail) {
        if (_l.Count == 0) _ok();
        else _fail(-1, "no server");
    }

    public void ClaimAchievement(string _id, int _gems, Action _ok, Action<int, string> _fail) {
        _fail(-1, "no server");
    }
}

public class PUNConnectionTester {
    public static PUNConnectionTester Instance { get; } = new PUNConnectionTester();

    public void PUN_Disconnect() {
        Debug.Log("PUN: disconnected");
    }
}

public class ConnectionTester {
    public static ConnectionTester Instance { get; } = new ConnectionTester();
    public bool b_hasConnection = true;
}

public static class ApplicationChrome {
    public static void Apply() {
    }
}

/// <summary>
/// The device's local notifications: what is scheduled is held and logged.
/// </summary>
public static class LocalNotifications {
    public class Item {
        public int id;
        public int seconds;
        public string title;
        public string text;
        public string data;
    }

    public static List<Item> l_scheduled = new List<Item>();
    public static string s_openedWith;

    public static void RequestPermission() {
        Debug.Log("Notifications: permission asked");
    }

    public static void Schedule(int _id, int _seconds, string _title, string _text, string _data) {
        l_scheduled.RemoveAll(x => x.id == _id);
        l_scheduled.Add(new Item { id = _id, seconds = _seconds, title = _title, text = _text, data = _data });
        Debug.Log("Notification " + _id + " in " + _seconds + "s: " + _text);
    }

    /// <summary>
    /// Cancels all and gives the data of the one that opened the app, null when none.
    /// </summary>
    public static string CancelAll() {
        l_scheduled.Clear();
        string s = s_openedWith;
        s_openedWith = null;
        return s;
    }
}
