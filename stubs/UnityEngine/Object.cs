// Stand-in for Unity's engine (UnityEngine): Object with Unity's null semantics, Instantiate, Destroy, Find; GameObject.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    public class Object {
        string _name;
        internal bool destroyed, dying;

        public virtual string name { get => _name; set => _name = value; }

        internal static bool Alive(Object o) => (object)o != null && !o.destroyed;
        public static bool operator ==(Object a, Object b) {
            if ((object)a == null) return !Alive(b);
            if ((object)b == null) return !Alive(a);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => Alive(o);
        public override bool Equals(object o) => o is Object x ? this == x : o == null && destroyed;
        public override int GetHashCode() => base.GetHashCode();

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Clone(original, parent);

        static T Clone<T>(T original, Transform parent) where T : Object {
            if (!Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if ((object)src == null) {
                // A plain Object gets a shallow MemberwiseClone here, so its reference fields are
                // shared with the original; Unity copies such objects through serialization.
                var o = (Object)original.MemberwiseClone();
                o.name = original.name + "(Clone)";
                return (T)o;
            }
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject copy = CopyTree(src, map);
            copy.name = src.name + "(Clone)";
            foreach (var kv in map)
                if (kv.Key is Component c && !(c is Transform)) CopyFields(c, (Component)kv.Value, map);
            copy.transform.localPosition = parent == null ? src.transform.position : src.transform.localPosition;
            if (parent != null) copy.transform.Link(parent);
            copy.Sync();
            return (T)map[original];
        }

        static GameObject CopyTree(GameObject g, Dictionary<Object, Object> map) {
            var n = new GameObject(g.name) { self = g.activeSelf };
            map[g] = n;
            map[g.transform] = n.transform;
            n.transform.localPosition = g.transform.localPosition;
            foreach (var c in g.comps) {
                if (c is Transform) continue;
                var k = (Component)Activator.CreateInstance(c.GetType(), true);
                if (c is Behaviour b) ((Behaviour)k).en = b.enabled;
                map[c] = k;
                n.Attach(k, false);
            }
            foreach (var t in g.transform.kids) CopyTree(t.gameObject, map).transform.Link(n.transform);
            return n;
        }

        // Serialized fields as Unity copies them: public or [SerializeField], not [NonSerialized], readonly or delegates.
        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map) {
            const BindingFlags F = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(F))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly
                        && !typeof(Delegate).IsAssignableFrom(f.FieldType))
                        f.SetValue(to, Remap(f.GetValue(from), map));
        }

        /// <summary>
        /// Only arrays and List&lt;T&gt; get a new container; any other reference value, such as a
        /// plain class instance or a Dictionary, ends up shared by original and clone, whereas
        /// Unity's Instantiate re-creates [Serializable] class fields and leaves out types it can't
        /// serialize.
        /// </summary>
        static object Remap(object v, Dictionary<Object, Object> map) {
            object M(object x) => x is Object o && map.TryGetValue(o, out var m) ? m : x;
            if (v is Array a && a.Rank == 1) {
                a = (Array)a.Clone();
                if (!a.GetType().GetElementType().IsValueType) for (int i = 0; i < a.Length; i++) a.SetValue(M(a.GetValue(i)), i);
                return a;
            }
            if (v is IList l && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>)) {
                var n = (IList)Activator.CreateInstance(v.GetType());
                foreach (var x in l) n.Add(M(x));
                return n;
            }
            return M(v);
        }

        /// <summary>
        /// Takes effect at once here: OnDisable and OnDestroy run inside this call and the object
        /// compares equal to null straight after, while Unity defers destruction to the end of the
        /// current frame.
        /// </summary>
        public static void Destroy(Object o) {
            if (!Alive(o) || o.dying) return;
            if (o is GameObject g) g.Kill();
            else if (o is Transform) Debug.LogError("Can't destroy the Transform of '" + o.name + "'; destroy its GameObject.");
            else if (o is Component c) c.gameObject.Kill(c);
            else o.destroyed = true;
        }

        public static T FindObjectOfType<T>() where T : Object => PlayerLoop.all.Where(Found).OfType<T>().FirstOrDefault();

        public static Object[] FindObjectsOfType(Type type) {
            var l = PlayerLoop.all.Where(c => type.IsInstanceOfType(c) && Found(c)).ToArray();
            var a = (Object[])Array.CreateInstance(type, l.Length);
            Array.Copy(l, a, l.Length);
            return a;
        }

        static bool Found(Component c) => !c.destroyed && !c.dying && c.gameObject.activeInHierarchy;
    }

    public sealed class GameObject : Object {
        internal readonly List<Component> comps = new List<Component>();
        internal bool self = true;

        public Transform transform { get; }
        public GameObject gameObject => this;
        public GameObject() : this("New Game Object") { }
        public GameObject(string name) {
            this.name = name;
            transform = new Transform();
            Attach(transform, false);
        }

        public bool activeSelf => self;
        public bool activeInHierarchy => self && !destroyed && (transform.par == null || transform.par.gameObject.activeInHierarchy);

        public void SetActive(bool value) {
            if (self == value || destroyed) return;
            self = value;
            Sync();
        }

        public T GetComponent<T>() => comps.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => comps.Find(type.IsInstanceOfType);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive) => transform.GetComponentsInChildren(type, includeInactive);
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType) {
            var c = (Component)Activator.CreateInstance(componentType, true);
            Attach(c, true);
            return c;
        }

        public void SendMessage(string methodName) => Send(methodName, null, false);
        public void SendMessage(string methodName, object value) => Send(methodName, value, true);
        /// <summary>
        /// Components without a matching method are skipped silently here; Unity's SendMessage by
        /// default logs an error when nothing receives the message.
        /// </summary>
        void Send(string m, object v, bool hasArg) {
            if (!activeInHierarchy) return;
            foreach (var c in comps.ToArray()) if (!c.destroyed) PlayerLoop.Send(c, m, v, hasArg);
        }

        internal void Attach(Component c, bool sync) {
            c.gameObject = this;
            comps.Add(c);
            PlayerLoop.all.Add(c);
            if (sync) Sync(c);
        }

        // Brings every component of the subtree in line with its active/enabled state (Awake, OnEnable, OnDisable).
        internal void Sync() {
            foreach (var c in comps.ToArray()) Sync(c);
            foreach (var t in transform.kids.ToArray()) t.gameObject.Sync();
        }

        internal void Sync(Component c) {
            if (c.dying || c.destroyed || (object)c.gameObject != this) return;
            if (!activeInHierarchy) { c.coGen++; c.invGen++; }
            else if (!c.awoken) { c.awoken = true; PlayerLoop.Send(c, "Awake"); }
            bool want = activeInHierarchy && c.isEnabled && !c.dying && !c.destroyed;
            if (want == c.on) return;
            c.on = want;
            if (want && !c.started) c.startFrame = PlayerLoop.NextFrame;
            PlayerLoop.Send(c, want ? "OnEnable" : "OnDisable");
        }

        // Destroys the whole object (only == null) or just one component: OnDisable, then OnDestroy, then gone.
        internal void Kill(Component only = null) {
            var cs = new List<Component>();
            if ((object)only != null) { only.dying = true; cs.Add(only); } else { Collect(cs); transform.Link(null); }
            foreach (var c in cs) if (c.on) { c.on = false; PlayerLoop.Send(c, "OnDisable"); }
            foreach (var c in cs) if (c.awoken) PlayerLoop.Send(c, "OnDestroy");
            foreach (var c in cs) { c.destroyed = true; c.gameObject.destroyed |= (object)only == null; }
            comps.Remove(only);
        }

        void Collect(List<Component> cs) {
            dying = true;
            foreach (var c in comps) { c.dying = true; cs.Add(c); }
            foreach (var t in transform.kids) t.gameObject.Collect(cs);
        }
    }
}
