// Stand-in for Unity's engine (UnityEngine): Component, Behaviour, MonoBehaviour, Transform, Collider, Texture, ParticleSystem.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public class Component : Object {
        internal bool awoken, on, started;
        internal int startFrame, coGen, invGen;
        internal virtual bool isEnabled => true;

        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);

        // Self and descendants, depth-first; the array's element type is t so it can be cast to t[].
        public Component[] GetComponentsInChildren(Type t, bool includeInactive) {
            var l = new List<Component>();
            Collect(gameObject, t, includeInactive, l);
            var a = typeof(Component).IsAssignableFrom(t) ? (Component[])Array.CreateInstance(t, l.Count) : new Component[l.Count];
            l.CopyTo(a);
            return a;
        }

        static void Collect(GameObject g, Type t, bool inactive, List<Component> l) {
            if (!inactive && !g.activeInHierarchy) return;
            foreach (var c in g.comps) if (t.IsInstanceOfType(c)) l.Add(c);
            foreach (var k in g.transform.kids) Collect(k.gameObject, t, inactive, l);
        }
    }

    public class Behaviour : Component {
        internal bool en = true;
        internal override bool isEnabled => en;
        public bool enabled {
            get => en;
            set {
                if (en == value) return;
                en = value;
                if (gameObject != null) gameObject.Sync(this);
            }
        }
    }

    public class MonoBehaviour : Behaviour {
        public Coroutine StartCoroutine(IEnumerator routine) => PlayerLoop.StartCoroutine(this, routine);
        public void Invoke(string methodName, float time) => PlayerLoop.Invoke(this, methodName, time);
        public void CancelInvoke(string methodName) => PlayerLoop.CancelInvoke(this, methodName);
    }

    public class Collider : Component {
        /// <summary>
        /// A plain field here that nothing reads, so turning it off changes nothing; in Unity,
        /// disabling a Collider takes it out of collisions.
        /// </summary>
        public bool enabled = true;
    }

    public class Transform : Component, IEnumerable {
        internal Transform par;
        internal readonly List<Transform> kids = new List<Transform>();

        /// <summary>
        /// Internal here, whereas Unity exposes localPosition publicly.
        /// </summary>
        internal Vector3 localPosition { get; set; }
        /// <summary>
        /// The world position is just the sum of local positions up the parent chain; parent
        /// rotation and scale, which Unity applies, play no part here.
        /// </summary>
        public Vector3 position {
            get => par == null ? localPosition : par.position + localPosition;
            set => localPosition = par == null ? value : value - par.position;
        }
        public Transform parent { get => par; set => SetParent(value); }
        public int childCount => kids.Count;
        public Transform GetChild(int index) => kids[index];
        /// <summary>
        /// Only subtracts the world position; Unity's InverseTransformPoint also undoes rotation
        /// and scale.
        /// </summary>
        public Vector3 InverseTransformPoint(Vector3 p) => p - position;

        // Keeps the world position, like Unity's default.
        public void SetParent(Transform p) {
            if ((object)p == par) return;
            for (var x = p; x != null; x = x.par)
                if ((object)x == this) { Debug.LogError("Can't parent '" + name + "' under its own child."); return; }
            var world = position;
            Link(p);
            position = world;
            gameObject.Sync();
        }

        internal void Link(Transform p) {
            par?.kids.Remove(this);
            par = p;
            p?.kids.Add(this);
        }

        // A snapshot, so destroying children while iterating is safe.
        public IEnumerator GetEnumerator() => kids.ToArray().GetEnumerator();
    }

    public class Texture : Object {
        public Texture() { }
    }

    public class ParticleSystem : Component {
        [SerializeField] MinMaxGradient startColor_ = new MinMaxGradient(Color.white);

        public MainModule main => new MainModule(this);

        public struct MainModule {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public MinMaxGradient startColor { get => ps.startColor_; set => ps.startColor_ = value; }
        }

        public struct MinMaxGradient {
            public Color color;
            public MinMaxGradient(Color color) { this.color = color; }
        }
    }
}
