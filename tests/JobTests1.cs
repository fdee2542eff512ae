/*
 * xUnit scenarios drive the game as a player would: Play launches or relaunches it against a prefs
 * file, clicks widgets by scene path, sets boards and advances time with Wait, and the asserts
 * read the shared singletons reached through P, G and UI. A board is four rows of four
 * space-separated tokens, '.' for an empty cell, and Rows returns them joined by '|'. Persistence
 * is checked by keeping PlayerPrefs.path, or the path returned by Launch or Title, and launching
 * again with it, so any step that writes data must come before that relaunch.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class JobTests1 {
    /// <summary>
    /// These shorthands read Instance on every use, so after a relaunch they give whatever
    /// instances are current at that moment.
    /// </summary>
    static PlayerData P => PlayerData.Instance;
    static GameController G => GameController.Instance;
    static UIController UI => UIController.Instance;

    /// <summary>
    /// Cells are numbered row by row across four columns, so (2, 0) clicks l_cells_2 and (3, 3)
    /// clicks l_cells_15, the bottom-right corner.
    /// </summary>
    static void Cell(int _x, int _y) {
        Play.Click("l_cells_" + (_y * 4 + _x));
    }

    /// <summary>
    /// The first row of the board, e.g. "5 5 . ." when the two top-left cells hold 5s.
    /// </summary>
    static string Row0() {
        return Play.Rows().Split('|')[0];
    }

    /// <summary>
    /// A button counts as shown only when a GenericMenuViewBtn exists at that scene path; a null
    /// from Find means it is absent.
    /// </summary>
    static bool Shown(string _name) {
        return Scene.Find<GenericMenuViewBtn>(_name) != null;
    }

    [Fact]
    public void Job01_Launch() {
        // A fresh launch is a new save, so the theme picker is stacked over Start and offers a
        // select button for every configured theme.
        string prefs = Play.Launch();
        Assert.True(PlayerDataController.Instance.b_newSave);
        Assert.Equal(new List<string> { "Start", "Theme" }, Play.Views);
        Assert.Equal(Localization.Get("startSelectingTheme"), Play.Label("lbl_title"));
        foreach (string t in GameSettings.themes) Assert.True(Shown("theme_" + t + "/btn_select"));
        Play.Title(prefs);
        // The coin count is written out, yet the number must not appear literally in the prefs
        // file.
        P.i_coins = 4321;
        PlayerData.SaveAndWrite();
        Assert.DoesNotContain("4321", System.IO.File.ReadAllText(prefs));

        // Relaunching on the same file loads the save: no new-save flag, coins restored, no theme
        // picker, and no frame raised an exception.
        Play.Launch(prefs);
        Assert.False(PlayerDataController.Instance.b_newSave);
        Assert.Equal(4321, P.i_coins);
        Assert.Equal(new List<string> { "Start" }, Play.Views);
        Assert.Empty(PlayerLoop.exceptions);
    }

    [Fact]
    public void Job02_FirstThemeChoice() {
        string prefs = Play.Launch();
        // Choosing the first theme passes through the loading view; after three seconds JP is the
        // active theme and the only purchased one, and the picker is gone.
        Play.Click("theme_JP/btn_select");
        Assert.Equal(UIView.Theme_Loading_Game, Play.Top);
        Play.Wait(3f);
        Assert.Equal("JP", P.s_theme);
        Assert.Equal(new List<string> { "JP" }, P.l_purchasedThemes);
        Assert.DoesNotContain("Theme", Play.Views);

        // The choice survives a relaunch, which then opens straight on Start.
        Play.Launch(prefs);
        Assert.Equal("JP", P.s_theme);
        Assert.DoesNotContain("Theme", Play.Views);
        Assert.Equal(UIView.Start, Play.Top);
    }

    [Fact]
    public void Job03_SinglePlay() {
        Play.Game();
        // A new game starts with one to three tiles already placed.
        int filled = G.gc_tileMap.self_tileMap.GetFilledCount();
        Assert.InRange(filled, 1, 3);
        // With a board in progress, Home and then single play must offer the continue option
        // instead of starting over.
        Play.Board("3 3 . .", ". . . .", ". . . .", ". . . .");
        Play.Click("btn_home");
        Play.Click("btn_sp");
        Assert.True(UI.comp_start.b_showingCont);
        Assert.True(Shown("btn_sp_cont"));
        // A trial theme (CN) has ended: a new game goes back to the player's own theme.
        P.s_theme = "CN";
        P.beforeTrialTheme = "US";
        Play.Click("btn_sp_new");
        Play.Wait(3.5f);
        Assert.Contains("Game", Play.Views);
        Assert.Equal("US", P.s_theme);
        Assert.Null(P.beforeTrialTheme);
        Assert.True(P.d_trialThemeTime > TimeController.Instance.d_currentTime);
        // The new game replaces the old board, so none of its 3s remain, and play is running.
        Assert.DoesNotContain("3", Play.Rows());
        Assert.Equal(GameState.Playing, G.m_state);
    }

    [Fact]
    public void Job04_Playing() {
        Play.Game("1 1 . .", ". 2 2 .", ". . . .", ". . . .");
        string prefs = PlayerPrefs.path;
        // Forcing the next tile to 1 makes the move predictable: placed at (2, 0) it joins the two
        // 1s into a 2, which joins the 2s below into a 3 at the placed cell, so coins rise by 2
        // and then by 3.
        G.i_next = 1;
        int coins = P.i_coins;
        Cell(2, 0);
        Assert.Equal(". . 3 .|. . . .|. . . .|. . . .", Play.Rows());
        Assert.Equal(coins + 2 + 3, P.i_coins);
        Assert.Equal("50", Play.Label("lbl_score"));

        // A checkerboard of 1s and 2s with only (3, 3) free: that cell's neighbours are 2s, so the
        // placed 1 merges with nothing, the board fills, the state becomes Continue and the wheel
        // shows after 1.5 seconds.
        Play.Board("1 2 1 2", "2 1 2 1", "1 2 1 2", "2 1 2 .");
        G.i_next = 1;
        Cell(3, 3);
        Assert.Equal(GameState.Continue, G.m_state);
        Play.Wait(1.5f);
        Assert.Equal(UIView.Wheel, Play.Top);

        // Quitting from the wheel must still keep the highest level reached, 3 from the merge
        // above, and the seen_3 key for it.
        PlayerLoop.Quit();
        Play.Launch(prefs);
        Assert.Equal(3, P.GetCurrentHighestLevel("US"));
        Assert.True(PlayerPrefs.HasKey("seen_3"));
    }

    [Fact]
    public void Job05_Tutorial() {
        // The tutorial opens a fixed board of two 1s; completing its merge at (2, 0) returns to
        // Start without writing a Save key.
        string prefs = Play.Title();
        Play.Click("btn_tutorial");
        Assert.Equal(UIView.Game, Play.Top);
        Assert.True(UI.comp_game.go_tutorial.activeSelf);
        Assert.Equal("1 1 . .|. . . .|. . . .|. . . .", Play.Rows());
        Cell(2, 0);
        Assert.Equal(UIView.Start, Play.Top);
        Assert.False(PlayerPrefs.HasKey("Save"));

        // After the relaunch the tutorial is marked shown, so single play opens a normal game
        // without it.
        Play.Launch(prefs);
        Assert.True(P.b_showedTutorial);
        Play.Click("btn_sp");
        Assert.Contains("Game", Play.Views);
        Assert.False(UI.comp_game.b_showTutorial);

        // The tutorial leaves a saved game alone.
        if (Play.Top == UIView.Headstart_DC) Play.Click("btn_close");
        // The saved board is recorded before the tutorial runs and must come back unchanged
        // through continue.
        string rows = Play.Rows();
        Play.Click("btn_home");
        Play.Click("btn_tutorial");
        Play.Click("btn_home");
        Play.Click("btn_sp");
        Play.Click("btn_sp_cont");
        Assert.Equal(rows, Play.Rows());
    }

    [Fact]
    public void Job06_SaveAndHome() {
        Play.Game("1 2 . .", "3 . . .", ". . . .", ". . . 4");
        string prefs = PlayerPrefs.path;
        // A 2 at (2, 2) has no equal neighbour, so only that tile changes the board and the
        // next-tile value moves on; both are recorded to compare after the relaunch.
        G.i_next = 2;
        Cell(2, 2);
        string rows = Play.Rows();
        int next = G.i_next;
        Play.Click("btn_home");
        Assert.Equal(UIView.Start, Play.Top);

        Play.Launch(prefs);
        Play.Click("btn_sp");
        Play.Click("btn_sp_cont");
        Assert.Equal(UIView.Game, Play.Top);
        Assert.Equal(rows, Play.Rows());
        Assert.Equal(next, G.i_next);

        // A tile placed since the last save stays when the app is paused and killed, or when it quits.
        for (int i = 0; i < 2; i++) {
            Cell(3, i);
            rows = Play.Rows();
            // Round 0 pauses and relaunches without resuming, as if the paused app were killed,
            // and round 1 quits; each places whatever next tile is current in column 3 of rows 0
            // and 1.
            if (i == 0) PlayerLoop.Pause(true);
            else PlayerLoop.Quit();
            Play.Launch(prefs);
            Play.Click("btn_sp");
            Play.Click("btn_sp_cont");
            Assert.Equal(rows, Play.Rows());
        }
    }

    [Fact]
    public void Job07_Powers() {
        Play.Game("1 5 . .", ". . . .", ". . . .", ". . . .");
        P.i_coins = 850;
        // Item-bundle offers already made, so none pops up between the uses.
        P.b_rec_freeItemTwoTimes = P.b_rec_freeItemTwoTimesUpgrade = P.b_rec_freeItemFiveTimes = true;
        // One of the day's free upgrades is already used and one bonus upgrade item is held; the
        // loop must bring the used count to 2 and the item count to 0.
        P.b_freeItemTwoTimes_perDay = true;
        P.i_used_upgrade_free_perDay = 1;
        P.i_upgrade_extra = 1;
        // Daily free use, then the bonus item, then coins at 200 and 400.
        int[] coins = { 850, 850, 650, 250 };
        // Four upgrades on (0, 0) raise its 1 through 2, 3 and 4 to 5, giving the row "5 5 . .".
        for (int i = 0; i < 4; i++) {
            Play.Click("btn_upgrade");
            Cell(0, 0);
            Assert.Equal(coins[i], P.i_coins);
            Assert.Equal(i == 0 ? 1 : 0, P.i_upgrade_extra);
        }
        Assert.Equal(2, P.i_used_upgrade_free_perDay);
        Assert.Equal("5 5 . .", Row0());
        // With the daily free-item offer off, renew is refused with the cannot_use message.
        P.b_freeItemTwoTimes_perDay = false;
        Play.Click("btn_renew");
        Assert.Equal(Localization.Get("cannot_use"), Play.Label("lbl_msg"));
        Play.Click("btn_ok");

        // A 1 at (2, 0) finds no equal neighbour, a 5 being to its left; after renew the row is
        // expected without it, and removing the 5 at (1, 0) leaves one 5 with the coins at 0.
        G.i_next = 1;
        Cell(2, 0);
        Play.Click("btn_renew");
        Assert.Equal("5 5 . .", Row0());
        Play.Click("btn_remove");
        Cell(1, 0);
        Assert.Equal("5 . . .", Row0());
        Assert.Equal(0, P.i_coins);

        // With no coins, rewind offers a purchase labelled 50; watching the ad instead counts one
        // ad, is expected to pay 450 coins and takes back the 1 just placed.
        G.i_next = 1;
        Cell(2, 0);
        int ads = AdsController.Instance.i_shown;
        Play.Click("btn_rewind");
        Assert.Equal("50", Play.Label("lbl_gem"));
        Play.Click("btn_ad");
        Assert.Equal(ads + 1, AdsController.Instance.i_shown);
        Play.Click("btn_ok");
        Assert.Equal(450, P.i_coins);
        Assert.Equal("5 . . .", Row0());
        // A second offer, a second later, pays again.
        P.i_coins = 0;
        Cell(2, 0);
        Play.Wait(1f);
        Play.Click("btn_rewind");
        Play.Click("btn_ad");
        Assert.Equal(ads + 2, AdsController.Instance.i_shown);
        Play.Click("btn_ok");

        // Out of coins, an upgrade asks for 800 and confirming opens the store view.
        P.i_coins = 0;
        Play.Click("btn_upgrade");
        Assert.Equal("800", Play.Label("lbl_gem"));
        Play.Click("btn_ok");
        Assert.Equal(UIView.IAP, Play.Top);
    }

    /// <summary>
    /// Leaves the game full with no merge possible: the checkerboard's only gap, (3, 3), gets a 1
    /// beside two 2s, and the 1.5-second wait lets the end-of-game flow move on.
    /// </summary>
    static void FillBoard() {
        Play.Board("1 2 1 2", "2 1 2 1", "1 2 1 2", "2 1 2 .");
        G.i_next = 1;
        Cell(3, 3);
        Play.Wait(1.5f);
    }

    [Fact]
    public void Job08_Continue() {
        Play.Game();
        int coins = P.i_coins;
        FillBoard();
        Assert.Equal(UIView.Wheel, Play.Top);
        // Closing the wheel first asks whether to use an item; yes returns to the running game.
        Play.Click("btn_close");
        Assert.Equal(Localization.Get("useItem_beforeGameover"), Play.Label("lbl_msg"));
        Play.Click("btn_yes");
        Assert.Equal(UIView.Game, Play.Top);
        Assert.Equal(GameState.Playing, G.m_state);

        // Seeding Random fixes the wheel's pick for the ad spin that follows.
        UnityEngine.Random.InitState(3);
        FillBoard();
        int ads = AdsController.Instance.i_shown;
        Play.Click("btn_watch");
        Play.Wait(2.5f);
        Assert.Equal(ads + 1, AdsController.Instance.i_shown);
        // The wheel picked Rewind (seeded): the last tile is taken back for free.
        Assert.Equal("1 2 1 2|2 1 2 1|1 2 1 2|2 1 2 .", Play.Rows());
        Assert.Equal(coins, P.i_coins);
        Assert.Equal(GameState.Playing, G.m_state);

        // On a third full board the item question comes at once; no leads to game over, then the
        // result after 2 seconds with one completed game counted, and Home must leave Start at the
        // bottom of the view stack.
        FillBoard();
        Assert.Equal(Localization.Get("useItem_beforeGameover"), Play.Label("lbl_msg"));
        Play.Click("btn_no");
        Assert.Equal(UIView.GameOver, Play.Top);
        Play.Wait(2f);
        Assert.Equal(UIView.Result, Play.Top);
        Assert.True(Shown("btn_retry"));
        Assert.Equal(1, P.i_completedGames);
        Play.Click("btn_home");
        Assert.Equal("Start", Play.Views[0]);
    }

    [Fact]
    public void Job09_Ufo() {
        Play.Game("1 3 . .", "2 . . .", ". . . .", ". . . .");
        // These seed and position values fix the free UFO wheel on Renew.
        P.seed_free_type = 3; P.pos_free_type = 0;
        P.seed_free = 2; P.pos_free = 0;
        int coins = P.i_coins;
        Play.Click("btn_ufo");
        Assert.Equal(UIView.Wheel, Play.Top);
        Play.Click("btn_spin");
        Play.Wait(2f);
        Assert.Equal(Localization.Get("reward_Renew"), Play.Label("lbl_result"));
        Play.Click("btn_ask_yes");
        Assert.Equal(UIView.Game, Play.Top);
        // Renew is expected to clear the 1 and the 2 and keep the 3, at no coin cost.
        Assert.Equal(". 3 . .|. . . .|. . . .|. . . .", Play.Rows());
        Assert.Equal(coins, P.i_coins);

        // A click count of 2 plus a seeded Random makes the next UFO an ad spin; its result label
        // must name exactly the coins gained.
        P.seed_AD_type = 2; P.pos_AD_type = 0;
        P.i_ufo_clicked = 2;
        UnityEngine.Random.InitState(1);
        int ads = AdsController.Instance.i_shown;
        Play.Click("btn_ufo");
        Play.Click("btn_watch");
        Assert.Equal(ads + 1, AdsController.Instance.i_shown);
        Play.Wait(2f);
        string won = Play.Label("lbl_result");
        Play.Wait(1f);
        Assert.Equal(UIView.Game, Play.Top);
        Assert.Equal(Localization.Get("reward_gem_" + (P.i_coins - coins)), won);

        // Every sixth UFO is the store offer; unpaid it grants nothing, paid it adds its gems.
        P.i_ufo_clicked = 5;
        coins = P.i_coins;
        Play.Click("btn_ufo");
        Assert.Equal(UIView.UFO_IAP, Play.Top);
        Assert.Equal("-50%", Play.Label("lbl_discount"));
        // Without b_testPays the purchase grants nothing; with it, one buy adds 3300.
        Play.Click("btn_buy");
        Assert.Equal(coins, P.i_coins);
        IAPController.GetInstance().b_testPays = true;
        Play.Click("btn_buy");
        Assert.Equal(coins + 3300, P.i_coins);
    }

    [Fact]
    public void Job10_DailyReward() {
        string prefs = Play.Title();
        // A daily reward time of 0 is already due; with triple daily on, the next launch pays 300
        // and resets the day's free-use counters to 0.
        P.b_tripleDaily = true;
        P.d_dailyReward = 0;
        P.i_used_upgrade_free_perDay = 2;
        P.i_used_rewind_free_perDay = 1;
        int coins = P.i_coins;
        // Written out before relaunching, since Launch loads from the prefs file.
        PlayerData.SaveAndWrite();

        Play.Launch(prefs);
        Play.Wait(0.5f);
        Assert.Equal(UIView.Daily_Reward, Play.Top);
        Assert.Equal("300", Play.Label("lbl_coins"));
        Assert.Equal(coins + 300, P.i_coins);
        Assert.Equal(0, P.i_used_upgrade_free_perDay + P.i_used_rewind_free_perDay);
        Play.Click("btn_ok");
        Assert.Equal(UIView.Start, Play.Top);

        // A second launch on the same day shows no reward and pays nothing more; the next reward
        // falls at the next local midnight, as a Unix timestamp.
        Play.Launch(prefs);
        Play.Wait(0.5f);
        Assert.Equal(new List<string> { "Start" }, Play.Views);
        Assert.Equal(coins + 300, P.i_coins);
        Assert.Equal(Ixnonia.Utils.DateTimeToUnixTimestamp(System.DateTime.Now.Date.AddDays(1)), P.d_dailyReward);

        // A reward that falls due while the app is in the background is offered when it comes back.
        PlayerLoop.Pause(true);
        P.d_dailyReward = 0;
        PlayerLoop.Pause(false);
        Play.Wait(0.5f);
        Assert.Equal(UIView.Daily_Reward, Play.Top);
    }

    [Fact]
    public void Job11_Headstart() {
        Play.Title();
        // With the tutorial done, highest US level 6 and all themes owned, single play offers a
        // head start at that level; the ad grants a 6 on the board and counts one head start.
        P.b_showedTutorial = true;
        P.SetCurrentHighestLevel(6, "US");
        P.b_allTheme = true;
        P.d_doubleCoin = TimeController.Instance.d_currentTime + 3600;
        int ads = AdsController.Instance.i_shown;
        Play.Click("btn_sp");
        Assert.Equal(UIView.Headstart_Upgrade, Play.Top);
        Assert.Equal("6", Play.Label("lbl_level"));
        Play.Click("btn_watch");
        Assert.Equal(ads + 1, AdsController.Instance.i_shown);
        Assert.Contains("6", Play.Rows());
        Assert.Equal(1, P.i_headstart);
        Assert.Equal(UIView.Game, Play.Top);

        // One head start short of i_rec_bundle1, the next head start reaches the threshold, so
        // bundle 1 is offered instead of the game.
        P.i_headstart = GameSettings.Instance.config.i_rec_bundle1 - 1;
        Play.Click("btn_home");
        Play.Click("btn_sp");
        Play.Click("btn_sp_new");
        Play.Click("btn_watch");
        Assert.Equal(UIView.Popup_Bundle, Play.Top);
        Assert.Equal(Localization.Get("desc_bundle1"), Play.Label("lbl_desc"));
    }

    [Fact]
    public void Job12_Themes() {
        Play.Title();
        // The request count is taken first, so only this test's store requests are compared.
        int req = IAPController.GetInstance().l_requests.Count;
        Play.Click("btn_theme");
        Assert.Equal(UIView.Theme, Play.Top);
        Assert.True(Shown("theme_US/btn_select"));
        Assert.False(Shown("theme_CN/btn_select"));
        // CN is bought with coins, leaving 100; JP then cannot be paid and shows the gem popup
        // with 900.
        Play.Click("theme_CN/btn_coin");
        Assert.True(P.IsThemeUnlocked("CN"));
        Assert.Equal(100, P.i_coins);
        Assert.True(Shown("theme_CN/btn_select"));

        Play.Click("theme_JP/btn_coin");
        Assert.Equal(UIView.Popup_Gem, Play.Top);
        Assert.Equal("900", Play.Label("lbl_gem"));
        Play.Click("btn_no");
        // Store buttons only record their product IDs, so without payment JP stays locked and the
        // theme view stays on top.
        Play.Click("theme_JP/btn_iap");
        Play.Click("btn_buyAll/btn_iap");
        Assert.Equal(new List<string> { "theme_JP", "bundle_theme_all" }, IAPController.GetInstance().l_requests.GetRange(req, 2));
        Assert.False(P.IsThemeUnlocked("JP"));
        Assert.Equal(UIView.Theme, Play.Top);

        // Switching to CN warns that progress resets; yes loads it and ends on Start.
        Play.Click("theme_CN/btn_select");
        Assert.Equal(Localization.Get("resetProgressWarning"), Play.Label("lbl_msg"));
        Play.Click("btn_yes");
        Assert.Equal(UIView.Theme_Loading_Game, Play.Top);
        Play.Wait(2.5f);
        Assert.Equal("CN", P.s_theme);
        Assert.Equal(UIView.Start, Play.Top);
    }
}
