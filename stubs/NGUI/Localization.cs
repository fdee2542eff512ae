// Stand-in for NGUI's Localization: texts per language read from Resources/Localization.csv (KEY,<language>,...).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

public static class Localization {
    static string[] langs;
    static Dictionary<string, string[]> texts;
    static int cur;

    public static string[] knownLanguages { get { Ensure(); return langs; } }

    // Setting a language that is not known is ignored.
    public static string language {
        get { Ensure(); return langs.Length > 0 ? langs[cur] : ""; }
        set { Ensure(); int i = Array.IndexOf(langs, value); if (i >= 0) cur = i; }
    }

    public static string Get(string key) {
        Ensure();
        return key != null && texts.TryGetValue(key, out var v) && !string.IsNullOrEmpty(v[cur]) ? v[cur] : key;
    }

    static void Ensure() {
        if (texts != null) return;
        // The CSV is read from disk under the program's base folder. NGUI instead loads its
        // localization as a TextAsset through Unity's Resources.
        string p = Path.Combine(AppContext.BaseDirectory, "Resources", "Localization.csv");
        Load(File.Exists(p) ? File.ReadAllText(p, Encoding.UTF8) : "");
    }

    // Replaces the data; the current language is kept when the new data has it, else the first one is used.
    static void Load(string csvText) {
        string old = langs != null && langs.Length > 0 ? langs[cur] : null;
        var rows = Parse((csvText ?? "").TrimStart('\uFEFF'));
        langs = rows.Count > 0 ? rows[0].GetRange(1, rows[0].Count - 1).ToArray() : new string[0];
        texts = new Dictionary<string, string[]>();
        for (int i = 1; i < rows.Count; i++) {
            var r = rows[i];
            if (r[0] == "") continue;
            var v = new string[Math.Max(langs.Length, 1)];
            for (int j = 0; j < v.Length; j++) v[j] = j + 1 < r.Count ? r[j + 1] : "";
            texts[r[0]] = v;
        }
        cur = Math.Max(0, Array.IndexOf(langs, old));
    }

    static List<List<string>> Parse(string s) {
        var rows = new List<List<string>>();
        var row = new List<string>();
        var f = new StringBuilder();
        bool quoted = false;
        for (int i = 0; i < s.Length; i++) {
            char c = s[i];
            if (quoted) {
                if (c != '"') f.Append(c);
                else if (i + 1 < s.Length && s[i + 1] == '"') { f.Append('"'); i++; }
                else quoted = false;
            } else if (c == '"') quoted = true;
            else if (c == ',') { row.Add(f.ToString()); f.Clear(); }
            else if (c == '\r' || c == '\n') {
                if (c == '\r' && i + 1 < s.Length && s[i + 1] == '\n') i++;
                row.Add(f.ToString()); f.Clear();
                rows.Add(row); row = new List<string>();
            } else f.Append(c);
        }
        if (f.Length > 0 || row.Count > 0) { row.Add(f.ToString()); rows.Add(row); }
        return rows;
    }
}
