// Stand-in for DOTween (DG.Tweening): sequences of intervals, callbacks and nested tweens, run on game time.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening {
    public delegate void TweenCallback();

    public abstract class Tween {
        internal const float Eps = 1e-4f;
        public object id;
        internal float dur, pos;
        internal bool killed, complete;
        internal int startFrame;
        internal Tween parent;

        public bool IsActive() => !killed && !complete;
        public float Duration() => dur;

        // complete: plays it to the end first, firing the callbacks left.
        public void Kill(bool complete = false) {
            if (!IsActive()) return;
            if (complete) Goto(dur);
            killed = true;
        }

        internal abstract void Goto(float t);

        internal static void Call(TweenCallback cb) {
            try { cb?.Invoke(); } catch (Exception e) { PlayerLoop.Report(e); }
        }
    }

    /// <summary>
    /// Only Append, AppendCallback and AppendInterval build a sequence here. DOTween's Sequence
    /// also offers Join, Insert, Prepend, loops and OnComplete, which this one lacks.
    /// </summary>
    public sealed class Sequence : Tween {
        sealed class Item { public float at; public Tween tween; public TweenCallback cb; public bool fired; }
        readonly List<Item> items = new List<Item>();

        public Sequence Append(Tween t) {
            if (t == null || t == this || t.parent != null) return this;
            t.parent = this;
            DOTween.active.Remove(t);
            items.Add(new Item { at = dur, tween = t });
            dur += t.dur;
            return this;
        }

        public Sequence AppendCallback(TweenCallback cb) {
            items.Add(new Item { at = dur, cb = cb });
            return this;
        }

        public Sequence AppendInterval(float seconds) {
            dur += Math.Max(0f, seconds);
            return this;
        }

        internal override void Goto(float t) {
            if (!IsActive()) return;
            pos = Math.Min(t, dur);
            foreach (var it in items.ToArray()) {
                if (killed || it.at > pos + Eps) break;
                if (it.tween != null) it.tween.Goto(pos - it.at);
                else if (!it.fired) { it.fired = true; Call(it.cb); }
            }
            if (IsActive() && pos + Eps >= dur) complete = true;
        }
    }

    public static class TweenSettingsExtensions {
        public static T SetId<T>(this T t, object id) where T : Tween { t.id = id; return t; }
    }

    public static class DOTween {
        internal static readonly List<Tween> active = new List<Tween>();
        static Runner runner;

        // Starts playing on the next frame's update.
        public static Sequence Sequence() {
            if (runner == null) runner = new GameObject("[DOTween]").AddComponent<Runner>();
            var s = new Sequence { startFrame = PlayerLoop.NextFrame };
            active.Add(s);
            return s;
        }

        public static int Kill(object id, bool complete = false) {
            int n = 0;
            foreach (var t in active.ToArray())
                if (t.IsActive() && Equals(t.id, id)) { t.Kill(complete); n++; }
            return n;
        }

        sealed class Runner : MonoBehaviour {
            void Update() {
                foreach (var t in active.ToArray())
                    if (t.IsActive() && t.parent == null && t.startFrame <= Time.frameCount) t.Goto(t.pos + Time.deltaTime);
                active.RemoveAll(t => !t.IsActive() || t.parent != null);
            }

            void OnDestroy() {
                foreach (var t in active) t.killed = true;
                active.Clear();
            }
        }
    }
}
