// Stand-in for Unity's engine (UnityEngine): PlayerPrefs kept in memory and saved as JSON to PlayerPrefs.path when set.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace UnityEngine {
    public static class PlayerPrefs {
        sealed class Store {
            public Dictionary<string, int> ints = new Dictionary<string, int>();
            public Dictionary<string, string> strings = new Dictionary<string, string>();
        }

        static readonly JsonSerializerOptions json = new JsonSerializerOptions {
            IncludeFields = true, NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };
        static string _path;
        static Store store;

        // Setting it drops what is in memory; the file (if any) is read on next use.
        public static string path { get => _path; set { _path = value; store = null; } }

        static Store S => store ??= Load();

        static Store Load() {
            if (_path != null && File.Exists(_path)) {
                try { return JsonSerializer.Deserialize<Store>(File.ReadAllText(_path), json) ?? new Store(); } catch (Exception e) { Debug.LogWarning("PlayerPrefs: can't read " + _path + ": " + e.Message); }
            }
            return new Store();
        }

        public static void SetInt(string key, int value) { DeleteKey(key); S.ints[key] = value; }
        public static void SetString(string key, string value) { DeleteKey(key); S.strings[key] = value; }
        public static int GetInt(string key, int defaultValue = 0) => S.ints.TryGetValue(key, out var v) ? v : defaultValue;
        public static string GetString(string key, string defaultValue = "") => S.strings.TryGetValue(key, out var v) ? v : defaultValue;
        public static bool HasKey(string key) => S.ints.ContainsKey(key) || S.strings.ContainsKey(key);

        public static void DeleteKey(string key) {
            S.ints.Remove(key);
            S.strings.Remove(key);
        }

        public static void DeleteAll() => store = new Store();

        public static void Save() {
            // With no path set, this stub writes nothing and the data lives only in memory,
            // whereas Unity's Save writes the preferences to disk.
            if (_path == null) return;
            string dir = Path.GetDirectoryName(Path.GetFullPath(_path));
            Directory.CreateDirectory(dir);
            File.WriteAllText(_path + ".tmp", JsonSerializer.Serialize(S, json));
            File.Move(_path + ".tmp", _path, true);
        }
    }
}
