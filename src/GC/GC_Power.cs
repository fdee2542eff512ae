/*
 * Checks and carries out the player's power-ups on the tile board: rewind, remove, renew
 * (Remove2), upgrade, shuffle, stone removal and swap. Each b_can* test combines affordability,
 * which the free flag skips, with a board condition. Rewind, Remove2 and Shuffle act at once.
 * Remove, RemoveStone, Upgrade and Swap only open a selection through
 * GameController.OnOpenSelection with a list of excluded coordinates, and FinishSelection or
 * FinishSelection2 later applies the effect. Paid uses draw on daily free tiers first, then extra
 * stock, then coins, and the coin price doubles after each coin purchase in the game.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GC {
    [Serializable]
    public class GC_Power : _Abs {
        /// <summary>
        /// OnUsedPower is raised on each use. OnUsedPowerPaid is raised only by Rewind, Remove2 and
        /// the Remove and Upgrade selections, and only when the free flag is false. It fires even
        /// if the use is then covered by a daily free use or extra stock rather than coins.
        /// </summary>
        public static Action<Type> OnUsedPower;
        public static Action<Type> OnUsedPowerPaid;

        /// <summary>
        /// The first four counters rise only in the coin branch of payment, so they count coin
        /// purchases and drive the doubling in the Cost_* methods.
        /// </summary>
        public int i_used_rewind;
        public int i_used_remove;
        public int i_used_remove2;
        public int i_used_upgrade;
        public int i_used_remove_stone;
        public int i_used_remove_stone_free;

        /// <summary>
        /// True while a selection from Remove, RemoveStone, Upgrade or Swap is pending. It is
        /// cleared by FinishSelection, FinishSelection2 or CancelSelection, and FinishSelection
        /// clears it even when it rejects the picked tile.
        /// </summary>
        public bool b_openedSelection;

        /// <summary>
        /// Filled by b_canUpgrade with the cells that cannot be upgraded. The list is reused and
        /// cleared at the start of each call.
        /// </summary>
        private List<Vector2> _upgrade_excludes = new List<Vector2>(16);

        /// <summary>
        /// These are cached coin prices, each valid only for the use count stored in the matching
        /// private field below.
        /// </summary>
        public int _i_cost_remove;
        public int _i_cost_remove2;
        public int _i_cost_rewind;
        public int _i_cost_upgrade;

        /// <summary>
        /// -1 never matches a count set by Init, so the first Cost_* call always computes the
        /// price.
        /// </summary>
        private int _i_used_remove = -1;
        private int _i_used_remove2 = -1;
        private int _i_used_rewind = -1;
        private int _i_used_upgrade = -1;

        /// <summary>
        /// Rewind needs a non-empty stack in gc_stack, and Remove needs the tile map to report a
        /// building. With the free flag, only these board conditions are checked.
        /// </summary>
        public bool b_canRewind(bool _b_isFree = false) { return (_b_isFree || Afford_Rewind()) && m_gc.gc_stack.l_stack.Count > 0; }
        public bool b_canRemove(bool _b_isFree = false) { return (_b_isFree || Afford_Remove()) && m_gc.gc_tileMap.self_tileMap.HasBuilding(); }
        public bool b_canRemove2(bool _b_isFree = false) {
            // a marks a filled tile of level 2 or below, and b marks a filled tile above level 2.
            // The result is true only once both are found: levels 1 and 3 give true, while 1 and 2
            // give false. Null tiles are skipped, and false is returned when the cost can't be
            // met.
            bool a = false, b = false;
            if (_b_isFree || Afford_Remove2()) {
                for (int i = 0; i < m_gc.gc_tileMap.self_tileMap.size_x; i++)
                for (int j = 0; j < m_gc.gc_tileMap.self_tileMap.size_y; j++) {
                    Tile t = m_gc.gc_tileMap.self_tileMap.ll_tiles[i][j];
                    if (t == null) continue;
                    if (!t.b_empty && t.level <= 2) a = true;
                    else if (!t.b_empty) b = true;
                    if (a && b) return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Cost_Remove_Stone returns 0, so whenever coins are zero or more, only HasStone decides
        /// the result.
        /// </summary>
        public bool b_canRemoveStone(bool _b_isFree = false) { return (_b_isFree || PlayerData.Instance.i_coins >= Cost_Remove_Stone()) && m_gc.gc_tileMap.self_tileMap.HasStone(); }
        public bool b_canUpgrade(bool _b_isFree = false) {
            _upgrade_excludes.Clear();
            if (_b_isFree || Afford_Upgrade()) {
                // The first pass finds the highest level among filled tiles. The second pass
                // excludes empty cells and cells at that level, so only filled tiles below the top
                // level remain. Example: with levels 1, 2 and 4, the tiles at 1 and 2 stay
                // upgradable.
                int mxLvl = 0;
                for (int i = 0; i < m_gc.gc_tileMap.self_tileMap.size_x; i++)
                for (int j = 0; j < m_gc.gc_tileMap.self_tileMap.size_y; j++)
                    if (!m_gc.gc_tileMap.self_tileMap.ll_tiles[i][j].b_empty)
                        mxLvl = Mathf.Max(mxLvl, m_gc.gc_tileMap.self_tileMap.ll_tiles[i][j].level);

                for (int i = 0; i < m_gc.gc_tileMap.self_tileMap.size_x; i++)
                for (int j = 0; j < m_gc.gc_tileMap.self_tileMap.size_y; j++)
                    if (m_gc.gc_tileMap.self_tileMap.ll_tiles[i][j].b_empty || m_gc.gc_tileMap.self_tileMap.ll_tiles[i][j].level >= mxLvl)
                        _upgrade_excludes.Add(new Vector2(i, j));

                // The comparison is against a fixed count of 16 rather than size_x * size_y, so
                // false is returned only when 16 cells were excluded.
                if (_upgrade_excludes.Count == 16) return false;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Shuffle and Swap are both priced against GameSettings.i_cost_shuffle. Swap also needs at
        /// least two filled tiles. Neither test looks at daily free uses or extra stock.
        /// </summary>
        public bool b_canShuffle(bool _b_isFree = false) { return _b_isFree || !(PlayerData.Instance.i_coins < GameSettings.Instance.i_cost_shuffle); }
        public bool b_canSwap(bool _b_isFree = false) { return (_b_isFree || PlayerData.Instance.i_coins >= GameSettings.Instance.i_cost_shuffle) && !(m_gc.gc_tileMap.self_tileMap.GetFilledCount() < 2); }

        /// <summary>
        /// Resets the per-game use counters and any open selection. The cost caches then recompute
        /// on the next call whenever the stored count differs.
        /// </summary>
        public override void Init() {
            i_used_remove = i_used_remove2 = i_used_rewind = i_used_upgrade = i_used_remove_stone = 0;
            b_openedSelection = false;
        }

        public void Rewind(bool _b_isFree = false) {
            if (!b_canRewind(_b_isFree)) return;

            // Both events fire before payment is taken.
            if (OnUsedPower != null) OnUsedPower(Type.Rewind);
            if (!_b_isFree) Ixnonia.Utils.Callback(OnUsedPowerPaid, Type.Rewind);

            AudioSet.playSFX("rewind");

            // Payment order is the five-, three- and two-per-day free tiers in that order, then
            // extra stock, then coins, matching Afford_Item. Only the coin branch raises
            // i_used_rewind. Example: with the three-per-day flag set and 3 free uses made, one
            // item of extra stock is spent instead of coins.
            if (!_b_isFree) {
                if (PlayerData.Instance.b_freeItemFiveTimes_perDay && PlayerData.Instance.i_used_rewind_free_perDay < 5) PlayerData.Instance.i_used_rewind_free_perDay += 1;
                else if (PlayerData.Instance.b_freeItemThreeTimes_perDay && PlayerData.Instance.i_used_rewind_free_perDay < 3) PlayerData.Instance.i_used_rewind_free_perDay += 1;
                else if (PlayerData.Instance.b_freeItemTwoTimes_perDay && PlayerData.Instance.i_used_rewind_free_perDay < 2) PlayerData.Instance.i_used_rewind_free_perDay += 1;
                else if (PlayerData.Instance.i_rewind_extra > 0) PlayerData.Instance.i_rewind_extra--;
                else {
                    PlayerData.Instance.i_coins -= Cost_Rewind();
                    i_used_rewind++;
                }
            }

            // The board is reversed after payment. The ghost writer then receives
            // WriteToSync(null) and FinishWrite, with no event.
            m_gc.Reverse();
            if (m_gc.gc_ghostWriter.b_active) {
                m_gc.gc_ghostWriter.WriteToSync(null);
                m_gc.gc_ghostWriter.FinishWrite();
            }
        }

        public bool Remove(bool _b_isFree = false) {
            if (!b_canRemove(_b_isFree)) return false;
            // Only empty cells are excluded, so any filled tile can be offered. FinishSelection
            // ignores a pick that is not a Building, and no payment happens until then.
            List<Vector2> ex = new List<Vector2>();
            for (int i = 0; i < m_gc.gc_tileMap.self_tileMap.size_x; i++)
                for (int j = 0; j < m_gc.gc_tileMap.self_tileMap.size_y; j++)
                    if (m_gc.gc_tileMap.self_tileMap.ll_tiles[i][j].b_empty)
                        ex.Add(new Vector2(i, j));
            b_openedSelection = true;
            if (GameController.OnOpenSelection != null) GameController.OnOpenSelection(ex, Type.Remove);
            return true;
        }

        public bool RemoveStone(bool _b_isFree = false) {
            if (!b_canRemoveStone(_b_isFree)) return false;
            // Every cell that is empty or not a Stone tile is excluded.
            List<Vector2> ex = new List<Vector2>();
            for (int i = 0; i < m_gc.gc_tileMap.self_tileMap.size_x; i++)
                for (int j = 0; j < m_gc.gc_tileMap.self_tileMap.size_y; j++)
                    if (m_gc.gc_tileMap.self_tileMap.ll_tiles[i][j].b_empty || GameUtils.GetTileType(m_gc.gc_tileMap.self_tileMap.ll_tiles[i][j].level) != TileType.Stone)
                        ex.Add(new Vector2(i, j));
            b_openedSelection = true;
            if (GameController.OnOpenSelection != null) GameController.OnOpenSelection(ex, Type.Remove_Stone);
            return true;
        }

        public void Remove2(bool _b_isFree = false) {
            if (!b_canRemove2(_b_isFree)) return;

            // The ghost sync is written before the callbacks and before the board changes.
            if (m_gc.gc_ghostWriter.b_active) m_gc.gc_ghostWriter.WriteToSync(null);

            if (OnUsedPower != null) OnUsedPower(Type.Remove2);
            if (!_b_isFree) Ixnonia.Utils.Callback(OnUsedPowerPaid, Type.Remove2);

            AudioSet.playSFX("renew");

            // Here the list holds the cells to remove, not exclusions: every filled tile of level
            // 2 or below. b_canRemove2 has already confirmed that at least one higher tile exists.
            List<Vector2> ex = new List<Vector2>();
            for (int i = 0; i < m_gc.gc_tileMap.self_tileMap.size_x; i++)
            for (int j = 0; j < m_gc.gc_tileMap.self_tileMap.size_y; j++)
                if (!m_gc.gc_tileMap.self_tileMap.ll_tiles[i][j].b_empty && m_gc.gc_tileMap.self_tileMap.ll_tiles[i][j].level <= 2)
                    ex.Add(new Vector2(i, j));

            if (!_b_isFree) {
                if (PlayerData.Instance.b_freeItemFiveTimes_perDay && PlayerData.Instance.i_used_remove2_free_perDay < 5) PlayerData.Instance.i_used_remove2_free_perDay += 1;
                else if (PlayerData.Instance.b_freeItemThreeTimes_perDay && PlayerData.Instance.i_used_remove2_free_perDay < 3) PlayerData.Instance.i_used_remove2_free_perDay += 1;
                else if (PlayerData.Instance.b_freeItemTwoTimes_perDay && PlayerData.Instance.i_used_remove2_free_perDay < 2) PlayerData.Instance.i_used_remove2_free_perDay += 1;
                else if (PlayerData.Instance.i_remove2_extra > 0) PlayerData.Instance.i_remove2_extra--;
                else {
                    PlayerData.Instance.i_coins -= Cost_Remove2();
                    i_used_remove2++;
                }
            }

            m_gc.Remove(ex);
            if (m_gc.gc_ghostWriter.b_active) {
                // The rn event carries no coordinates, unlike the rm, ug and rs events.
                m_gc.gc_ghostWriter.WriteToEvent(new GhostEvent() {
                    rn = new GhostEvent._rn()
                });
                m_gc.gc_ghostWriter.FinishWrite();
            }
        }
        
        public bool Upgrade(bool _b_isFree = false) {
            if (!b_canUpgrade(_b_isFree)) return false;
            // Uses the same exclusion rule as b_canUpgrade, recomputed into a new list that is
            // handed to the selection.
            int mxLvl = 0;
            for (int i = 0; i < m_gc.gc_tileMap.self_tileMap.size_x; i++)
                for (int j = 0; j < m_gc.gc_tileMap.self_tileMap.size_y; j++)
                    if (!m_gc.gc_tileMap.self_tileMap.ll_tiles[i][j].b_empty)
                        mxLvl = Mathf.Max(mxLvl, m_gc.gc_tileMap.self_tileMap.ll_tiles[i][j].level);

            List<Vector2> ex = new List<Vector2>();
            for (int i = 0; i < m_gc.gc_tileMap.self_tileMap.size_x; i++)
                for (int j = 0; j < m_gc.gc_tileMap.self_tileMap.size_y; j++)
                    if (m_gc.gc_tileMap.self_tileMap.ll_tiles[i][j].b_empty || m_gc.gc_tileMap.self_tileMap.ll_tiles[i][j].level >= mxLvl)
                        ex.Add(new Vector2(i, j));
            b_openedSelection = true;
            if (GameController.OnOpenSelection != null) GameController.OnOpenSelection(ex, Type.Upgrade);
            return true;
        }
        public void Shuffle(bool _b_isFree = false) {
            if (!b_canShuffle(_b_isFree)) return;

            // The board is captured before and after m_gc.Shuffle, so the sf event holds both
            // states. gs_before stays null when the writer is inactive. No coins, stock or daily
            // uses are taken in this method.
            GhostSync gs_before = null;
            if (m_gc.gc_ghostWriter.b_active) {
                m_gc.gc_ghostWriter.WriteToSync(null);
                gs_before = new GhostSync();
                m_gc.gc_tileMap.self_tileMap.ToData(ref gs_before.lvls, ref gs_before.ids, ref gs_before.bids);
            }

            if (OnUsedPower != null) OnUsedPower(Type.Shuffle);
            m_gc.Shuffle();
            if (m_gc.gc_ghostWriter.b_active) {
                GhostSync gs = new GhostSync();
                m_gc.gc_tileMap.self_tileMap.ToData(ref gs.lvls, ref gs.ids, ref gs.bids);
                m_gc.gc_ghostWriter.WriteToEvent(new GhostEvent() {
                    sf = new GhostEvent._sf() { f = gs_before, t = gs }
                });
                m_gc.gc_ghostWriter.FinishWrite();
            }
        }
        public bool Swap(bool _b_isFree) {
            // Empty cells are excluded from the selection, and the two picks arrive later in
            // FinishSelection2.
            List<Vector2> ex = new List<Vector2>();
            for (int i = 0; i < m_gc.gc_tileMap.self_tileMap.size_x; i++)
            for (int j = 0; j < m_gc.gc_tileMap.self_tileMap.size_y; j++)
                if (m_gc.gc_tileMap.self_tileMap.ll_tiles[i][j].b_empty)
                    ex.Add(new Vector2(i, j));
            b_openedSelection = true;
            if (GameController.OnOpenSelection != null) GameController.OnOpenSelection(ex, Type.Swap);
            return true;
        }

        /// <summary>
        /// Applies the chosen effect at (x, y) for Remove, Upgrade or Remove_Stone, and ignores any
        /// other type. Payment for Remove and Upgrade is taken here, not when the selection opened.
        /// </summary>
        public void FinishSelection(int x, int y, Type _type, bool _b_isFree = false) {
            b_openedSelection = false;

            if (_type == Type.Remove) {
                // A pick that is empty or not a Building ends the selection without payment,
                // events or board change.
                if (m_gc.gc_tileMap.self_tileMap.ll_tiles[x][y].b_empty || GameUtils.GetTileType(m_gc.gc_tileMap.self_tileMap.ll_tiles[x][y].level) != TileType.Building) return;

                if (!_b_isFree) {
                    if (PlayerData.Instance.b_freeItemFiveTimes_perDay && PlayerData.Instance.i_used_remove_free_perDay < 5) PlayerData.Instance.i_used_remove_free_perDay += 1;
                    else if (PlayerData.Instance.b_freeItemThreeTimes_perDay && PlayerData.Instance.i_used_remove_free_perDay < 3) PlayerData.Instance.i_used_remove_free_perDay += 1;
                    else if (PlayerData.Instance.b_freeItemTwoTimes_perDay && PlayerData.Instance.i_used_remove_free_perDay < 2) PlayerData.Instance.i_used_remove_free_perDay += 1;
                    else if (PlayerData.Instance.i_remove_extra > 0) PlayerData.Instance.i_remove_extra--;
                    else {
                        PlayerData.Instance.i_coins -= Cost_Remove();
                        i_used_remove++;
                    }
                }

                // Payment comes before the ghost sync and callbacks here, whereas Remove2 syncs
                // and raises events first.
                if (m_gc.gc_ghostWriter.b_active) m_gc.gc_ghostWriter.WriteToSync(null);
                if (OnUsedPower != null) OnUsedPower(Type.Remove);
                if (!_b_isFree) Ixnonia.Utils.Callback(OnUsedPowerPaid, Type.Remove);

                m_gc.Remove(new List<Vector2>() { new Vector2(x, y) });

                if (m_gc.gc_ghostWriter.b_active) {
                    m_gc.gc_ghostWriter.WriteToEvent(new GhostEvent() {
                        rm = new GhostEvent._rm() { x = x, y = y }
                    });
                    m_gc.gc_ghostWriter.FinishWrite();
                }
                
                AudioSet.playSFX("remove");
            }
            else if (_type == Type.Upgrade) {
                // Unlike Remove, the tile is not rechecked before payment and m_gc.Upgrade.
                if (!_b_isFree) {
                    if (PlayerData.Instance.b_freeItemFiveTimes_perDay && PlayerData.Instance.i_used_upgrade_free_perDay < 5) PlayerData.Instance.i_used_upgrade_free_perDay += 1;
                    else if (PlayerData.Instance.b_freeItemThreeTimes_perDay && PlayerData.Instance.i_used_upgrade_free_perDay < 3) PlayerData.Instance.i_used_upgrade_free_perDay += 1;
                    else if (PlayerData.Instance.b_freeItemTwoTimes_perDay && PlayerData.Instance.i_used_upgrade_free_perDay < 2) PlayerData.Instance.i_used_upgrade_free_perDay += 1;
                    else if (PlayerData.Instance.i_upgrade_extra > 0) PlayerData.Instance.i_upgrade_extra--;
                    else {
                        PlayerData.Instance.i_coins -= Cost_Upgrade();
                        i_used_upgrade++;
                    }
                }

                if (m_gc.gc_ghostWriter.b_active) m_gc.gc_ghostWriter.WriteToSync(null);

                if (OnUsedPower != null) OnUsedPower(Type.Upgrade);
                if (!_b_isFree) Ixnonia.Utils.Callback(OnUsedPowerPaid, Type.Upgrade);

                m_gc.Upgrade(x, y);

                if (m_gc.gc_ghostWriter.b_active) {
                    m_gc.gc_ghostWriter.WriteToEvent(new GhostEvent() {
                        ug = new GhostEvent._ug() { x = x, y = y }
                    });
                    m_gc.gc_ghostWriter.FinishWrite();
                }

                AudioSet.playSFX("upgrade");
            }
            else if (_type == Type.Remove_Stone) {
                // The pick must be a filled Stone tile. Stone removal is never charged and raises
                // no paid event.
                if (m_gc.gc_tileMap.self_tileMap.ll_tiles[x][y].b_empty || GameUtils.GetTileType(m_gc.gc_tileMap.self_tileMap.ll_tiles[x][y].level) != TileType.Stone) return;

                if (m_gc.gc_ghostWriter.b_active) m_gc.gc_ghostWriter.WriteToSync(null);
                if (OnUsedPower != null) OnUsedPower(Type.Remove_Stone);
                m_gc.Remove(new List<Vector2>() { new Vector2(x, y) });

                if (m_gc.gc_ghostWriter.b_active) {
                    m_gc.gc_ghostWriter.WriteToEvent(new GhostEvent() {
                        rs = new GhostEvent._rs() { x = x, y = y }
                    });
                    m_gc.gc_ghostWriter.FinishWrite();
                }

                AudioSet.playSFX("remove");
            }
        }
        /// <summary>
        /// Only Swap is handled. No payment is taken and nothing is written to the ghost writer.
        /// </summary>
        public void FinishSelection2(Vector2 a, Vector2 b, Type _type, bool _b_isFree = false) {
            b_openedSelection = false;

            if (_type == Type.Swap) {
                if (OnUsedPower != null) OnUsedPower(Type.Swap);

                m_gc.Swap(a, b);
                AudioSet.playSFX("remove");
            }
        }

        public void CancelSelection() {
            b_openedSelection = false;
        }

        /// <summary>
        /// The price is 2^uses × the GameSettings base cost, e.g. a base of 50 after 2 coin
        /// purchases gives 4 × 50 = 200. The cache is keyed only on the count, so a changed base
        /// cost is picked up only once the count changes.
        /// </summary>
        public int Cost_Remove() {
            if (_i_used_remove == i_used_remove) return _i_cost_remove;

            _i_used_remove = i_used_remove;
            _i_cost_remove = (int)Mathf.Pow(2, i_used_remove) * GameSettings.Instance.i_cost_remove;
            return _i_cost_remove;
        }
        /// <summary>
        /// Uses the same doubling and caching as Cost_Remove, driven by i_used_remove2.
        /// </summary>
        public int Cost_Remove2() {
            if (_i_used_remove2 == i_used_remove2) return _i_cost_remove2;

            _i_used_remove2 = i_used_remove2;
            _i_cost_remove2 = (int)Mathf.Pow(2, i_used_remove2) * GameSettings.Instance.i_cost_remove2;
            return _i_cost_remove2;
        }
        /// <summary>
        /// Uses the same doubling and caching as Cost_Remove, driven by i_used_rewind.
        /// </summary>
        public int Cost_Rewind() {
            if (_i_used_rewind == i_used_rewind) return _i_cost_rewind;

            _i_used_rewind = i_used_rewind;
            _i_cost_rewind = (int)Mathf.Pow(2, i_used_rewind) * GameSettings.Instance.i_cost_rewind;
            return _i_cost_rewind;
        }
        /// <summary>
        /// Uses the same doubling and caching as Cost_Remove, driven by i_used_upgrade.
        /// </summary>
        public int Cost_Upgrade() {
            if (_i_used_upgrade == i_used_upgrade) return _i_cost_upgrade;

            _i_used_upgrade = i_used_upgrade;
            _i_cost_upgrade = (int)Mathf.Pow(2, i_used_upgrade) * GameSettings.Instance.i_cost_upgrade;
            return _i_cost_upgrade;
        }
        public int Cost_Remove_Stone() {
            return 0;
        }

        /// <summary>
        /// Each Afford_* method passes its item's extra stock, today's free uses and current coin
        /// price to Afford_Item.
        /// </summary>
        public bool Afford_Remove() {
            return Afford_Item(PlayerData.Instance.i_remove_extra, PlayerData.Instance.i_used_remove_free_perDay, Cost_Remove());
        }
        public bool Afford_Remove2() {
            return Afford_Item(PlayerData.Instance.i_remove2_extra, PlayerData.Instance.i_used_remove2_free_perDay, Cost_Remove2());
        }
        public bool Afford_Rewind() {
            return Afford_Item(PlayerData.Instance.i_rewind_extra, PlayerData.Instance.i_used_rewind_free_perDay, Cost_Rewind());
        }
        public bool Afford_Upgrade() {
            return Afford_Item(PlayerData.Instance.i_upgrade_extra, PlayerData.Instance.i_used_upgrade_free_perDay, Cost_Upgrade());
        }
        /// <summary>
        /// Returns true if any source can cover a use: extra stock, an unused daily free tier, or
        /// enough coins. The tiers are OR-ed, so the largest set allowance wins; with both the
        /// five- and two-per-day flags set and 3 uses made, the result is still true.
        /// </summary>
        public bool Afford_Item(int extraItems, int usedFreePerDay, int price) {
            return extraItems > 0 ||
                (PlayerData.Instance.b_freeItemFiveTimes_perDay && usedFreePerDay < 5) ||
                (PlayerData.Instance.b_freeItemThreeTimes_perDay && usedFreePerDay < 3) ||
                (PlayerData.Instance.b_freeItemTwoTimes_perDay && usedFreePerDay < 2) ||
                PlayerData.Instance.i_coins >= price;
        }

        /// <summary>
        /// The explicit values fix each member's integer value, so reordering the members keeps
        /// them unchanged.
        /// </summary>
        public enum Type { Rewind = 0, Remove = 1, Remove2 = 2, Upgrade = 3, Shuffle = 4, Remove_Stone = 5, Swap = 6 }
    }
}
