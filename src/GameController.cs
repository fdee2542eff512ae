/*
 * Runs the single-player board game. Play fills a new or saved board, Place puts the next tile on
 * an empty cell, and Merge lifts a group of three or more joined buildings of one level into the
 * next level, adding score, coins and records of the highest and seen levels. Every move and item
 * use ends in AfterMove, which marks the game as unsaved, raises the high score and enters
 * Continue when the board is full; items first return a Continue game to Playing. State changes go
 * out through OnStateChange, and the board is written as Progress JSON to the "Save" pref on pause
 * or quit when unsaved, or whenever forced.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using GC;

/// <summary>
/// The single-player board: a tap on an empty cell places the next tile, three or more joined
/// tiles of one level merge into the next level, and a full board goes to Continue. The game is
/// kept in the "Save" pref.
/// </summary>
public class GameController : MonoBehaviour {
    public static GameController Instance { get; private set; }

    /// <summary>
    /// Static events shared by every instance; listeners get the old state, then the new one.
    /// </summary>
    public static Action<GameState, GameState> OnStateChange;
    public static Action OnInitAsNew;
    public static Action<Progress> OnInitFromProgress;
    public static Action<List<Vector2>, GC_Power.Type> OnOpenSelection;

    public GameState m_state = GameState.Start;
    public GameMode m_mode = GameMode.Single;
    public bool b_played;
    public bool b_tutorial;

    public GC_Power gc_power = new GC_Power();
    public GC_Continue gc_continue = new GC_Continue();
    public GC_TileMap gc_tileMap = new GC_TileMap();
    public GC_Stack gc_stack = new GC_Stack();
    public GC_GhostWriter gc_ghostWriter = new GC_GhostWriter();
    public GC_Save gc_save = new GC_Save();
    public GC_Time gc_time = new GC_Time();

    public int i_next = 1;
    public int i_score;
    /// <summary>
    /// Set by every move and cleared when the game is saved, reset or finished, so only unsaved
    /// changes are written on pause or quit.
    /// </summary>
    bool b_pendingSave;

    void Awake() {
        Instance = this;
        // Each part gets its back reference before any Init runs, since GC_GhostWriter.Init reads
        // m_gc.
        foreach (_Abs a in new _Abs[] {gc_power, gc_continue, gc_tileMap, gc_stack, gc_ghostWriter, gc_save, gc_time}) {
            a.m_gc = this;
        }
    }

    void Start() {
        // m_state starts at Start, so listeners first see Start to Start.
        SetState(GameState.Start);
    }

    void OnDestroy() {
        Instance = null;
    }

    void SetState(GameState _s) {
        GameState from = m_state;
        m_state = _s;
        // The state is set before the listeners run, so they read the new m_state.
        if (OnStateChange != null) OnStateChange(from, _s);
    }

    void InitParts() {
        gc_power.Init();
        gc_continue.Init();
        gc_tileMap.Init();
        gc_stack.Init();
        gc_ghostWriter.Init();
        i_score = 0;
    }

    /// <summary>
    /// Goes on with the saved game, or starts a new one with a few starting buildings; the
    /// tutorial always starts its own board.
    /// </summary>
    public void Play(bool _tutorial) {
        // Mode is set before InitParts, so the ghost writer reads Single and stays off.
        m_mode = GameMode.Single;
        b_tutorial = _tutorial;
        b_played = true;
        InitParts();
        if (!_tutorial && gc_save.b_hasSave) {
            // The saved board overwrites the fresh one InitParts made.
            Progress p = JsonConvert.DeserializeObject<Progress>(PlayerPrefs.GetString("Save"));
            Load(p);
            Ixnonia.Utils.Callback(OnInitFromProgress, p);
        } else {
            if (_tutorial) {
                // Tutorial board: two level-1 tiles at (0,0) and (1,0) and a level-1 next tile, so
                // one placement beside them can make a group of three.
                Tile(0, 0).b_empty = Tile(1, 0).b_empty = false;
                Tile(0, 0).level = Tile(1, 0).level = 1;
                i_next = 1;
            } else {
                // Three tries at random cells; a try that hits a filled cell is skipped, so a new
                // board gets at most three tiles.
                for (int n = 0; n < 3; n++) {
                    int x = UnityEngine.Random.Range(0, gc_tileMap.self_tileMap.size_x), y = UnityEngine.Random.Range(0, gc_tileMap.self_tileMap.size_y);
                    if (!Tile(x, y).b_empty) continue;
                    Tile(x, y).b_empty = false;
                    // The integer Random.Range excludes its top, so the level is 1 or 2.
                    Tile(x, y).level = UnityEngine.Random.Range(1, 3);
                    // A tile that would already join a group of three is taken back, so the board
                    // starts with no group ready to merge.
                    if (Group(x, y).Count >= 3) Tile(x, y).b_empty = true;
                }
                i_next = NextLevel();
            }
            Ixnonia.Utils.Callback(OnInitAsNew);
        }
        SetState(GameState.Playing);
    }

    Tile Tile(int _x, int _y) {
        return gc_tileMap.self_tileMap.ll_tiles[_x][_y];
    }

    int NextLevel() {
        // Range(0, 5) gives 0 to 4, so one time in five the next tile is level 2, otherwise level
        // 1.
        return UnityEngine.Random.Range(0, 5) == 0 ? 2 : 1;
    }

    public bool AllowInput() {
        return m_state == GameState.Playing;
    }

    public void Place(int _x, int _y) {
        // Ignored outside Playing, while an item selection is open, or on a filled cell.
        if (!AllowInput() || gc_power.b_openedSelection || !Tile(_x, _y).b_empty) return;
        // The board before the move is pushed, so Reverse can undo it.
        gc_stack.l_stack.Add(ToProgress());
        Tile(_x, _y).b_empty = false;
        Tile(_x, _y).level = i_next;
        // The next tile is drawn before merging.
        i_next = NextLevel();
        AudioSet.playSFX("place");
        Merge(_x, _y);
        AfterMove();
    }

    /// <summary>
    /// Joined tiles of the cell's level, the cell included.
    /// </summary>
    List<Vector2> Group(int _x, int _y) {
        List<Vector2> l = new List<Vector2> { new Vector2(_x, _y) };
        int lvl = Tile(_x, _y).level;
        // Breadth-first: l grows while it is walked, and each filled neighbour of the same level
        // inside the board is added once.
        for (int k = 0; k < l.Count; k++) {
            foreach (Vector2 d in new Vector2[] {new Vector2(1, 0), new Vector2(-1, 0), new Vector2(0, 1), new Vector2(0, -1)}) {
                Vector2 v = l[k] + d;
                if (v.x < 0 || v.y < 0 || v.x >= gc_tileMap.self_tileMap.size_x || v.y >= gc_tileMap.self_tileMap.size_y || l.Contains(v)) continue;
                Tile t = Tile((int)v.x, (int)v.y);
                if (!t.b_empty && t.level == lvl) l.Add(v);
            }
        }
        return l;
    }

    void Merge(int _x, int _y) {
        // Repeats while the tile is a building below the top level, so merges chain: three
        // level-2s make a level 3 at the placed cell, which merges again if two joined level-3s
        // touch it.
        while (Tile(_x, _y).level < GameSettings.Instance.i_levels && GameUtils.GetTileType(Tile(_x, _y).level) == TileType.Building) {
            List<Vector2> l = Group(_x, _y);
            if (l.Count < 3) return;
            // Every group cell but the first, which is the placed cell itself, is emptied, so the
            // merged tile stays where the move was made.
            for (int i = 1; i < l.Count; i++) Tile((int)l[i].x, (int)l[i].y).b_empty = true;
            int lvl = ++Tile(_x, _y).level;
            AudioSet.playSFX("merge");
            // Score gains ten times the new level: a merge into level 3 adds 30 score and 3 coins,
            // or 6 with double coin.
            i_score += lvl * 10;
            PlayerData.Instance.i_coins += PlayerDataController.Instance.IsDoubleCoin() ? lvl * 2 : lvl;
            PlayerData.Instance.AddMerged(lvl);
            string theme = ThemeController.Instance.s_theme;
            if (lvl > PlayerData.Instance.GetCurrentHighestLevel(theme)) PlayerData.Instance.SetCurrentHighestLevel(lvl, theme);
            if (!PlayerData.HasSeenBuilding(lvl, theme)) PlayerData.SetSeenBuilding(lvl, theme);
            // A merge in the tutorial marks the tutorial as shown and writes player data at once.
            if (b_tutorial) {
                PlayerData.Instance.b_showedTutorial = true;
                PlayerData.SaveAndWrite();
            }
        }
    }

    void AfterMove() {
        b_pendingSave = true;
        if (PlayerData.Instance.i_hScore < i_score) PlayerData.Instance.i_hScore = i_score;
        // Full means every cell is filled, 16 on the 4x4 board; only a Playing game moves to
        // Continue.
        if (m_state == GameState.Playing && gc_tileMap.self_tileMap.GetFilledCount() == gc_tileMap.self_tileMap.size_x * gc_tileMap.self_tileMap.size_y) SetState(GameState.Continue);
    }

    public Progress ToProgress() {
        Progress p = new Progress { i_next = i_next, i_score = i_score };
        // The same row-major order as TileMap.ToData and Load.
        for (int j = 0; j < gc_tileMap.self_tileMap.size_y; j++)
            for (int i = 0; i < gc_tileMap.self_tileMap.size_x; i++) p.lvls.Add(Tile(i, j).b_empty ? 0 : Tile(i, j).level);
        return p;
    }

    void Load(Progress _p) {
        for (int j = 0; j < gc_tileMap.self_tileMap.size_y; j++)
            for (int i = 0; i < gc_tileMap.self_tileMap.size_x; i++) {
                // A 0 entry makes the cell empty; lvls must hold size_x*size_y entries.
                Tile(i, j).level = _p.lvls[j * gc_tileMap.self_tileMap.size_x + i];
                Tile(i, j).b_empty = _p.lvls[j * gc_tileMap.self_tileMap.size_x + i] == 0;
            }
        i_next = _p.i_next;
        i_score = _p.i_score;
    }

    /// <summary>
    /// Clears the board and, unless keepSave, the saved game; toTitle goes back to the title.
    /// </summary>
    public void Reset(bool _toTitle, bool _keepSave = false) {
        InitParts();
        b_tutorial = false;
        b_pendingSave = false;
        // Reset(true, true) leaves for the title but keeps the saved game for the next Play.
        if (!_keepSave) PlayerPrefs.DeleteKey("Save");
        if (_toTitle) SetState(GameState.Start);
    }

    /// <summary>
    /// Game over: the completed-game counters are counted and the saved game is dropped.
    /// </summary>
    public void Finish() {
        PlayerData.Instance.i_completedGames++;
        PlayerData.Instance.i_completedGamesThisVersion++;
        PlayerData.Instance.b_playedOnce = true;
        // The saved game is dropped, so the next Play starts a new board.
        PlayerPrefs.DeleteKey("Save");
        b_pendingSave = false;
        PlayerData.SaveAndWrite();
        SetState(GameState.GameOver);
    }

    /// <summary>
    /// Back to play on a full board, so that an item can still be used.
    /// </summary>
    public void Resume() {
        SetState(GameState.Playing);
    }

    public void UsedContinue() {
        gc_continue.b_used = true;
        SetState(GameState.Playing);
    }

    void OnApplicationPause(bool _paused) {
        // Only going into pause writes an unsaved game; coming back writes nothing.
        if (_paused) SaveIfPending();
    }

    void OnApplicationQuit() {
        SaveIfPending();
    }

    public void SaveIfPending() {
        if (b_pendingSave) ForceSave();
    }

    public void ForceSave() {
        // Tutorial and survival games are never written to "Save".
        if (b_tutorial || m_mode != GameMode.Single) return;
        PlayerPrefs.SetString("Save", JsonConvert.SerializeObject(ToProgress()));
        PlayerData.SaveAndWrite();
        b_pendingSave = false;
    }

    public void SaveAndQuitSolo() {
        ForceSave();
        SetState(GameState.Start);
    }

    public void QuitTutorial() {
        PlayerData.Instance.b_showedTutorial = true;
        PlayerData.SaveAndWrite();
        Reset(true, true);
    }

    public void Reverse() {
        List<Progress> l = gc_stack.l_stack;
        if (l.Count == 0) return;
        // The newest board is loaded and then removed, so each call undoes one placement, score
        // and next tile included; with an empty stack nothing happens.
        Load(l[l.Count - 1]);
        l.RemoveAt(l.Count - 1);
        AfterPower();
    }

    public void Remove(List<Vector2> _cells) {
        // Cells are only marked empty; their levels stay but count for nothing while empty.
        foreach (Vector2 v in _cells) Tile((int)v.x, (int)v.y).b_empty = true;
        AfterPower();
    }

    public void Upgrade(int _x, int _y) {
        Upgrade(_x, _y, Tile(_x, _y).level + 1);
    }

    public void Upgrade(int _x, int _y, int _level) {
        // The level is set directly, then merged as if a tile had been placed there.
        Tile(_x, _y).level = _level;
        Merge(_x, _y);
        AfterPower();
    }

    public void Shuffle() {
        // Levels of filled cells are collected, shuffled and written back in the same cell order,
        // so filled cells stay filled and only their levels move.
        List<int> l = new List<int>();
        for (int i = 0; i < gc_tileMap.self_tileMap.size_x; i++)
            for (int j = 0; j < gc_tileMap.self_tileMap.size_y; j++)
                if (!Tile(i, j).b_empty) l.Add(Tile(i, j).level);
        GenericUtils.Shuffle(l);
        int k = 0;
        for (int i = 0; i < gc_tileMap.self_tileMap.size_x; i++)
            for (int j = 0; j < gc_tileMap.self_tileMap.size_y; j++)
                if (!Tile(i, j).b_empty) Tile(i, j).level = l[k++];
        // Each filled cell is merged afterwards, so groups formed by the shuffle resolve.
        for (int i = 0; i < gc_tileMap.self_tileMap.size_x; i++)
            for (int j = 0; j < gc_tileMap.self_tileMap.size_y; j++)
                if (!Tile(i, j).b_empty) Merge(i, j);
        AfterPower();
    }

    public void Swap(Vector2 _a, Vector2 _b) {
        Tile a = Tile((int)_a.x, (int)_a.y), b = Tile((int)_b.x, (int)_b.y);
        // The Tile objects themselves trade places, so an empty cell can be swapped too.
        gc_tileMap.self_tileMap.ll_tiles[(int)_a.x][(int)_a.y] = b;
        gc_tileMap.self_tileMap.ll_tiles[(int)_b.x][(int)_b.y] = a;
        foreach (Vector2 v in new[] { _a, _b })
            if (!Tile((int)v.x, (int)v.y).b_empty) Merge((int)v.x, (int)v.y);
        AfterPower();
    }

    void AfterPower() {
        // A Continue game returns to Playing before AfterMove checks the board, so a board that is
        // still full goes straight back to Continue.
        if (m_state == GameState.Continue) SetState(GameState.Playing);
        AfterMove();
    }
}
