/*
 * Drives the game's rules through the Play and Scene helpers and checks the results on the shared
 * PlayerData and GameController singletons. Each test begins with one of the Play or Scene start
 * calls before it touches that state. Per-power counters are read and written by reflection
 * through Int and SetInt, keyed by field name. Boards are four rows of four space-separated cells,
 * where a dot is empty, 0 is a stone and other digits are building levels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GC;
using Sabresaurus.PlayerPrefsExtensions;
using UnityEngine;
using Xunit;

public class RuleTests {
    static PlayerData D => PlayerData.Instance;
    static GC_Power Pw => GameController.Instance.gc_power;
    /// <summary>
    /// Current local time as a Unix timestamp in seconds, used for expiry bounds and time windows.
    /// </summary>
    static double Now => Ixnonia.Utils.DateTimeToUnixTimestamp(DateTime.Now);
    /// <summary>
    /// Type.GetField(string) finds only public fields and returns null for any other name, so a
    /// wrong name ends in a NullReferenceException.
    /// </summary>
    static int Int(object _o, string _f) => (int)_o.GetType().GetField(_f).GetValue(_o);
    static void SetInt(object _o, string _f, int _v) => _o.GetType().GetField(_f).SetValue(_o, _v);
    /// <summary>
    /// Adds a snapshot of the current game to the undo stack, so Rewind has a state to return to.
    /// </summary>
    static void PushStack() => GameController.Instance.gc_stack.l_stack.Add(GameController.Instance.ToProgress());
    /// <summary>
    /// Four empty rows; B fills only the top row and leaves the other three empty.
    /// </summary>
    static readonly string[] Empty = { ". . . .", ". . . .", ". . . .", ". . . ." };
    static string[] B(string _row0) => new[] { _row0, ". . . .", ". . . .", ". . . ." };

    [Fact]
    public void PowersPayWithDailyFreeUsesThenBonusItemsThenCoinsAndOnlyCoinsDoubleThePrice() {
        Play.Game(B("1 3 . ."));
        // Each entry holds the key used to build field names, the Cost_ method suffix, the base
        // price, and an action that performs one use with the given free flag.
        var uses = new (string key, string name, int price, Action<bool> use)[] {
            ("rewind", "Rewind", 50, f => { PushStack(); Pw.Rewind(f); }),
            ("remove", "Remove", 100, f => { Play.Board(B("1 3 . .")); Assert.True(Pw.Remove(f)); Pw.FinishSelection(1, 0, GC_Power.Type.Remove, f); Assert.Equal("1 . . .", Play.Rows().Split('|')[0]); }),
            ("remove2", "Remove2", 150, f => { Play.Board(B("1 3 . .")); Pw.Remove2(f); Assert.Equal(". 3 . .", Play.Rows().Split('|')[0]); }),
            ("upgrade", "Upgrade", 200, f => { Play.Board(B("1 3 . .")); Assert.True(Pw.Upgrade(f)); Pw.FinishSelection(0, 0, GC_Power.Type.Upgrade, f); Assert.Equal("2 3 . .", Play.Rows().Split('|')[0]); }),
        };
        foreach (var u in uses) {
            // For rewind these are i_used_rewind_free_perDay and i_rewind_extra on PlayerData, and
            // i_used_rewind on the power controller.
            string free = "i_used_" + u.key + "_free_perDay", extra = "i_" + u.key + "_extra", used = "i_used_" + u.key;
            // Reads the current price through the power's Cost_ method, for example Cost_Rewind.
            Func<int> cost = () => (int)Pw.GetType().GetMethod("Cost_" + u.name).Invoke(Pw, null);
            D.i_coins = 10000;
            D.b_freeItemFiveTimes_perDay = false;
            D.b_freeItemThreeTimes_perDay = D.b_freeItemTwoTimes_perDay = true;
            SetInt(D, free, 2);
            SetInt(D, extra, 1);
            // The two-a-day tier is used up, the three-a-day one still has a use.
            u.use(false);
            // The daily use is taken first: the counter moves from 2 to 3 while the bonus item and
            // the coins stay as they were.
            Assert.Equal((3, 1, 10000), (Int(D, free), Int(D, extra), D.i_coins));
            u.use(false);
            // With the three-a-day tier spent, the bonus item pays, dropping from 1 to 0; the
            // paid-use count stays at 0 and the price stays at base.
            Assert.Equal((3, 0, 10000, 0, u.price), (Int(D, free), Int(D, extra), D.i_coins, Int(Pw, used), cost()));
            u.use(false);
            // The third use pays coins at base price, sets the paid count to 1 and doubles the
            // next price, so Rewind goes from 50 to 100.
            Assert.Equal((10000 - u.price, 1, 2 * u.price), (D.i_coins, Int(Pw, used), cost()));
            u.use(false);
            // The fourth use pays the doubled price, so coins have fallen by three times base (50
            // + 100 for Rewind), and the price doubles again to four times base.
            Assert.Equal((10000 - 3 * u.price, 2, 4 * u.price), (D.i_coins, Int(Pw, used), cost()));
            // Five a day beats the bonus items and coins, and a free use never raises the price.
            D.b_freeItemFiveTimes_perDay = true;
            SetInt(D, extra, 1);
            // A counter of 4 under five-a-day leaves one daily use, and it is taken ahead of the
            // restored bonus item.
            SetInt(D, free, 4);
            u.use(false);
            Assert.Equal((5, 1, 10000 - 3 * u.price, 4 * u.price), (Int(D, free), Int(D, extra), D.i_coins, cost()));
            // A use marked free (a wheel prize) touches no source at all.
            D.b_freeItemFiveTimes_perDay = false;
            SetInt(D, extra, 0);
            u.use(true);
            // The paid count stays at 2, so the price does not move off four times base.
            Assert.Equal((5, 0, 10000 - 3 * u.price, 2), (Int(D, free), Int(D, extra), D.i_coins, Int(Pw, used)));
        }

        // A Remove that lands on an emptied cell (its old level kept) or a stone charges nothing.
        D.b_freeItemThreeTimes_perDay = D.b_freeItemTwoTimes_perDay = false;
        D.i_coins = 10000;
        D.i_remove_extra = 1;
        Play.Board(B("0 3 4 ."));
        Assert.True(Pw.Remove());
        Pw.FinishSelection(1, 0, GC_Power.Type.Remove);
        // The bonus item is reset after the real Remove, so the final check shows only what the
        // two later tries charge.
        D.i_remove_extra = 1;
        foreach (int x in new[] { 1, 0 }) {
            Assert.True(Pw.Remove());
            Pw.FinishSelection(x, 0, GC_Power.Type.Remove);
            // The selection closes even though nothing was removed.
            Assert.False(Pw.b_openedSelection);
        }
        // All four values match their state before the loop. The paid count of 2 and the daily
        // count of 5 carry over from the remove entry of the table.
        Assert.Equal((10000, 1, 2, 5), (D.i_coins, D.i_remove_extra, Pw.i_used_remove, D.i_used_remove_free_perDay));
        Assert.Equal("0 . 4 .", Play.Rows().Split('|')[0]);
        // No exception may have been recorded while these powers ran.
        Assert.Empty(PlayerLoop.exceptions);
    }

    [Fact]
    public void PowerChecksNeedAWayToPayAndABoardThePowerCanActOn() {
        Play.Game(Empty);
        D.i_coins = 10000;
        // On an empty board every check fails, even one passed true, which skips the payment test.
        Assert.False(Pw.b_canRemove());
        Assert.False(Pw.b_canUpgrade(true));
        Assert.False(Pw.b_canRewind(true));
        Play.Board(B("0 . . ."));
        Assert.False(Pw.b_canRemove());           // a stone is no building
        Assert.False(Pw.b_canSwap());
        Play.Board(B("3 4 . ."));
        Assert.True(Pw.b_canRemove());
        Assert.False(Pw.b_canRemove2());          // nothing at level 2 or below
        Assert.True(Pw.b_canUpgrade());
        Assert.True(Pw.b_canSwap());
        Assert.True(Pw.b_canShuffle());
        Play.Board(B("1 2 . ."));
        Assert.False(Pw.b_canRemove2());          // nothing above level 2
        Play.Board(B("2 3 . ."));
        Assert.True(Pw.b_canRemove2());
        Play.Board(B("3 3 . ."));
        Assert.False(Pw.b_canUpgrade());          // every tile already at the top level
        // The undo stack is still empty, so Rewind is refused despite the coins.
        Assert.False(Pw.b_canRewind());
        PushStack();
        Assert.True(Pw.b_canRewind());

        // Short of every price (rewind 50 is the cheapest) and no free uses or items.
        Play.Board(B("2 3 . ."));
        D.i_coins = 49;
        Assert.False(Pw.b_canRewind() || Pw.b_canRemove() || Pw.b_canRemove2() || Pw.b_canUpgrade() || Pw.b_canSwap() || Pw.b_canShuffle());
        // Passing true drops the payment test and leaves only the board tests. 2 3 has a level-2
        // tile for Remove2 and room below the top level for Upgrade, and the earlier snapshot
        // still allows Rewind.
        Assert.True(Pw.b_canRewind(true) && Pw.b_canRemove(true) && Pw.b_canRemove2(true) && Pw.b_canUpgrade(true) && Pw.b_canSwap(true) && Pw.b_canShuffle(true));
        D.i_coins = 99;
        // 99 coins are not enough for Shuffle or Swap, and the next check shows that 100 is, so
        // both cost 100, the same as Remove.
        Assert.False(Pw.b_canShuffle() || Pw.b_canSwap());
        D.i_coins = 100;
        Assert.True(Pw.b_canShuffle() && Pw.b_canSwap() && Pw.b_canRemove());
        D.i_coins = 0;
        D.i_remove_extra = 1;
        // A single bonus Remove item is enough with no coins at all.
        Assert.True(Pw.b_canRemove());
        D.b_freeItemTwoTimes_perDay = true;
        D.i_used_upgrade_free_perDay = 1;
        D.i_used_remove2_free_perDay = 2;
        // Two-a-day allows a use while the daily counter is below 2: Upgrade at 1 passes and
        // Remove2 at 2 fails.
        Assert.True(Pw.b_canUpgrade());
        Assert.False(Pw.b_canRemove2());
    }

    [Fact]
    public void SwapAndShuffleMergeTheGroupsTheyJoin() {
        Play.Game("1 1 2 .", ". . 1 .", ". . . .", ". . . .");
        // Starts a Swap as a free reward, so no payment applies.
        UIController.Instance.comp_game.UsePowerForFree(UFOReward.Swap, true);
        // Cells are numbered row by row, four to a row: cell 2 is the top row's 2 and cell 6 is
        // the 1 below it. After the swap the top row reads 1 1 1, and those three merge into one 2
        // where the moved 1 landed.
        Play.Click("l_cells_2");
        Play.Click("l_cells_6");
        Assert.Equal(". . 2 .|. . 2 .|. . . .|. . . .", Play.Rows());
        // Fifteen level-1 tiles end up as one group after the shuffle and merge into a single
        // filled cell.
        Play.Board("1 1 1 1", "1 1 1 1", "1 1 1 1", "1 1 1 .");
        UIController.Instance.comp_game.UsePowerForFree(UFOReward.Shuffle, true);
        Assert.Equal(1, GameController.Instance.gc_tileMap.self_tileMap.GetFilledCount());
    }

    [Fact]
    public void ContinuePicksAUsablePowerNeverAFreeShuffleAndResetsEveryWeight() {
        Play.Game(B("3 4 . ."));
        // A fixed seed for Unity's generator makes the 200 draws repeat.
        UnityEngine.Random.InitState(7);
        D.b_noAD = true;
        var picked = new HashSet<UFOReward>();
        for (int i = 0; i < 200; i++) {
            var types = new List<UFOReward>();
            var chances = new List<float>();
            int k = GameController.Instance.gc_continue.Continue(types, chances);
            // The list and its weights come back the same on every call, so each pick leaves the
            // weights unchanged.
            Assert.Equal(new[] { UFOReward.Shuffle, UFOReward.Remove, UFOReward.Upgrade }, types);
            Assert.Equal(new[] { 0.2f, 0.2f, 0.2f }, chances);
            picked.Add(types[k]);
        }
        // With ads off, Shuffle is listed but is never the power chosen.
        Assert.Equal(new HashSet<UFOReward> { UFOReward.Remove, UFOReward.Upgrade }, picked);

        D.b_noAD = false;
        Play.Board(B("1 . . ."));
        PushStack();
        picked.Clear();
        for (int i = 0; i < 200; i++) {
            var types = new List<UFOReward>();
            int k = GameController.Instance.gc_continue.Continue(types, new List<float>());
            Assert.Equal(new[] { UFOReward.Shuffle, UFOReward.Remove, UFOReward.Rewind }, types);
            picked.Add(types[k]);
        }
        // With ads on, all three, Shuffle included, are chosen at least once in 200 draws.
        Assert.Equal(3, picked.Count);
    }

    // The ad wheel's lists.
    static readonly List<UFOReward> adRewards = new List<UFOReward> { UFOReward.gem_1500, UFOReward.gem_1000, UFOReward.gem_2000, UFOReward.Renew, UFOReward.Upgrade, UFOReward.Swap, UFOReward.gem2_10m, UFOReward.gem2_30m };
    /// <summary>
    /// adReal gives one weight per entry of adRewards, with 0 for the three gem prizes. adItemReal
    /// is its item part, lined up with adItems, the five rewards from index 3.
    /// </summary>
    static readonly List<int> adReal = new List<int> { 0, 0, 0, 4, 5, 2, 3, 1 };
    static readonly List<int> adItemReal = new List<int> { 4, 5, 2, 3, 1 };
    static readonly List<UFOReward> adItems = adRewards.GetRange(3, 5);
    /// <summary>
    /// Treats every UFOReward ordered at or before gem_2000 as a gem prize.
    /// </summary>
    static bool IsGem(UFOReward _r) => _r <= UFOReward.gem_2000;

    /// <summary>
    /// st and pt seed the coin-or-item draw over _type, and s and p seed the item draw. The result
    /// is true when the wheel lands on a gem, and _i is the winner's index in _shown.
    /// </summary>
    static bool Wheel(List<int> _type, ref int _st, ref int _pt, ref int _s, ref int _p, out List<UFOReward> _shown, out int _i) {
        return UIController.Instance.GetUFOWheelReward(adRewards, _type, adReal, ref _st, ref _pt, ref _s, ref _p, out _shown, out _i);
    }

    [Fact]
    public void WheelShowsFiveDistinctSlotsWithTheWinnerAtIndexAndRepeatsForTheSameSeeds() {
        Play.Game(B("1 3 . ."));
        // Weights of 3 for coin and 2 for item, as the bag test below confirms.
        var type = new List<int> { 3, 2 };
        int coins = 0, items = 0;
        for (int seed = 1; seed <= 30; seed++)
            for (int pos = 0; pos < 5; pos++) {
                int st = seed, pt = pos, s = 200 - seed, p = pos;
                bool coin = Wheel(type, ref st, ref pt, ref s, ref p, out var shown, out int i);
                // The call leaves all four seed values unchanged; moving them on is up to the
                // caller.
                Assert.Equal((seed, pos, 200 - seed, pos), (st, pt, s, p));
                Assert.Equal(5, shown.Distinct().Count());
                // Five distinct slots, three of them gems, with the winner at index i matching the
                // returned result.
                Assert.Equal(3, shown.Count(IsGem));
                Assert.Equal(coin, IsGem(shown[i]));
                // The same inputs give the same result again.
                bool again = Wheel(type, ref st, ref pt, ref s, ref p, out var shown2, out int i2);
                Assert.Equal(coin, again);
                if (!coin) {
                    Assert.Equal(shown[i], shown2[i2]);
                    // The item won is the one a seeded pick over the item weights returns from the
                    // same s and p.
                    Assert.Equal(Ixnonia.Utils.PickFromListFromSeed(ref s, ref p, adItemReal, adItems), shown[i]);
                    items++;
                } else coins++;
            }
        // Both outcomes occur across the 150 seed and position pairs.
        Assert.True(coins > 0 && items > 0);
    }

    [Fact]
    public void WheelRedrawsAnItemTheBoardCannotUseAndMovesItsSeedOn() {
        // Only tiles above level 2, so Renew cannot be used.
        Play.Game(B("3 4 . ."));
        // Weights of 0 for coin and 1 for item force an item on every spin.
        var itemOnly = new List<int> { 0, 1 };
        int retried = 0;
        for (int seed = 1; seed < 256; seed++) {
            // s0 and p0 copy the item seed, so the expected first pick is computed without moving
            // s and p.
            int st = 1, pt = 0, s = seed, p = 0, s0 = seed, p0 = 0;
            UFOReward first = Ixnonia.Utils.PickFromListFromSeed(ref s0, ref p0, adItemReal, adItems);
            Assert.False(Wheel(itemOnly, ref st, ref pt, ref s, ref p, out var shown, out int i));
            Assert.NotEqual(UFOReward.Renew, shown[i]);
            // When the first pick is Renew, which this board cannot use, the wheel draws again and
            // leaves the moved seed in s and p, so a fresh pick from them gives the item shown.
            if (first == UFOReward.Renew) {
                retried++;
                Assert.NotEqual((seed, 0), (s, p));
                int s1 = s, p1 = p;
                Assert.Equal(Ixnonia.Utils.PickFromListFromSeed(ref s1, ref p1, adItemReal, adItems), shown[i]);
            } else {
                // Otherwise s and p come back unchanged and the first pick is shown.
                Assert.Equal((seed, 0, first), (s, p, shown[i]));
            }
        }
        // At least one seed from 1 to 255 must go through the redraw path.
        Assert.True(retried > 0);
    }

    [Fact]
    public void WheelCoinOrItemFollowsTheBagThreeCoinsAndTwoItemsInEveryFive() {
        Play.Game(B("1 3 . ."));
        var type = new List<int> { 3, 2 };
        for (int seed = 1; seed <= 20; seed++) {
            // Each spin moves the coin seed on once, and moves the item seed on only when an item
            // was won.
            int st = seed, pt = 0, s = seed, p = 0;
            for (int bag = 0; bag < 2; bag++) {
                int coins = 0;
                for (int n = 0; n < 5; n++) {
                    bool coin = Wheel(type, ref st, ref pt, ref s, ref p, out _, out _);
                    if (coin) coins++;
                    Ixnonia.Utils.AdvanceRandom(ref st, ref pt, type);
                    if (!coin) Ixnonia.Utils.AdvanceRandom(ref s, ref p, adReal);
                }
                // Every run of five spins yields exactly three coins, matching weights 3 and 2
                // drawn as a bag.
                Assert.Equal(3, coins);
            }
        }
    }

    [Fact]
    public void MergeRecordsKeepTheHighestLevelPerThemeAndPadTheMergeCounters() {
        Play.Launch();
        int n = 0;
        string saved = null;
        // The handler counts record events and decrypts the stored profile at that moment, so the
        // check below shows the new level was saved before the event fired.
        Action a = () => { n++; saved = SimpleEncryption.DecryptString(PlayerPrefs.GetString("data")); };
        PlayerData.OnNewHighestLevel += a;
        try {
            // Each theme starts at level 2.
            Assert.Equal(2, D.GetCurrentHighestLevel("JP"));
            D.SetCurrentHighestLevel(2, "JP");
            // Setting the same level again is not a new record.
            Assert.Equal(0, n);
            D.SetCurrentHighestLevel(3, "JP");
            Assert.Equal(1, n);
            Assert.Contains("\"s_key\":\"JP\",\"i_hLevel\":3", saved);
            D.SetCurrentHighestLevel(3, "JP");
            D.SetCurrentHighestLevel(1, "JP");        // stored even though lower
            // The event fires only above the highest level seen so far (3), yet the stored value
            // follows every call.
            Assert.Equal((1, 1), (n, D.GetCurrentHighestLevel("JP")));
            D.SetCurrentHighestLevel(2, "JP");        // above the old 1 but not above 2
            Assert.Equal(1, n);
            D.SetCurrentHighestLevel(6, "JP");
            // 6 beats 3 and fires the second event, while another theme, EG, still reads its
            // starting 2.
            Assert.Equal((2, 6, 2), (n, D.GetCurrentHighestLevel("JP"), D.GetCurrentHighestLevel("EG")));
        } finally {
            PlayerData.OnNewHighestLevel -= a;
        }

        // A new profile has 17 merge counters, indexed by the number passed to AddMerged.
        Assert.Equal(17, D.l_mergedBuildings.Count);
        D.AddMerged(3);
        D.AddMerged(19);
        D.AddMerged(19);
        // AddMerged(19) pads the list with zeros up to index 19, giving 20 entries, and counts 2
        // there.
        Assert.Equal(20, D.l_mergedBuildings.Count);
        Assert.Equal((1, 0, 0, 2), (D.l_mergedBuildings[3], D.l_mergedBuildings[17], D.l_mergedBuildings[18], D.l_mergedBuildings[19]));
    }

    [Fact]
    public void CharactersUnlockWithTheirSkinLevelUpOnFullExperienceAndRefillEnergy() {
        Play.Launch();
        var ready = new List<(string, int)>();
        Action<string, int> a = (c, l) => ready.Add((c, l));
        PlayerDataController.OnCharReadyLvlUp += a;
        try {
            Assert.True(D.IsCharLocked("c2"));
            Assert.False(D.CanLvlUpChar("c2"));
            D.UnlockCharSkin("c2", "s2_2");          // not owned: no skin
            // Unlocking a skin for a character that is not owned creates no character record.
            Assert.Null(D.GetCharData("c2"));
            D.UnlockChar("c2");
            CharData c = D.GetCharData("c2");
            // A newly unlocked character has level 1, no experience, 5 energy and no pending
            // refresh, marked by -1.
            Assert.Equal((false, 1, 0f, 5, -1d), (c.b_locked, c.i_lvl, c.f_exp, c.i_energyLeft, c.d_energyRefresh));
            // The first skin, s2_1, comes with the character; s2_2 needs its own unlock.
            Assert.False(D.IsCharSkinLocked("c2", "s2_1"));
            Assert.True(D.IsCharSkinLocked("c2", "s2_2"));
            D.UnlockCharSkin("c2", "s2_2");
            Assert.False(D.IsCharSkinLocked("c2", "s2_2"));

            // Threshold 50 at level 1: fires once on reaching it, the gain is clamped.
            D.AddCharExp("c2", 40f);
            Assert.False(D.CanLvlUpChar("c2"));
            D.AddCharExp("c2", 30f);
            D.AddCharExp("c2", 5f);
            // 40 + 30 is capped at 50, the further 5 is dropped, and the ready event fired only
            // once.
            Assert.Equal((50f, 1), (c.f_exp, ready.Count));
            Assert.Equal(("c2", 1), ready[0]);
            Assert.True(D.CanLvlUpChar("c2"));
            D.LvlUpChar("c2");
            // Levelling up resets experience to 0.
            Assert.Equal((2, 0f), (c.i_lvl, c.f_exp));
            Assert.False(D.CanLvlUpChar("c2"));
            D.AddCharExp("c2", 100f);                // threshold 100 at level 2
            // 100 reaches the level-2 threshold and fires the event a second time.
            Assert.Equal(2, ready.Count);
            c.i_lvl = 10;
            c.f_exp = 1000f;
            Assert.False(D.CanLvlUpChar("c2"));      // max level
            D.LvlUpChar("c2");
            Assert.Equal(10, c.i_lvl);

            c.i_energyLeft = 0;
            c.d_energyRefresh = 123;
            c.b_readyEnergyFullNotified = true;
            D.FullyRefillCharEnergy();
            // A refill restores 5 energy, sets the refresh time back to -1 and clears the
            // notification flag.
            Assert.Equal((5, -1d, false), (c.i_energyLeft, c.d_energyRefresh, c.b_readyEnergyFullNotified));
        } finally {
            PlayerDataController.OnCharReadyLvlUp -= a;
        }
    }

    [Fact]
    public void BundlesExtendTheirExpiryAndRespectTheirPurchaseLimitButARestoreOnlyGrantsFlags() {
        Play.Game();
        var bought = D.boughtBundleIDs;
        int coins = D.i_coins;
        // Passing true is the restore path: it sets the ownership flags but grants no coins or
        // items and records no purchase.
        D.unlockBundle("bundle_newbie", true);
        D.unlockBundle("bundle_monthly", true);
        Assert.Equal((coins, 0, 0), (D.i_coins, D.i_remove_extra, bought.Count));
        Assert.True(D.b_doubleDaily && D.b_freeItemThreeTimes_perDay && D.b_headstartBuilding && D.b_doubleGem && D.b_noAD);

        double t0 = Now;
        // Each purchase adds 30 days, so two give an expiry 60 days out. The -1 allows for the
        // timestamp being cut to a whole second.
        D.unlockBundle("bundle_monthly", false);
        D.unlockBundle("bundle_monthly", false);
        double t1 = Now;
        var m = bought["bundle_monthly"];
        Assert.InRange(m.expiryTime, (long)t0 + 60 * 86400 - 1, (long)t1 + 60 * 86400);
        // The bundle is still offered while its time runs.
        Assert.True(GameUtils.CanShowBundle("bundle_monthly"));

        D.unlockBundle("bundle_daily", false);
        var d = bought["bundle_daily"];
        // The daily bundle has no expiry (-1) but cannot be bought again for one day.
        Assert.Equal(-1, d.expiryTime);
        Assert.InRange(d.nextCanBuyTime, (long)t0 + 86400 - 1, (long)Now + 86400);
        // It grants 10 of each power item.
        Assert.Equal((10, 10, 10, 10), (D.i_remove_extra, D.i_remove2_extra, D.i_upgrade_extra, D.i_rewind_extra));
        Assert.False(GameUtils.CanShowBundle("bundle_daily"));
        // Moving the next-buy time into the past makes it available again.
        d.nextCanBuyTime = (long)Now - 1;
        Assert.True(GameUtils.CanShowBundle("bundle_daily"));

        Assert.True(GameUtils.CanShowBundle("bundle_newbie"));
        D.unlockBundle("bundle_newbie", false);
        // The newbie bundle gives 5000 coins and 10 more Rewind items on top of the daily bundle's
        // 10.
        Assert.Equal((coins + 5000, 20), (D.i_coins, D.i_rewind_extra));
        // A next-buy time of long.MaxValue makes it a one-time purchase.
        Assert.Equal(long.MaxValue, bought["bundle_newbie"].nextCanBuyTime);
        Assert.False(GameUtils.CanShowBundle("bundle_newbie"));
        Assert.Empty(PlayerLoop.exceptions);
    }

    [Fact]
    public void LoadingValidatesTheProfile() {
        string prefs = Play.Launch();
        D.l_charData.Clear();
        D.i_mpLv = 7;
        D.f_mpExp = 40f;
        D.s_name = "someone";
        D.l_mergedBuildings.Clear();
        D.l_sales.Add(new SaleData { ID = "theme_CN", f_priceOff_pc = 10 });
        D.l_globalSales.Add(new SaleData { ID = "theme_JP", f_priceOff_pc = 10 });
        D.l_purchasedThemes.Clear();
        D.b_pendingTheme = false;
        D.seed_free = 0; D.pos_free = 3;
        D.seed_AD_type = 0; D.pos_AD_type = 2;
        D.seed_AD = 77; D.pos_AD = 3;
        // Each value set above breaks a rule that loading puts right.
        PlayerData.SaveAndWrite();

        Play.Launch(prefs);
        // An empty character list gets the starter character back, with its first skin.
        Assert.False(D.IsCharLocked(Chars.wolverine));
        Assert.False(D.IsCharSkinLocked(Chars.wolverine, "s1_1"));
        string model = SystemInfo.deviceModel;
        // With no starter owned, the MP level and experience reset, and the name becomes the
        // device model cut to 16 characters.
        Assert.Equal((1, 0f, model.Substring(0, Math.Min(16, model.Length))), (D.i_mpLv, D.f_mpExp, D.s_name));
        // An empty merge list is refilled with 17 zeros.
        Assert.Equal(Enumerable.Repeat(0, 17), D.l_mergedBuildings);
        // Both sale entries are dropped on load.
        Assert.Empty(D.l_sales);
        Assert.Empty(D.l_globalSales);
        // No purchased themes and no pending theme choice gives the US theme.
        Assert.Equal(new[] { "US" }, D.l_purchasedThemes);
        // A zero seed is replaced by a value from 1 to 255 and its position reset to 0, while the
        // nonzero seed 77 keeps its position 3.
        Assert.InRange(D.seed_free, 1, 255);
        Assert.InRange(D.seed_AD_type, 1, 255);
        Assert.Equal((0, 0, 77, 3), (D.pos_free, D.pos_AD_type, D.seed_AD, D.pos_AD));

        // An owned starter keeps the MP level; a pending theme choice unlocks nothing; counters kept.
        D.i_mpLv = 7;
        D.l_purchasedThemes.Clear();
        D.b_pendingTheme = true;
        D.l_mergedBuildings = new List<int> { 0, 0, 5 };
        PlayerData.SaveAndWrite();
        Play.Launch(prefs);
        Assert.Equal(7, D.i_mpLv);
        Assert.Empty(D.l_purchasedThemes);
        Assert.Equal(new[] { 0, 0, 5 }, D.l_mergedBuildings);
    }

    [Fact]
    public void AProfileThatDecodesToNullIsRebuiltAndANewVersionResetsItsCounters() {
        double t0 = Now;
        string prefs = Play.Launch();
        Assert.True(PlayerDataController.Instance.b_newSave);
        Assert.False(PlayerDataController.Instance.b_newVersion);
        // A new profile stamps the trial theme time with the launch time.
        Assert.InRange(D.d_trialThemeTime, t0 - 1, Now + 1);

        // Stores the encrypted text null, which deserializes to no object.
        PlayerPrefs.SetString("data", SimpleEncryption.EncryptString("null"));
        PlayerPrefs.Save();
        Play.Launch(prefs);
        // The null profile is not counted as a new save but is rebuilt with defaults: 1000 coins,
        // no trial time, a theme choice pending and the starter unlocked.
        Assert.False(PlayerDataController.Instance.b_newSave);
        Assert.False(PlayerDataController.Instance.b_newVersion);
        Assert.Equal((1000, 0d, true), (D.i_coins, D.d_trialThemeTime, D.b_pendingTheme));
        Assert.InRange(D.d_creationTime, t0 - 1, Now + 1);
        Assert.False(D.IsCharLocked(Chars.wolverine));
        // The rebuilt profile replaces the stored null.
        Assert.NotEqual("null", SimpleEncryption.DecryptString(PlayerPrefs.GetString("data")));

        // An older stored version marks the next start as a new version, which resets the
        // per-version counters and rating flags but keeps the totals and coins.
        D.s_version = "0.9";
        D.i_completedGames = 9;
        D.i_completedGamesThisVersion = 4;
        D.i_watchedAds = 3;
        D.b_askedRating = D.b_ratingLater = true;
        D.i_coins = 1234;
        PlayerData.SaveAndWrite();
        Play.Launch(prefs);
        Assert.True(PlayerDataController.Instance.b_newVersion);
        Assert.Equal((PlatformSettings.currentPlatform.version, 0, 0, false, false), (D.s_version, D.i_completedGamesThisVersion, D.i_watchedAds, D.b_askedRating, D.b_ratingLater));
        Assert.Equal((9, 1234), (D.i_completedGames, D.i_coins));
        // That load stored the current version, so the following start is not new.
        Play.Launch(prefs);
        Assert.False(PlayerDataController.Instance.b_newVersion);
    }

    [Fact]
    public void SensitivitySliderRunsFromHalfAtTheLeftToATenthAtTheRightAndShowsTheStoredValue() {
        string prefs = Play.Title();
        Play.Click("btn_settings");
        Assert.Equal(UIView.Settings, Play.Top);
        UISlider s = Scene.Find<UISlider>("sld_sen");
        // Slider position v maps linearly to f = 0.5 - 0.4 v: 0 gives 0.5 and 1 gives 0.1.
        s.value = 0f;
        Assert.Equal(0.5f, D.f_sen, 4);
        s.value = 1f;
        Assert.Equal(0.1f, D.f_sen, 4);
        Play.Click("btn_close");
        Play.Launch(prefs);
        // The value survives a restart.
        Assert.Equal(0.1f, D.f_sen, 4);
        Play.Wait(1f);

        D.f_sen = 0.2f;
        Play.Click("btn_settings");
        // 0.2 shows as 0.75, since v = (0.5 - 0.2) / 0.4.
        Assert.Equal(0.75f, Scene.Find<UISlider>("sld_sen").value, 4);
        // Opening the panel does not rewrite the stored value.
        Assert.Equal(0.2f, D.f_sen, 4);
    }

    [Fact]
    public void ThemeForCoinsChargesTheTruncatedSalePriceOrShowsTheShortfall() {
        Play.Title();
        D.AddSaleData(new SaleData { ID = "theme_CN", f_priceOff_pc = 33.33f });   // 666.7 gems
        Play.Click("btn_theme");
        Assert.Equal(UIView.Theme, Play.Top);
        D.i_coins = 600;
        Play.Click("theme_CN/btn_coin");
        Assert.Equal(UIView.Popup_Gem, Play.Top);
        // The price is cut to 666, and 600 coins fall short by 66, which the gem popup shows.
        Assert.Equal("66", Play.Label("lbl_gem"));
        Assert.Equal((600, false), (D.i_coins, D.IsThemeUnlocked("CN")));
        // Paying in coins opens no store connection.
        Assert.DoesNotContain("Connecting", Play.Views);
        Play.Click("btn_no");
        Assert.Equal(UIView.Theme, Play.Top);

        D.i_coins = 1000;
        Play.Click("theme_CN/btn_coin");
        // 1000 - 666 leaves 334, and the theme is unlocked.
        Assert.Equal((334, true), (D.i_coins, D.IsThemeUnlocked("CN")));
        Assert.Equal(UIView.Theme, Play.Top);
        Assert.DoesNotContain("Connecting", Play.Views);
    }

    /// <summary>
    /// Calls the headstart recommendation _times times, passing _dc and _up straight through.
    /// </summary>
    static void Recommend(bool _dc, bool _up, int _times = 1) {
        for (int i = 0; i < _times; i++) UIController.Instance.Game_Headstart_Recommend(_dc, _up);
    }

    /// <summary>
    /// Lets pending UI run, checks that the top view is the bundle popup whose title sprite names
    /// the bundle, then closes it back to the game.
    /// </summary>
    static void AssertOffer(string _bundle) {
        Play.Wait(0f);
        Assert.Equal(UIView.Popup_Bundle, Play.Top);
        Assert.StartsWith("title_" + _bundle + "_", Scene.Find<UISprite>("spr_title").spriteName);
        Play.Click("btn_close");
        Assert.Equal(UIView.Game, Play.Top);
    }

    [Fact]
    public void HeadstartsLeadToTheBundle1OfferThenToItsFollowUpsForThreeDays() {
        Play.Game();
        var st = IAPController.GetInstance();
        // With the store not initialised the call counts nothing.
        st.b_inited = false;
        try { Recommend(true, true); } finally { st.b_inited = true; }
        Assert.Equal((0, 0, 0), (D.i_headstart, D.i_headstart_dc, D.i_headstart_b));

        // Four plain headstarts only arm the bundle1 offer. The fifth shows it, clears the count
        // and arms both follow-ups, stamped with the offer time.
        Recommend(false, false, 4);
        Assert.Equal((4, true), (D.i_headstart, D.b_rec_bundle1));
        Assert.Equal(UIView.Game, Play.Top);
        Recommend(false, false);
        AssertOffer("bundle1");
        Assert.Equal((0, false, true, true), (D.i_headstart, D.b_rec_bundle1, D.b_rec_bundle1_else_doublegem, D.b_rec_bundle1_else_headstart));
        Assert.InRange(D.d_rec_bundle1_else, Now - 5, Now + 1);

        // The third call with _dc true shows the doubleGem follow-up and clears its counter, while
        // the plain count rises to 3 over those calls.
        Recommend(true, false, 2);
        Assert.Equal(UIView.Game, Play.Top);
        Recommend(true, false);
        AssertOffer("doubleGem");
        Assert.Equal((0, 3, false, true), (D.i_headstart_dc, D.i_headstart, D.b_rec_bundle1_else_doublegem, D.b_rec_bundle1_else_headstart));
        // Three calls with _up true show the headstartBuilding follow-up, after which every
        // counter resets and bundle1 is armed again.
        Recommend(false, true, 3);
        AssertOffer("headstartBuilding");
        Assert.Equal((0, 0, 0, true, false), (D.i_headstart, D.i_headstart_dc, D.i_headstart_b, D.b_rec_bundle1, D.b_rec_bundle1_else_headstart));

        // Past 3 days from the offer (and from the profile's creation) no follow-up is made.
        Recommend(false, false, 5);
        // Five more plain calls bring the bundle1 offer back.
        AssertOffer("bundle1");
        D.d_rec_bundle1_else = Now - 4 * 86400;
        Recommend(true, false, 3);
        AssertOffer("doubleGem");                    // the window runs from creation, which is newer
        // Once creation is also 4 days back, the headstartBuilding follow-up is not shown when its
        // count is reached, and the counters still clear.
        D.d_creationTime = D.d_rec_bundle1_else;
        D.i_headstart_b = 2;
        Recommend(false, true);
        Assert.Equal(UIView.Game, Play.Top);
        Assert.Equal((0, 0, true, false), (D.i_headstart, D.i_headstart_b, D.b_rec_bundle1, D.b_rec_bundle1_else_headstart));

        // Owning either product stops and clears the counting.
        foreach (string owned in new[] { "b_headstartBuilding", "b_doubleGem" }) {
            D.i_headstart = 4; D.i_headstart_dc = 2; D.b_rec_bundle1 = D.b_rec_bundle1_else_doublegem = true;
            // Sets the ownership flag by name through reflection.
            typeof(PlayerData).GetField(owned).SetValue(D, true);
            Recommend(true, true);
            Assert.Equal((0, 0, 0, false, false), (D.i_headstart, D.i_headstart_dc, D.i_headstart_b, D.b_rec_bundle1, D.b_rec_bundle1_else_doublegem));
            Assert.Equal(UIView.Game, Play.Top);
            typeof(PlayerData).GetField(owned).SetValue(D, false);
        }
    }

    [Fact]
    public void NotEnoughCurrencyChecksMultiplayerCoinsBeforeGems() {
        Play.Title();
        D.i_coins = 100;
        D.i_mpCoins = 10;
        var price = new PriceData { type = PriceType.Coin, i_coin = 5000, i_mpCoin = 50 };
        // Both currencies are short here. Multiplayer coins (10 of 50) are checked first and give
        // a plain message.
        UIController.Instance.NewNotEnoughCurrencyPopup(price);
        Play.Wait(0f);
        Assert.Equal(UIView.Popup, Play.Top);
        Assert.Equal(Localization.Get("not_enough_coins"), Play.Label("lbl_msg"));
        Play.Click("btn_ok");
        D.i_mpCoins = 50;
        UIController.Instance.NewNotEnoughCurrencyPopup(price);
        Play.Wait(0f);
        Assert.Equal(UIView.Popup_Gem, Play.Top);
        // Once multiplayer coins are met, the coin shortfall of 5000 - 100 = 4900 is shown in
        // gems.
        Assert.Equal("4900", Play.Label("lbl_gem"));
    }
}
