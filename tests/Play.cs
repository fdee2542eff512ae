using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives the host's scene as a player does: clicks, keys and frames.
/// </summary>
public static class Play {
    public static string NewPrefs() {
        string p = Path.GetTempFileName();
        File.Delete(p);
        return p;
    }

    /// <summary>
    /// A start on the prefs file (new ones when null); returns its path.
    /// </summary>
    public static string Launch(string _prefs = null) {
        _prefs = _prefs ?? NewPrefs();
        IAPController.GetInstance().b_testPays = false;
        ConnectionTester.Instance.b_hasConnection = true;
        Scene.Build(_prefs);
        return _prefs;
    }

    /// <summary>
    /// A first start: US picked as the free theme, the daily reward taken, the title shown.
    /// </summary>
    public static string Title(string _prefs = null) {
        _prefs = Launch(_prefs);
        Click("theme_US/btn_select");
        Wait(3f);
        Click("btn_ok");
        Assert.Equal(UIView.Start, Top);
        return _prefs;
    }

    /// <summary>
    /// A new single-player game past the tutorial (headstart declined), on the board given row by row ("1 2 . .").
    /// </summary>
    public static void Game(params string[] _rows) {
        Title();
        PlayerData.Instance.b_showedTutorial = true;
        Click("btn_sp");
        // A new player is offered the double-coin headstart on every new game.
        if (Top == UIView.Headstart_DC) Click("btn_close");
        Assert.Equal(UIView.Game, Top);
        if (_rows.Length > 0) Board(_rows);
    }

    public static void Board(params string[] _rows) {
        var m = GameController.Instance.gc_tileMap.self_tileMap;
        for (int y = 0; y < 4; y++) {
            string[] c = _rows[y].Split(' ');
            for (int x = 0; x < 4; x++) {
                m.ll_tiles[x][y].b_empty = c[x] == ".";
                m.ll_tiles[x][y].level = c[x] == "." ? 0 : int.Parse(c[x]);
            }
        }
    }

    public static string Rows() {
        List<string> l = new List<string>();
        var m = GameController.Instance.gc_tileMap.self_tileMap;
        for (int y = 0; y < 4; y++) {
            string s = string.Empty;
            for (int x = 0; x < 4; x++) s += (x > 0 ? " " : "") + (m.ll_tiles[x][y].b_empty ? "." : m.ll_tiles[x][y].level.ToString());
            l.Add(s);
        }
        return string.Join("|", l);
    }

    public static void Click(string _name) {
        Assert.True(Scene.Click(_name), "no button " + _name + " on\n" + Scene.Screen());
    }

    public static void Wait(float _seconds) {
        Scene.Run(_seconds);
    }

    public static void Escape() {
        Scene.Run(0f, new[] { KeyCode.Escape });
    }

    public static UIView Top {
        get { return UIController.Instance.currentViewEnum; }
    }

    public static List<string> Views {
        get { return UIController.Instance.viewController.l_menuStack.ConvertAll(x => x.view); }
    }

    public static string Label(string _name) {
        UILabel l = Scene.Find<UILabel>(_name);
        Assert.True(l != null, "no label " + _name + " on\n" + Scene.Screen());
        return l.text;
    }
}
