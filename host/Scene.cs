// The host's scene: what Unity's scene file would hold, built in code. Every controller and view is
// a GameObject; public fields of component, widget and GameObject type get child objects named after
// the field.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public static class Scene {
    /// <summary>
    /// One simulated frame is a thirtieth of a second; Run steps time in these units.
    /// </summary>
    public const float f_frame = 1f / 30f;

    /// <summary>
    /// Maps a field name to the view name given to the view component filled into that field.
    /// </summary>
    static readonly Dictionary<string, string> d_views = new Dictionary<string, string> {
        {"comp_start", "Start"}, {"comp_shop", "IAP"}, {"comp_theme", "Theme"}, {"comp_popup_bundle", "Popup_Bundle"},
        {"comp_ach", "Achievement"}, {"comp_gift_code", "Gift_Code"}, {"comp_game", "Game"}, {"comp_wheel", "Wheel"},
        {"comp_popup", "Popup"}, {"comp_popup_gem", "Popup_Gem"}, {"comp_daily_reward", "Daily_Reward"},
        {"comp_ufo_gem", "UFO_Gem"}, {"comp_ufo_iap", "UFO_IAP"}, {"comp_popup_rating", "Popup_Rating"},
        {"comp_popup_comment", "Popup_Comment"}, {"comp_popup_mp", "Popup_MP"}, {"comp_headstart_up", "Headstart_Upgrade"},
        {"comp_headstart_dc", "Headstart_DC"}, {"comp_headstart_theme", "Headstart_Theme"}
    };

    /// <summary>
    /// Views no controller field holds; Build adds each as a child "view_NAME" of the UIController
    /// object, of the given type, and sets its view name.
    /// </summary>
    static readonly Dictionary<string, Type> d_extraViews = new Dictionary<string, Type> {
        {"Settings", typeof(SettingsComponent)}, {"Settings_Language", typeof(SettingsLanguageComponent)},
        {"GameOver", typeof(GameOverComponent)}, {"Result", typeof(ResultComponent)}, {"MP_Start", typeof(MPComponent_Start)},
        {"MP_Search", typeof(MPComponent_Search)}, {"Surv_Result", typeof(MPComponent_Result)},
        {"Theme_Loading_Game", typeof(GenericMenuViewComponent)}, {"Connecting", typeof(GenericMenuViewComponent)},
        {"CP_Quit", typeof(GenericMenuViewComponent)}, {"Surv_Char", typeof(GenericMenuViewComponent)}
    };

    /// <summary>
    /// List fields are filled only for these names, with this many entries; a List field of any
    /// other name stays null.
    /// </summary>
    static readonly Dictionary<string, int> d_listSizes = new Dictionary<string, int> {
        {"l_cells", 16}, {"l_rows", 4}, {"l_slots", 5}, {"l_toggles", 6}, {"l_spr_toggles", 6}
    };

    /// <summary>
    /// Maps a child field to the field whose object becomes its parent, so a button sits under the
    /// group that shows or hides it.
    /// </summary>
    static readonly Dictionary<string, string> d_parents = new Dictionary<string, string> {
        {"btn_sp", "go_title"}, {"btn_mp", "go_title"}, {"btn_tutorial", "go_title"}, {"btn_theme", "go_title"},
        {"btn_leaderboard", "go_title"}, {"btn_share", "go_title"}, {"btn_sp_back", "go_sp"}, {"btn_sp_new", "go_sp"},
        {"btn_sp_cont", "go_sp"}, {"btn_back", "go_back"}, {"lbl_orgPrice", "go_orgPrice"}, {"lbl_counter", "go_counter"},
        {"btn_gpgs", "go_gpgs"}, {"btn_restore", "go_restore"}, {"btn_ask_yes", "go_ask"}, {"btn_ask_no", "go_ask"}
    };

    public static UIController ui {
        get { return UIController.Instance; }
    }

    /// <summary>
    /// A new scene on the prefs file at _prefs, started and run until its first views are shown.
    /// </summary>
    public static void Build(string _prefs) {
        PlayerLoop.Reset();
        PlayerPrefs.path = _prefs;
        List<GameObject> roots = new List<GameObject>();
        // Roots are activated in this order, and the code below picks UIController as the last
        // root and UIController_Global as the one before it.
        foreach (Type t in new[] { typeof(AchievementController), typeof(PlayerDataController), typeof(TimeController), typeof(ThemeController), typeof(ResourceController),
            typeof(LocalizationController), typeof(PriceController), typeof(UfoController),
            typeof(NotificationController), typeof(DailyRewardController), typeof(UIController_MP), typeof(GameController),
            typeof(UIController_Global), typeof(UIController) }) {
            GameObject go = new GameObject(t.Name);
            // Each root is inactive while its component is added and filled, so in Unity's rules
            // Awake waits until every field already points at its child.
            go.SetActive(false);
            Fill((MonoBehaviour)go.AddComponent(t));
            roots.Add(go);
        }
        GameObject ui = roots[roots.Count - 1];
        foreach (KeyValuePair<string, Type> v in d_extraViews) {
            // The extra views are made after Fill, so Fill does not reach them; Child leaves them
            // inactive until a view is shown.
            GenericMenuViewComponent c = (GenericMenuViewComponent)Child(ui.transform, "view_" + v.Key, v.Value);
            c.view = v.Key;
        }
        ThemeComponent theme = roots[roots.Count - 2].GetComponent<UIController_Global>().comp_theme;
        // Every theme in GameSettings.themes plus "RU" gets a button; l_btns is replaced so it
        // holds exactly these, in this order.
        List<string> themes = new List<string>(GameSettings.themes) { "RU" };
        theme.l_btns = new List<ThemeComponent_Btn>();
        for (int i = 0; i < themes.Count; i++) {
            // Each button is a child named theme_KEY of the grid that Fill made for the public
            // grid field.
            ThemeComponent_Btn b = (ThemeComponent_Btn)Child(theme.grid.transform, "theme_" + themes[i], typeof(ThemeComponent_Btn));
            b.s_theme = themes[i];
            theme.l_btns.Add(b);
        }
        foreach (GameObject go in roots) go.SetActive(true);
        // Runs the first frame and then until menu tweens end, so the first screen shows settled
        // views.
        Run(0f);
    }

    static Component Child(Transform _parent, string _name, Type _t) {
        GameObject go = new GameObject(_name);
        go.transform.SetParent(_parent);
        // GameObject and Transform fields get a bare object, and its transform is returned as the
        // component.
        Component c = _t == typeof(GameObject) || _t == typeof(Transform) ? go.transform : go.AddComponent(_t);
        // Buttons get a Collider because Find and Screen offer a button only while its Collider is
        // enabled.
        if (c is GenericMenuViewBtn) go.AddComponent<Collider>();
        // Menu views start hidden, except the top bar, which Shown always lists.
        if (c is GenericMenuViewComponent && !(c is TopComponent)) go.SetActive(false);
        // Fill runs on the new component too, so nested widget fields get their own children.
        if (c is MonoBehaviour) Fill((MonoBehaviour)c);
        return c;
    }

    static bool Fillable(Type _t) {
        return _t == typeof(GameObject) || typeof(Component).IsAssignableFrom(_t);
    }

    static object Make(Transform _parent, string _name, Type _t) {
        Component c = Child(_parent, _name, _t);
        // A GameObject field gets the object itself, any other type the component.
        return _t == typeof(GameObject) ? (object)c.gameObject : c;
    }

    /// <summary>
    /// Fills the public fields of a component with children named after them.
    /// </summary>
    public static void Fill(MonoBehaviour _c) {
        foreach (FieldInfo f in _c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)) {
            // Fields that already hold a value, as from an initializer, are kept, and fields
            // declared by UnityEngine types are skipped.
            if (f.GetValue(_c) != null || f.DeclaringType.Namespace == "UnityEngine") continue;
            Type t = f.FieldType;
            if (Fillable(t)) {
                object o = Make(_c.transform, f.Name, t);
                f.SetValue(_c, o);
                string v;
                if (o is GenericMenuViewComponent && d_views.TryGetValue(f.Name, out v)) ((GenericMenuViewComponent)o).view = v;
            } else if (t.IsArray && Fillable(t.GetElementType())) {
                // An array field gets a single element, named FIELD_0.
                Array a = Array.CreateInstance(t.GetElementType(), 1);
                a.SetValue(Make(_c.transform, f.Name + "_0", t.GetElementType()), 0);
                f.SetValue(_c, a);
            } else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && Fillable(t.GetGenericArguments()[0])) {
                int n;
                if (!d_listSizes.TryGetValue(f.Name, out n)) continue;
                IList l = (IList)Activator.CreateInstance(t);
                // Elements are named FIELD_0 up to FIELD_n-1: l_rows gets l_rows_0 to l_rows_3.
                for (int i = 0; i < n; i++) l.Add(Make(_c.transform, f.Name + "_" + i, t.GetGenericArguments()[0]));
                f.SetValue(_c, l);
            }
        }
        // Reparenting runs after this component's fields are filled, and only when the component
        // has both fields of a pair.
        foreach (KeyValuePair<string, string> p in d_parents) {
            FieldInfo child = _c.GetType().GetField(p.Key), parent = _c.GetType().GetField(p.Value);
            // The moved child keeps its name, so its path becomes GROUP/NAME, as go_title/btn_sp.
            if (child != null && parent != null) Transform(child.GetValue(_c)).SetParent(Transform(parent.GetValue(_c)));
        }
    }

    static Transform Transform(object _o) {
        return _o is GameObject ? ((GameObject)_o).transform : ((Component)_o).transform;
    }

    /// <summary>
    /// Runs _seconds of frames, then on until no menu tween is left.
    /// </summary>
    public static void Run(float _seconds, IList<KeyCode> _keys = null, string _typed = "") {
        // Only the first frame carries the keys and typed text.
        PlayerLoop.RunFrame(f_frame, _keys, _typed);
        // Frames go on until _seconds are covered: 1 second gives about 30 frames in all, while
        // anything under 1/30 gives only the first.
        for (float t = f_frame; t < _seconds; t += f_frame) PlayerLoop.RunFrame(f_frame);
        // Then at least three more frames, and while the UIController cannot take a click, more up
        // to 900 (30 seconds) in this loop.
        for (int i = 0; i < 3 || (i < 900 && ui != null && !ui.CanClick()); i++) PlayerLoop.RunFrame(f_frame);
    }

    /// <summary>
    /// The shown views, top first, then the top bar.
    /// </summary>
    public static List<GenericMenuViewComponent> Shown() {
        List<GenericMenuViewComponent> l = new List<GenericMenuViewComponent>();
        var stack = ui.viewController.l_menuStack;
        // The stack is read from its end, so the newest entry comes first.
        for (int i = stack.Count - 1; i >= 0; i--) {
            GenericMenuViewComponent c = ui.viewController.Get(stack[i].view);
            // A view on the stack twice is listed once, at its higher place; views not showing are
            // left out.
            if (c.isShowing && !l.Contains(c)) l.Add(c);
        }
        // The top bar is added last, whether shown or not.
        l.Add(UIController_Global.Instance.comp_top);
        return l;
    }

    /// <summary>
    /// The views that take a tap: the top view and the top bar.
    /// </summary>
    static List<GenericMenuViewComponent> Tappable() {
        List<GenericMenuViewComponent> l = Shown();
        // With more than two entries only the first (top view) and last (top bar) take taps; with
        // two or fewer, all do.
        return l.Count > 2 ? new List<GenericMenuViewComponent> { l[0], l[l.Count - 1] } : l;
    }

    static void Walk(Transform _t, string _path, Action<Transform, string> _a) {
        // Counts siblings by name so that repeats get suffixes: three children named row give row,
        // row#1 and row#2.
        Dictionary<string, int> seen = new Dictionary<string, int>();
        for (int i = 0; i < _t.childCount; i++) {
            Transform c = _t.GetChild(i);
            // Inactive children and everything under them are skipped, so a hidden group hides its
            // buttons and labels.
            if (!c.gameObject.activeSelf) continue;
            int k;
            seen.TryGetValue(c.name, out k);
            seen[c.name] = k + 1;
            string p = _path + c.name + (k > 0 ? "#" + k : string.Empty);
            _a(c, p);
            Walk(c, p + "/", _a);
        }
    }

    /// <summary>
    /// A label or sprite in the shown views, or what takes a tap in the top view and the top bar, by
    /// its path under the view or its own name.
    /// </summary>
    public static T Find<T>(string _name) where T : Component {
        // Types derived from UIWidget are sought in every shown view, others only in the tappable
        // ones; views are tried top first, so the top view wins.
        foreach (GenericMenuViewComponent v in typeof(UIWidget).IsAssignableFrom(typeof(T)) ? Shown() : Tappable()) {
            T found = null;
            Walk(v.transform, string.Empty, (t, p) => {
                T c = t.GetComponent<T>();
                // Matches the full path, the object's own name or any path ending in /NAME; the
                // first match in walk order wins, and a button counts only while its Collider is
                // enabled.
                if (found == null && c != null && (p == _name || t.name == _name || p.EndsWith("/" + _name)) && (!(c is GenericMenuViewBtn) || t.GetComponent<Collider>().enabled)) found = c;
            });
            if (found != null) return found;
        }
        return null;
    }

    public static bool Click(string _name) {
        GenericMenuViewBtn b = Find<GenericMenuViewBtn>(_name);
        if (b == null) return false;
        // OnClick is sent by message, as a tap would send it; Run then lets the result and any
        // tween settle.
        b.gameObject.SendMessage("OnClick");
        Run(0f);
        return true;
    }

    public static string Screen() {
        var stack = ui.viewController.l_menuStack;
        // The first line lists the menu stack bottom to top, joined by " > ".
        System.Text.StringBuilder sb = new System.Text.StringBuilder("views: " + string.Join(" > ", stack.ConvertAll(x => x.view)) + "\n");
        List<GenericMenuViewComponent> tappable = Tappable();
        foreach (GenericMenuViewComponent v in Shown()) {
            List<string> labels = new List<string>(), sprites = new List<string>(), sliders = new List<string>(), btns = new List<string>();
            Walk(v.transform, string.Empty, (t, p) => {
                UILabel l = t.GetComponent<UILabel>();
                // Labels print as path="text", sprites as path=name and sliders with up to three
                // decimals in invariant culture, as 0.5.
                if (l != null && !string.IsNullOrEmpty(l.text)) labels.Add(p + "=\"" + l.text + "\"");
                UISprite s = t.GetComponent<UISprite>();
                if (s != null && !string.IsNullOrEmpty(s.spriteName)) sprites.Add(p + "=" + s.spriteName);
                UISlider sld = t.GetComponent<UISlider>();
                if (sld != null) sliders.Add(p + "=" + sld.value.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture));
                // Buttons are listed only for tappable views, so the list matches what click can
                // reach.
                if (tappable.Contains(v) && t.GetComponent<GenericMenuViewBtn>() != null && t.GetComponent<Collider>().enabled) btns.Add(p);
            });
            // A view without a view name is headed by its object name.
            sb.Append("[" + (v.view ?? v.name) + "]\n");
            if (labels.Count > 0) sb.Append("  labels: " + string.Join(" ", labels) + "\n");
            if (sprites.Count > 0) sb.Append("  sprites: " + string.Join(" ", sprites) + "\n");
            if (sliders.Count > 0) sb.Append("  sliders: " + string.Join(" ", sliders) + "\n");
            if (btns.Count > 0) sb.Append("  click: " + string.Join(" ", btns) + "\n");
        }
        return sb.ToString();
    }
}
