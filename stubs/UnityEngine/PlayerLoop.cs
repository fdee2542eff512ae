// Stand-in for Unity's engine (UnityEngine): the player loop (frames, message methods, coroutines, Invoke) driven by a host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    public sealed class Coroutine {
        internal MonoBehaviour owner;
        internal int gen, kind, frame;   // kind: 0 next frame / seconds, 1 end of frame, 2 another coroutine
        internal double until;
        internal bool done;
        internal Coroutine wait;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool Dead => done || !Object.Alive(owner) || owner.coGen != gen;
    }

    public sealed class WaitForEndOfFrame { }

    public static class PlayerLoop {
        const double Eps = 1e-5;
        sealed class Inv { public MonoBehaviour owner; public string name; public double at; public int gen; }

        public static List<Exception> exceptions = new List<Exception>();
        internal static readonly List<Component> all = new List<Component>();
        static readonly List<Coroutine> cos = new List<Coroutine>();
        static readonly List<Inv> invs = new List<Inv>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        static bool inFrame;

        // The first frame whose phases something begun now may take part in.
        internal static int NextFrame => inFrame ? Time.frameCount + 1 : Time.frameCount;

        public static void RunFrame(float deltaTime, IList<KeyCode> keysDown = null, string inputString = "") {
            Time.deltaTime = deltaTime;
            // Time here advances only by the delta the host passes, however long the frame really
            // took, and only realtimeSinceStartup follows the wall clock; in Unity, deltaTime and
            // time come from the measured frame time.
            Time.t += deltaTime;
            Input.keys = keysDown == null ? new List<KeyCode>() : new List<KeyCode>(keysDown);
            Input.inputString = inputString ?? "";
            inFrame = true;
            try {
                all.RemoveAll(c => c.destroyed);
                var snap = all.Where(c => c is MonoBehaviour).ToArray();
                foreach (var c in snap)
                    if (c.on && !c.started && c.startFrame <= Time.frameCount) { c.started = true; Send(c, "Start"); }
                Each(snap, "Update");
                Resume(false);
                foreach (var i in invs.ToArray()) {
                    if (!Object.Alive(i.owner) || i.owner.invGen != i.gen) { invs.Remove(i); continue; }
                    if (Time.t + Eps < i.at) continue;
                    invs.Remove(i);
                    if (!Send(i.owner, i.name)) Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.name + " couldn't be called.");
                }
                Each(snap, "LateUpdate");
                Resume(true);
            } finally {
                inFrame = false;
                Time.frameCount++;
                Input.keys = null;
                Input.inputString = "";
            }
        }

        public static void Pause(bool paused) {
            foreach (var c in Live()) Send(c, "OnApplicationPause", paused, true);
        }

        public static void Quit() {
            foreach (var c in Live()) Send(c, "OnApplicationQuit");
            PlayerPrefs.Save();
        }

        public static void Reset() {
            foreach (var c in all.ToArray()) if (c is Transform t && t.par == null) Object.Destroy(t.gameObject);
            all.Clear();
            cos.Clear();
            invs.Clear();
            exceptions.Clear();
            inFrame = Application.isQuitRequested = false;
            Time.t = Time.deltaTime = Time.frameCount = 0;
            Input.keys = null;
            Input.inputString = "";
        }

        static Component[] Live() => all.Where(c => c is MonoBehaviour && c.awoken && !c.destroyed && c.gameObject.activeInHierarchy).ToArray();

        static void Each(Component[] snap, string message) {
            foreach (var c in snap) if (c.on && c.started) Send(c, message);
        }

        // Calls a message method (public or not, most derived first); false when the type has none.
        internal static bool Send(Component c, string message, object arg = null, bool hasArg = false) {
            var m = Find(c.GetType(), message, hasArg ? 1 : 0);
            if (m == null) return false;
            try {
                // A message method may be a coroutine (IEnumerator Start), as in Unity.
                if (m.Invoke(c, hasArg ? new[] { arg } : null) is IEnumerator e && c is MonoBehaviour mb) StartCoroutine(mb, e);
            } catch (Exception x) { Report(x); }
            return true;
        }

        static MethodInfo Find(Type type, string name, int argc) {
            if (methods.TryGetValue((type, name, argc), out var m)) return m;
            const BindingFlags F = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = type; m == null && t != null && t != typeof(object); t = t.BaseType)
                m = t.GetMethods(F).FirstOrDefault(x => x.Name == name && !x.IsGenericMethodDefinition && x.GetParameters().Length == argc);
            return methods[(type, name, argc)] = m;
        }

        internal static void Report(Exception x) {
            while (x is TargetInvocationException t && t.InnerException != null) x = t.InnerException;
            Debug.LogException(x);
            exceptions.Add(x);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine) {
            var co = new Coroutine { owner = mb, gen = mb.coGen };
            if (!mb.gameObject.activeInHierarchy) {
                Debug.LogError("Coroutine couldn't be started because the game object '" + mb.name + "' is inactive!");
                co.done = true;
                return co;
            }
            co.stack.Push(routine);
            cos.Add(co);
            Step(co);
            return co;
        }

        static void Resume(bool endOfFrame) {
            foreach (var co in cos.ToArray()) {
                if (co.Dead) continue;
                bool due = endOfFrame ? co.kind == 1
                    : co.kind == 0 ? co.frame <= Time.frameCount && Time.t + Eps >= co.until
                    : co.kind == 2 && co.wait.Dead;
                if (due) Step(co);
            }
            cos.RemoveAll(c => c.Dead);
        }

        static void Step(Coroutine co) {
            while (true) {
                var e = co.stack.Peek();
                bool more;
                try { more = e.MoveNext(); } catch (Exception x) { Report(x); co.done = true; return; }
                if (co.Dead) return;
                if (!more) {
                    co.stack.Pop();
                    if (co.stack.Count == 0) { co.done = true; return; }
                    continue;
                }
                co.kind = 0;
                co.frame = NextFrame;
                co.until = 0;
                switch (e.Current) {
                    case IEnumerator nested: co.stack.Push(nested); continue;
                    case Coroutine w: if (w.Dead) continue; co.kind = 2; co.wait = w; return;
                    case WaitForEndOfFrame _: co.kind = 1; return;
                    default: return;
                }
            }
        }

        internal static void Invoke(MonoBehaviour mb, string name, float time) =>
            invs.Add(new Inv { owner = mb, name = name, at = Time.t + time, gen = mb.invGen });

        internal static void CancelInvoke(MonoBehaviour mb, string name) => invs.RemoveAll(i => i.owner == mb && i.name == name);
    }
}
