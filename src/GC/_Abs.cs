/*
 * Board model and the parts GameController holds. Each part derives from _Abs, gets its controller
 * through m_gc in GameController.Awake, and most are reset by Init whenever a game starts or is
 * reset. TileMap stores a 4x4 grid as columns of Tile; ToData flattens it row by row into the
 * three arrays a GhostSync carries, and GC_GhostWriter collects such snapshots and GhostEvents
 * during a survival game. GC_Stack keeps the boards Reverse steps back through, GC_Save only
 * checks the "Save" pref, and GC_Time tells whether characters may be chosen.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GC {
    [Serializable]
    public abstract class _Abs {
        /// <summary>
        /// NonSerialized keeps the back reference out of serialization, so serializing a part does
        /// not take in the whole controller.
        /// </summary>
        [NonSerialized]
        public GameController m_gc;

        public abstract void Init();
    }

    [Serializable]
    public class Tile {
        /// <summary>
        /// A tile starts empty; its level counts only while b_empty is false.
        /// </summary>
        public bool b_empty = true;
        public int level;
    }

    /// <summary>
    /// ll_tiles[x][y]; a filled tile below level 1 is a stone.
    /// </summary>
    [Serializable]
    public class TileMap {
        /// <summary>
        /// The sizes are read in the constructor to build the grid; each ll_tiles[x] is a column of
        /// size_y tiles.
        /// </summary>
        public int size_x = 4;
        public int size_y = 4;
        public List<List<Tile>> ll_tiles = new List<List<Tile>>();

        public TileMap() {
            for (int i = 0; i < size_x; i++) {
                ll_tiles.Add(new List<Tile>());
                for (int j = 0; j < size_y; j++) ll_tiles[i].Add(new Tile());
            }
        }

        public bool HasBuilding() {
            return Find(t => !t.b_empty && GameUtils.GetTileType(t.level) == TileType.Building);
        }

        public bool HasStone() {
            return Find(t => !t.b_empty && GameUtils.GetTileType(t.level) == TileType.Stone);
        }

        public int GetFilledCount() {
            int n = 0;
            // The callback never returns true, so Find visits every tile and n ends as the number
            // of filled tiles.
            Find(t => { if (!t.b_empty) n++; return false; });
            return n;
        }

        /// <summary>
        /// Appends the (x, y) of each building to the given list without clearing it first.
        /// </summary>
        public void GetBuildings(ref List<Vector2> _into) {
            for (int i = 0; i < size_x; i++)
                for (int j = 0; j < size_y; j++)
                    if (!ll_tiles[i][j].b_empty && GameUtils.GetTileType(ll_tiles[i][j].level) == TileType.Building) _into.Add(new Vector2(i, j));
        }

        /// <summary>
        /// Row by row: an empty cell is level 0, id 0; bids marks buildings.
        /// </summary>
        public void ToData(ref int[] _lvls, ref int[] _ids, ref int[] _bids) {
            _lvls = new int[size_x * size_y];
            _ids = new int[size_x * size_y];
            _bids = new int[size_x * size_y];
            for (int j = 0; j < size_y; j++)
                for (int i = 0; i < size_x; i++) {
                    Tile t = ll_tiles[i][j];
                    // Row-major index: cell x=2, y=1 on a 4-wide board lands at 1*4+2 = 6, the
                    // same order GameController.ToProgress uses.
                    int k = j * size_x + i;
                    _lvls[k] = t.b_empty ? 0 : t.level;
                    // Ids only mark filled cells, always with 1.
                    _ids[k] = t.b_empty ? 0 : 1;
                    _bids[k] = !t.b_empty && GameUtils.GetTileType(t.level) == TileType.Building ? 1 : 0;
                }
        }

        /// <summary>
        /// Stops at the first tile for which the test is true.
        /// </summary>
        bool Find(Func<Tile, bool> _f) {
            for (int i = 0; i < size_x; i++)
                for (int j = 0; j < size_y; j++)
                    if (_f(ll_tiles[i][j])) return true;
            return false;
        }
    }

    [Serializable]
    public class GhostSync {
        public int[] lvls;
        public int[] ids;
        public int[] bids;
    }

    [Serializable]
    public class GhostEvent {
        public class _rn { }
        public class _sf { public GhostSync f; public GhostSync t; }
        public class _rm { public int x; public int y; }
        public class _ug { public int x; public int y; }
        public class _rs { public int x; public int y; }
        public _rn rn;
        public _sf sf;
        public _rm rm;
        public _ug ug;
        public _rs rs;
    }

    [Serializable]
    public class GC_TileMap : _Abs {
        public TileMap self_tileMap = new TileMap();

        public override void Init() {
            // A new map replaces the old one, so a list taken from the old map still holds the old
            // tiles.
            self_tileMap = new TileMap();
        }
    }

    /// <summary>
    /// Boards before each placement, newest last.
    /// </summary>
    [Serializable]
    public class GC_Stack : _Abs {
        public List<Progress> l_stack = new List<Progress>();

        public override void Init() {
            l_stack.Clear();
        }
    }

    /// <summary>
    /// Records board snapshots and events for a multiplayer replay; inactive in single play.
    /// </summary>
    [Serializable]
    public class GC_GhostWriter : _Abs {
        public bool b_active;
        public List<GhostSync> l_sync = new List<GhostSync>();
        public List<GhostEvent> l_events = new List<GhostEvent>();
        public int i_written;

        public override void Init() {
            // Records only in survival mode, so Init must run after m_mode is set.
            b_active = m_gc.m_mode == GameMode.Survival;
            l_sync.Clear();
            l_events.Clear();
            i_written = 0;
        }

        public void WriteToSync(GhostSync _s) {
            // Given null, a snapshot of the current board is taken.
            if (_s == null) {
                _s = new GhostSync();
                m_gc.gc_tileMap.self_tileMap.ToData(ref _s.lvls, ref _s.ids, ref _s.bids);
            }
            l_sync.Add(_s);
        }

        public void WriteToEvent(GhostEvent _e) {
            l_events.Add(_e);
        }

        public void FinishWrite() {
            i_written++;
        }
    }

    [Serializable]
    public class GC_Save : _Abs {
        public bool b_hasSave {
            get { return PlayerPrefs.HasKey("Save"); }
        }

        public override void Init() {
        }
    }

    [Serializable]
    public class GC_Time : _Abs {
        public override void Init() {
        }

        /// <summary>
        /// Characters are chosen before a survival game starts.
        /// </summary>
        public bool CanSelectChar() {
            // Both tests must hold: a survival game that has not started playing yet.
            return m_gc.m_mode == GameMode.Survival && m_gc.m_state == GameState.Start;
        }
    }
}
