/*
 * More xUnit scenarios on the same harness cover the shop, settings, language, saved profile,
 * notifications, rating, gift codes, achievements, multiplayer, back and quit, profile rules, two
 * standalone components and the bundle offers. Each test starts the game with Play.Title,
 * Play.Game or Play.Launch and then clicks widgets by scene path. Several tests change static or
 * singleton state (the language, the connection flag, a callback, Console.Error) and put it back
 * in a finally block or right after use, because every test shares that state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class JobTests2 {
    /// <summary>
    /// Reads PlayerData.Instance on every use, so after a relaunch it gives the current data.
    /// </summary>
    static PlayerData D {
        get { return PlayerData.Instance; }
    }

    /// <summary>
    /// The Wait(0) gives work triggered by the pause change a frame to run before the asserts.
    /// </summary>
    static void Pause(bool _b) {
        PlayerLoop.Pause(_b);
        Play.Wait(0);
    }

    // A new player's game ends on a full board with no merge; declined continue, then Home from Result.
    static void FinishGame() {
        Play.Game("3 4 3 4", "4 3 4 3", "3 4 3 4", "4 3 4 .");
        Play.Click("l_cells_15");
        // The waits give the wheel 1.5 seconds and the game-over screen 2 seconds to appear; the
        // last Wait(0) lets the return to Start settle.
        Play.Wait(1.5f);
        Play.Click("btn_close");
        Play.Click("btn_no");
        Play.Wait(2f);
        Assert.Equal(UIView.Result, Play.Top);
        Play.Click("btn_home");
        Play.Wait(0);
    }

    [Fact]
    public void Job13_Shop_ListsPacksAndBundlesAndBuysThroughTheStore() {
        Play.Title();
        IAPController store = IAPController.GetInstance();
        // Cleared so the exact list of product requests made by this test can be compared.
        store.l_requests.Clear();
        List<UIView> added = new List<UIView>();
        // Views are recorded as they are added, because the Connecting view is already gone by the
        // time the click returns.
        UIController.Instance.OnAddedView += added.Add;
        Play.Click("btn_shop");
        Assert.Equal(UIView.IAP, Play.Top);
        Assert.Equal("coinPack2", Play.Label("btn_IAP(Clone)#1/lbl_d"));
        Assert.Equal(store.getProductByIAPID("coinPack2").metadata.localizedPriceString, Play.Label("btn_IAP(Clone)#1/lbl_price"));
        int coins = D.i_coins;
        // An unpaid purchase sends a request and returns to the shop with the coins unchanged.
        Play.Click("btn_IAP(Clone)#1/btn");
        Assert.Contains(UIView.Connecting, added);
        Assert.Equal(new[] { "coinPack2" }, store.l_requests);
        Assert.Equal(UIView.IAP, Play.Top);
        Assert.Equal(coins, D.i_coins);

        // With test payment on, coinPack2 adds 3300, and the newbie bundle then adds 5000 more
        // plus 10 rewind items.
        store.b_testPays = true;
        Play.Click("btn_IAP(Clone)#1/btn");
        Assert.Equal(coins + 3300, D.i_coins);
        Assert.Equal(UIView.Popup_Gem, Play.Top);
        Assert.Equal("3300", Play.Label("lbl_gem"));
        Play.Click("btn_ok");
        Play.Click("btn_type_pack");
        Assert.Equal("bundle_newbie", Play.Label("btn_bundle(Clone)/lbl_d"));
        Play.Click("btn_bundle(Clone)/btn");
        Assert.Equal(10, D.i_rewind_extra);
        Assert.Equal(coins + 8300, D.i_coins);
        Assert.Equal(UIView.IAP, Play.Top);
        // The newbie bundle is once per lifetime: the refreshed list starts with the next one.
        Assert.Equal("bundle_daily", Play.Label("btn_bundle(Clone)/lbl_d"));
    }

    [Fact]
    public void Job14_Settings_TogglesSliderQualityVersionRestoreAndClose() {
        Play.Title();
        Play.Click("btn_settings");
        Assert.Equal(UIView.Settings, Play.Top);
        Assert.Equal("v" + PlatformSettings.currentPlatform.version, Play.Label("lbl_ver"));
        Play.Click("btn_bgm");
        Play.Click("btn_sfx");
        Play.Click("btn_notif");
        Assert.False(AudioController.IsMusicOn);
        Assert.False(AudioController.IsSoundOn);
        Assert.False(D.b_notif);
        Assert.Equal("toggle_off", Scene.Find<UISprite>("spr_notif").spriteName);
        // Moving the slider to its end gives a sensitivity of 0.1, checked to three decimals,
        // after one frame.
        Scene.Find<UISlider>("sld_sen").value = 1f;
        Play.Wait(0);
        Assert.Equal(0.1f, D.f_sen, 3);
        bool q = D.b_quality;
        // The quality label names the new setting: normal after turning high off, high after
        // turning it on.
        Play.Click("btn_quality");
        Assert.Equal(!q, D.b_quality);
        Assert.Equal(Localization.Get(q ? "normal" : "high"), Play.Label("lbl_quality"));
        // Escape and the close button must both leave only Start.
        Play.Escape();
        Assert.Equal(UIView.Start, Play.Top);
        Play.Click("btn_settings");
        Play.Click("btn_close");
        Assert.Equal(new List<string> { "Start" }, Play.Views);
        Play.Click("btn_settings");
        // Restore reports success in a popup and leaves no Connecting view behind.
        Play.Click("btn_restore");
        Assert.Equal(UIView.Popup, Play.Top);
        Assert.Equal(Localization.Get("restoreSuccess"), Play.Label("lbl_msg"));
        Assert.DoesNotContain("Connecting", Play.Views);

        // A restore during a game saves it before the title is shown again.
        Play.Game("1 2 . .", ". . . .", ". . . .", ". . . .");
        Play.Click("btn_settings");
        Play.Click("btn_restore");
        Play.Click("btn_ok");
        Play.Click("btn_sp");
        Play.Click("btn_sp_cont");
        Assert.Equal("1 2 . .", Play.Rows().Split('|')[0]);
    }

    [Fact]
    public void Job15_Language_ListsLanguagesSwitchesTextsAndStoresTheChoice() {
        string prefs = Play.Title();
        // Localization.language is static, so the finally sets English back for the other tests.
        try {
            Play.Click("btn_settings");
            Play.Click("btn_lang");
            Assert.Equal(UIView.Settings_Language, Play.Top);
            Assert.Equal("English", Play.Label("prefab_btn(Clone)/lbl"));
            Assert.Equal("简体中文", Play.Label("prefab_btn(Clone)#1/lbl"));
            // The button for the current language must not be clickable.
            Assert.False(Scene.Click("prefab_btn(Clone)/btn"));
            Play.Click("prefab_btn(Clone)#1/btn");
            Assert.Equal(UIView.Settings, Play.Top);
            Assert.Equal("s.chinese", Localization.language);
            Play.Click("btn_close");
            Play.Click("btn_settings");
            Assert.Equal("简体中文", Play.Label("lbl_lang"));
            Assert.Equal("普通", Play.Label("lbl_quality"));
            // English is set in memory only, so the relaunch must bring back the stored Chinese
            // choice from prefs.
            Localization.language = "english";
            Play.Launch(prefs);
            Assert.Equal("s.chinese", Localization.language);
        } finally {
            Localization.language = "english";
        }
    }

    [Fact]
    public void Job16_Profile_CoinsSettingsThemesAndProgressSurviveARestart() {
        Play.Game("3 3 . .", ". . . .", ". . . .", ". . . .");
        string prefs = PlayerPrefs.path;
        // A 3 at (2, 0) merges with the two 3s into a 4, which sets the highest US level and marks
        // building 4 as seen.
        GameController.Instance.i_next = 3;
        Play.Click("l_cells_2");
        string rows = Play.Rows();
        Play.Click("btn_home");
        Play.Click("btn_theme");
        Play.Click("theme_CN/btn_coin");
        Play.Click("btn_back");
        Play.Click("btn_settings");
        Play.Click("btn_notif");
        Play.Click("btn_close");
        int coins = D.i_coins;
        // The expected balance is 1104 minus the 1000 spent on CN, that is 104.
        Assert.Equal(1104 - 1000, coins);

        Play.Launch(prefs);
        Assert.False(PlayerDataController.Instance.b_newSave);
        Assert.Equal(coins, D.i_coins);
        Assert.False(D.b_notif);
        Assert.True(D.IsThemeUnlocked("CN"));
        Assert.Equal(4, D.GetCurrentHighestLevel("US"));
        Assert.True(PlayerData.HasSeenBuilding(4, "US"));
        Play.Click("btn_sp");
        Play.Click("btn_sp_cont");
        Assert.Equal(UIView.Game, Play.Top);
        Assert.Equal(rows, Play.Rows());

        // Marking the save as from version 0.9 makes the next launch a version change: the version
        // is updated, the per-version game count and the rating flags reset, and the lifetime
        // count is kept.
        D.s_version = "0.9";
        D.i_completedGames = D.i_completedGamesThisVersion = 3;
        D.b_askedRating = D.b_ratingLater = true;
        PlayerData.SaveAndWrite();
        Play.Launch(prefs);
        Assert.True(PlayerDataController.Instance.b_newVersion);
        Assert.Equal(PlatformSettings.currentPlatform.version, D.s_version);
        Assert.Equal(0, D.i_completedGamesThisVersion);
        Assert.Equal(3, D.i_completedGames);
        Assert.False(D.b_askedRating || D.b_ratingLater);
    }

    [Fact]
    public void Job17_Notifications_ScheduledOnPauseAndQuitCancelledOnResume() {
        Play.Title();
        CharData c = D.GetCharData(Chars.wolverine);
        // Two energy units with the next due in 120 seconds give the energy notification a delay
        // that can be computed.
        c.i_energyLeft = 2;
        c.d_energyRefresh = TimeController.Instance.d_currentTime + 120;
        LocalNotifications.l_scheduled.Clear();
        Pause(true);
        var l = LocalNotifications.l_scheduled;
        Assert.Equal(new[] { 2, 3, 4, 5, 6 }, l.ConvertAll(x => x.id));
        // 604800 and 2592000 seconds are 7 and 30 days.
        Assert.Equal(604800, l.Find(x => x.id == 3).seconds);
        Assert.Equal(2592000, l.Find(x => x.id == 5).seconds);
        Assert.Equal(Localization.Get("long_time_no_login_notification"), l.Find(x => x.id == 4).text);
        // Energy: 120 s to the next unit plus a 600 s refresh for each of the other two missing.
        Assert.InRange(l.Find(x => x.id == 6).seconds, 1315, 1320);
        // The energy range ends at 1320 and starts 5 seconds lower to allow for time already
        // passed; notification 2 must fall within a day.
        Assert.InRange(l.Find(x => x.id == 2).seconds, 1, 86400);
        AnalyticsController.l_events.Clear();
        // Resuming as if opened from the 7-day notification cancels every scheduled one and logs
        // the notification's data as an analytics event.
        LocalNotifications.s_openedWith = "notif_7days";
        Pause(false);
        Assert.Empty(LocalNotifications.l_scheduled);
        Assert.Contains("notif_7days", AnalyticsController.l_events);
        // Quitting must schedule them again.
        PlayerLoop.Quit();
        Assert.Contains(LocalNotifications.l_scheduled, x => x.data == "notif_30days");
    }

    [Fact]
    public void Job18_RatingAndComment_YesPays1000AndTheCommentIsSent() {
        FinishGame();
        Assert.Equal(UIView.Popup_Rating, Play.Top);
        int coins = D.i_coins;
        // Yes on the rating popup pays 1000 coins and shows them in the gem popup.
        Play.Click("btn_yes");
        Assert.Equal(coins + 1000, D.i_coins);
        Assert.Equal(UIView.Popup_Gem, Play.Top);
        Assert.Equal("1000", Play.Label("lbl_gem"));
        Assert.True(D.b_askedRating);

        FinishGame();
        Play.Click("btn_comment");
        Assert.Equal(UIView.Popup_Comment, Play.Top);
        // Turning toggle 0 on gives gameplay=true while control stays false.
        Play.Click("l_toggles_0");
        Assert.Equal("toggle_on", Scene.Find<UISprite>("l_spr_toggles_0").spriteName);
        Scene.Find<UIInput>("inp_comment").value = "too slow";
        // The comment request is expected on Console.Error, so that stream is redirected to a
        // StringWriter for the click and always restored in the finally.
        TextWriter err = Console.Error;
        StringWriter log = new StringWriter();
        Console.SetError(log);
        try {
            Play.Click("btn_send");
        } finally {
            Console.SetError(err);
        }
        Assert.Contains("submitComment?gameplay=true&control=false", log.ToString());
        // The space in "too slow" is sent form-encoded as '+'.
        Assert.Contains("comment=too+slow&lang=english", log.ToString());
        Assert.Equal(UIView.Start, Play.Top);
        Assert.True(D.b_askedRating);
    }

    [Fact]
    public void Job19_GiftCode_RefusedOfflineAndGrantedGems() {
        Play.Title();
        // The finally restores the shared connection flag even when an assert fails.
        try {
            Play.Click("btn_gift");
            // With a connection the code gets a failure popup; with the flag off, the no_internet
            // message.
            Scene.Find<UIInput>("inp_code").value = "CODE1";
            Play.Click("btn");
            Assert.Equal(UIView.Popup, Play.Top);
            Assert.Equal("兑换失败", Play.Label("lbl_msg"));
            Play.Click("btn_ok");
            ConnectionTester.Instance.b_hasConnection = false;
            Play.Click("btn");
            Assert.Equal(Localization.Get("no_internet"), Play.Label("lbl_msg"));
            Play.Click("btn_ok");
            int coins = D.i_coins;
            // Completion is triggered directly with success and 250; after a frame the coins rise
            // by 250, the gem popup shows and the gift-code view is closed.
            UIController.Instance.Gift_Code_Done(true, 250);
            Play.Wait(0);
            Assert.Equal(coins + 250, D.i_coins);
            Assert.Equal(UIView.Popup_Gem, Play.Top);
            Assert.DoesNotContain("Gift_Code", Play.Views);
        } finally {
            ConnectionTester.Instance.b_hasConnection = true;
        }
    }

    [Fact]
    public void Job20_Achievements_ListedAndACompletedOneClaimed() {
        Play.Title();
        // Adding 10 to the UFO achievement completes it, while the cont achievement in the next
        // row stays incomplete and has no claim button.
        AchievementController.Instance.Add(AchievementController.s_ufo, 10);
        int coins = D.i_coins;
        Play.Click("btn_ach");
        Assert.Equal(UIView.Achievement, Play.Top);
        Assert.Equal(Localization.Get("ach_ufo"), Play.Label("prefab_row(Clone)/lbl_name"));
        Assert.Equal(Localization.Get("ach_cont"), Play.Label("prefab_row(Clone)#1/lbl_name"));
        Assert.Null(Scene.Find<GenericMenuViewBtn>("prefab_row(Clone)#1/btn_claim"));
        // Claiming pays 100, resets the progress to 0/10 and removes the claim button.
        Play.Click("prefab_row(Clone)/btn_claim");
        Assert.Equal(coins + 100, D.i_coins);
        Assert.Equal("0/10", Play.Label("prefab_row(Clone)/lbl_progress"));
        Assert.Null(Scene.Find<GenericMenuViewBtn>("prefab_row(Clone)/btn_claim"));
    }

    [Fact]
    public void Job21_Multiplayer_SearchCancelSurvivalPowersAndResultHome() {
        Play.Title();
        Play.Click("btn_mp");
        Assert.Equal(UIView.MP_Start, Play.Top);
        Play.Click("btn_search");
        Assert.Equal(UIView.MP_Search, Play.Top);
        Play.Click("btn_cancel");
        Assert.Equal(UIView.MP_Start, Play.Top);

        // No game server: the survival game is entered as its start would leave it.
        GameController.Instance.m_state = GameState.Playing;
        UIController_MP.Instance.Surv_Start();
        // The frame lets the survival start run before the board is set.
        Play.Wait(0);
        Play.Board("0 5 . .", ". . . .", ". . . .", ". . . .");
        int coins = D.i_coins;
        // These stone and remove taps are expected to end on an empty board, with i_cost_remove
        // charged once.
        Play.Click("btn_stone");
        Play.Click("l_cells_1");
        Play.Click("l_cells_0");
        Play.Click("btn_remove");
        Play.Click("l_cells_1");
        Assert.Equal(". . . .|. . . .|. . . .|. . . .", Play.Rows());
        Assert.Equal(coins - GameSettings.Instance.i_cost_remove, D.i_coins);
        Play.Board("5 . . .", ". . . .", ". . . .", ". . . .");
        // With only 10 coins, remove opens the gem popup instead.
        D.i_coins = 10;
        Play.Click("btn_remove");
        Assert.Equal(UIView.Popup_Gem, Play.Top);

        // The result view is added directly; Home from it must take it off the view stack.
        UIController.Instance.AddViewOnTop(UIView.Surv_Result);
        Play.Wait(0);
        Play.Click("btn_home");
        Assert.DoesNotContain("Surv_Result", Play.Views);
    }

    [Fact]
    public void Job22_BackAndQuit_EscapeClosesViewsThePanelThenQuitsSavingPlay() {
        Play.Game("1 . . .", ". . . .", ". . . .", ". . . .");
        Play.Click("btn_settings");
        // Escape closes settings and goes back to the game.
        Play.Escape();
        Assert.Equal(UIView.Game, Play.Top);
        Play.Click("l_cells_5");
        Play.Click("btn_home");
        Play.Click("btn_sp");
        Assert.True(UIController.Instance.comp_start.b_showingCont);
        // On Start, the first Escape hides the continue panel and only the second one requests
        // quit.
        Play.Escape();
        Assert.False(UIController.Instance.comp_start.b_showingCont);
        Assert.False(Application.isQuitRequested);
        Play.Escape();
        Assert.True(Application.isQuitRequested);

        string prefs = PlayerPrefs.path;
        Play.Launch(prefs);
        Play.Click("btn_sp");
        Play.Click("btn_sp_cont");
        Play.Click("l_cells_10");
        string rows = Play.Rows();
        // UIController.Quit must save the tile just placed at cell 10, as the relaunch shows.
        UIController.Instance.Quit();
        Assert.True(Application.isQuitRequested);
        Play.Launch(prefs);
        Play.Click("btn_sp");
        Play.Click("btn_sp_cont");
        Assert.Equal(rows, Play.Rows());
    }

    [Fact]
    public void Job23_ProfileRules_SurviveARestart() {
        string prefs = Play.Title();
        D.UnlockChar("c2");
        D.UnlockCharSkin("c2", "s2_2");
        D.AddCharExp("c2", 50);
        D.LvlUpChar("c2");
        int lvUp = 0;
        // The level-up callback is static, so it is captured for this one call and set back to
        // null right after.
        PlayerDataController.OnMPLvlUp = lv => lvUp = lv;
        // 250 experience gives exactly one level: level 2, after which no further level-up is
        // possible.
        D.AddExp(250f);
        Assert.True(D.CanLvlUp());
        D.LvlUp();
        PlayerDataController.OnMPLvlUp = null;
        Assert.Equal(2, lvUp);
        Assert.False(D.CanLvlUp());
        // Of two ad counts recorded for surv, the later one, 3, is kept.
        D.UpdateAdCount("surv", 2);
        D.UpdateAdCount("surv", 3);
        D.AddMerged(4);
        PlayerData.SetSeenBuilding(5, "CN");
        Assert.False(D.b_quality);
        // A sale is added but must not survive the relaunch.
        D.AddSaleData(new SaleData { ID = "theme_CN", f_priceOff_pc = 30 });
        PlayerData.SaveAndWrite();

        Play.Launch(prefs);
        Assert.Equal(2, D.GetCharData("c2").i_lvl);
        Assert.False(D.IsCharSkinLocked("c2", "s2_2"));
        Assert.Equal(2, D.i_mpLv);
        Assert.Equal(3, D.GetCurrentAdCount("surv"));
        Assert.Equal(1, D.l_mergedBuildings[4]);
        Assert.Empty(D.l_sales);
        // Clearing the static seen-building cache makes the lookups read the saved data, which
        // must keep building 5 seen for CN only.
        PlayerData.d_seenBuilding.Clear();
        Assert.True(PlayerData.HasSeenBuilding(5, "CN"));
        Assert.False(PlayerData.HasSeenBuilding(5, "US"));
        // ClearMerged must leave all 17 counters at zero.
        D.ClearMerged();
        Assert.Equal(new int[17], D.l_mergedBuildings.ToArray());
    }

    [Fact]
    public void Job24_StatusViewBadgeAndTextureUsingChecker() {
        Play.Launch();
        // The status view is checked on its own: name and ID from Init, the crown following
        // SetRank, the name changed, and UsedPower raising no exception.
        StatusView_mp s = new GameObject("status").AddComponent<StatusView_mp>();
        Scene.Fill(s);
        s.Init("p1", "Ann");
        Assert.Equal("p1", s.ID);
        Assert.Equal("Ann", s.lbl_name.text);
        Assert.False(s.go_crown.activeSelf);
        s.SetRank(true);
        Assert.True(s.go_crown.activeSelf);
        s.SetRank(false);
        Assert.False(s.go_crown.activeSelf);
        s.UpdateName("Bob");
        Assert.Equal("Bob", s.lbl_name.text);
        s.UsedPower(GC.GC_Power.Type.Remove);
        Assert.Empty(PlayerLoop.exceptions);

        TextureUsingChecker t = new GameObject("checker").AddComponent<TextureUsingChecker>();
        Scene.Fill(t);
        // A texture on an inactive child under go_root must still be found by
        // searchUIButtonOffset, and both the child and the root keep their active states
        // afterwards.
        GameObject hidden = new GameObject("hidden");
        hidden.transform.SetParent(t.go_root.transform);
        Texture tex = new Texture { name = "atlas" };
        hidden.AddComponent<UITexture>().mainTexture = tex;
        hidden.SetActive(false);
        t.gameObject.SendMessage("searchUIButtonOffset");
        Assert.Contains(tex, t.list_t);
        Assert.False(hidden.activeSelf);
        Assert.True(t.go_root.activeSelf);
    }

    [Fact]
    public void RatingLaterAsksAgainOnlyAfterADay() {
        FinishGame();
        Assert.Equal(UIView.Popup_Rating, Play.Top);
        // Later sets b_ratingLater, and returning to Start from the tutorial does not ask again
        // straight away.
        Play.Click("btn_later");
        Assert.Equal(UIView.Start, Play.Top);
        Assert.True(D.b_ratingLater);
        Play.Click("btn_tutorial");
        Play.Click("btn_home");
        Play.Wait(0);
        Assert.Equal(UIView.Start, Play.Top);
        // Moving the ask time a day back makes the next return to Start show the rating popup.
        D.d_askForRatingTime -= 86400;
        Play.Click("btn_tutorial");
        Play.Click("btn_home");
        Play.Wait(0);
        Assert.Equal(UIView.Popup_Rating, Play.Top);
    }

    [Fact]
    public void NotificationsOffSchedulesNothingOnPauseOrQuit() {
        Play.Title();
        Play.Click("btn_settings");
        // With notifications off, neither pause nor quit schedules anything; turning them back on
        // brings the 7-day one back on the next pause.
        Play.Click("btn_notif");
        LocalNotifications.l_scheduled.Clear();
        Pause(true);
        PlayerLoop.Quit();
        Assert.Empty(LocalNotifications.l_scheduled);
        Play.Click("btn_notif");
        Pause(true);
        Assert.Contains(LocalNotifications.l_scheduled, x => x.data == "notif_7days");
    }

    [Fact]
    public void TitleOffersTheNextBundleEveryThreeDaysAtMost() {
        string prefs = Play.Title();
        Assert.Equal(UIView.Start, Play.Top);
        // A profile created 3.1 days ago gets bundle 1 offered at launch.
        D.d_creationTime -= 3.1 * 86400;
        PlayerData.SaveAndWrite();
        Play.Launch(prefs);
        Assert.Equal(UIView.Popup_Bundle, Play.Top);
        Assert.Equal(Localization.Get("desc_bundle1"), Play.Label("lbl_desc"));
        IAPController.GetInstance().l_requests.Clear();
        // Buying without payment only records the bundle1 request and keeps the popup open.
        Play.Click("btn_buy");
        Assert.Equal(new[] { "bundle1" }, IAPController.GetInstance().l_requests);
        Assert.Equal(UIView.Popup_Bundle, Play.Top);
        Play.Click("btn_close");
        // Right after that, a relaunch shows no offer.
        Play.Launch(prefs);
        Assert.Equal(UIView.Start, Play.Top);

        // With bundle 1 owned and the last offer time 3.1 days back, the next launch offers bundle
        // 2 and marks it offered.
        D.d_rec_bundle2_bundle3 -= 3.1 * 86400;
        D.b_bundle1 = true;
        PlayerData.SaveAndWrite();
        Play.Launch(prefs);
        Assert.Equal(UIView.Popup_Bundle, Play.Top);
        Assert.Equal(Localization.Get("desc_bundle2"), Play.Label("lbl_desc"));
        Assert.True(D.b_rec_bundle2);
    }

    [Fact]
    public void PaidPowerUsesOfferTheFreeItemBundle() {
        Play.Game(". . . .", ". . . .", ". . . .", ". . . .");
        // Enough coins that every rewind in the loop can be paid.
        D.i_coins = 5000;
        int n = GameSettings.Instance.config.i_rec_freeItem;
        // Each round places a tile at cell 0 and rewinds it away, so the cell is free again for
        // the next round; after i_rec_freeItem rounds the free-item bundle is offered.
        for (int i = 0; i < n; i++) {
            Assert.Equal(UIView.Game, Play.Top);
            Play.Click("l_cells_0");
            Play.Click("btn_rewind");
        }
        Assert.Equal(UIView.Popup_Bundle, Play.Top);
        Assert.Equal(Localization.Get("desc_freeItemTwoTimesSale"), Play.Label("lbl_desc"));
        Assert.True(D.b_rec_freeItemTwoTimes);
        IAPController.GetInstance().b_testPays = true;
        // Paying for the bundle turns on the two daily free uses, shown as "free 2" on the rewind
        // button.
        Play.Click("btn_buy");
        Assert.Equal(UIView.Game, Play.Top);
        Assert.True(D.b_freeItemTwoTimes_perDay);
        Assert.Equal(Localization.Get("free") + " 2", Play.Label("lbl_rewind"));
    }
}
