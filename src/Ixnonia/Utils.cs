/*
 * Shared helpers: callback invokers that accept null, Unix time conversion, random picking, and
 * small UI and language lookups. The seeded pickers share a seed and a position that the caller
 * stores and passes by ref. PickFromListFromSeed reads the item at the position and AdvanceRandom
 * moves it. Both rebuild the same shuffled bag from the seed on each call, so picks repeat exactly
 * for a given seed and weights.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Ixnonia {
    public static class Utils {
        public static void Callback(Action _a) {
            if (_a != null) _a();
        }

        public static void Callback<T>(Action<T> _a, T _v) {
            if (_a != null) _a(_v);
        }

        static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static double DateTimeToUnixTimestamp(DateTime _d) {
            // A DateTime of Unspecified kind is treated as local by ToUniversalTime; one hour past
            // the epoch in UTC gives 3600.
            return (_d.ToUniversalTime() - epoch).TotalSeconds;
        }

        public static DateTime UnixTimeStampToDateTime_Local(double _t) {
            return epoch.AddSeconds(_t).ToLocalTime();
        }

        /// <summary>
        /// Weighted pick; an entry with weight 0 is never picked.
        /// </summary>
        public static T PickFromList<T>(List<float> _weights, List<T> _list) {
            float total = 0f;
            // _weights must have at least as many entries as _list.
            for (int i = 0; i < _list.Count; i++) total += _weights[i];
            // Unity's float Range can return total itself. Trace with weights {1, 0, 2}: total is
            // 3, and r = 1.5 passes index 0 (r becomes 0.5), skips index 1 and returns index 2.
            float r = UnityEngine.Random.Range(0f, total);
            int last = 0;
            for (int i = 0; i < _list.Count; i++) {
                if (_weights[i] <= 0f) continue;
                last = i;
                if (r < _weights[i]) return _list[i];
                r -= _weights[i];
            }
            // Reached when r is not below any remaining weight, for example when r equals total.
            // Returns the last item with positive weight, or index 0 if there is none.
            return _list[last];
        }

        /// <summary>
        /// Appends _n distinct random items of _list to _into.
        /// </summary>
        public static void PickFromList<T>(List<T> _list, int _n, ref List<T> _into) {
            List<T> l = new List<T>(_list);
            // Stops early when _list holds fewer than _n items. Picks come from a copy, so _list
            // itself is unchanged.
            for (int i = 0; i < _n && l.Count > 0; i++) {
                int k = UnityEngine.Random.Range(0, l.Count);
                _into.Add(l[k]);
                l.RemoveAt(k);
            }
        }

        /// <summary>
        /// The weights are counts in a bag shuffled by the seed: {3, 2} holds index 0 three times and
        /// index 1 twice. The bag is read at _pos without moving it; a used-up bag starts a new one.
        /// </summary>
        public static T PickFromListFromSeed<T>(ref int _seed, ref int _pos, List<int> _weights, List<T> _list) {
            List<int> bag = Bag(_seed, _weights);
            // A position past the end draws a new seed and restarts at 0 before the read.
            if (_pos >= bag.Count) NextBag(ref _seed, ref _pos);
            return _list[Bag(_seed, _weights)[_pos]];
        }

        public static void AdvanceRandom(ref int _seed, ref int _pos, List<int> _weights) {
            // A bag of 5 gives positions 0 to 4, then position 0 again under a new seed.
            _pos++;
            if (_pos >= Bag(_seed, _weights).Count) NextBag(ref _seed, ref _pos);
        }

        public static void LogListFromSeed<T>(int _seed, int _pos, List<int> _weights, List<T> _list) {
            List<int> bag = Bag(_seed, _weights);
            string s = string.Empty;
            for (int i = 0; i < bag.Count; i++) {
                s += (i == _pos ? "[" + _list[bag[i]] + "]" : _list[bag[i]].ToString()) + " ";
            }
            Debug.Log(s);
        }

        static List<int> Bag(int _seed, List<int> _weights) {
            List<int> bag = new List<int>();
            for (int i = 0; i < _weights.Count; i++)
                for (int j = 0; j < _weights[i]; j++) bag.Add(i);
            // A fixed seed gives the same System.Random sequence in the same runtime, so the same
            // seed and weights rebuild the same bag.
            System.Random r = new System.Random(_seed);
            for (int i = bag.Count - 1; i > 0; i--) {
                int k = r.Next(i + 1);
                int t = bag[i]; bag[i] = bag[k]; bag[k] = t;
            }
            return bag;
        }

        static void NextBag(ref int _seed, ref int _pos) {
            // The next seed comes from the current one and lies in 1 to 255, since Next excludes
            // its upper bound.
            _seed = new System.Random(_seed).Next(1, 256);
            _pos = 0;
        }

        public static List<EventDelegate> GetCallback(Action _a) {
            // Wraps _a in a new lambda, so _a is invoked only when the delegate fires.
            return new List<EventDelegate> { new EventDelegate(() => _a()) };
        }

        public static string LangToLabel(string _lang) {
            switch (_lang) {
            case "english": return "English";
            case "t.chinese": return "繁體中文";
            case "s.chinese": return "简体中文";
            case "japanese": return "日本語";
            case "korean": return "한국어";
            // Unknown codes are shown as given.
            default: return _lang;
            }
        }

        public static string LangToSuffix(string _lang) {
            switch (_lang) {
            case "t.chinese": return "_hk";
            case "s.chinese": return "_ch";
            case "japanese": return "_jpn";
            case "korean": return "_kr";
            // Any other code, english included, uses _eng.
            default: return "_eng";
            }
        }

        public static void ResetScroll(UIPanel _panel) {
            if (_panel != null) _panel.clipOffset = Vector2.zero;
        }

        public static void SetActive(GameObject _go, bool _b) {
            if (_go != null) _go.SetActive(_b);
        }
    }

    public static class TransformExtensions {
        public static T InstantiateTo<T>(this Transform _parent, T _prefab, bool _active) where T : Component {
            T t = UnityEngine.Object.Instantiate(_prefab, _parent);
            t.gameObject.SetActive(_active);
            return t;
        }
    }
}
