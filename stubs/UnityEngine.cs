// Stand-in for the Unity engine (UnityEngine): not the engine, only the objects, components and player
// loop that src/ calls, plus Engine, the entry through which the host (example/) runs frames and quits.
// Nothing is rendered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    public class Object {
        public virtual string name { get; set; }

        /// <summary>
        /// True for any non-null reference, even after Destroy; Unity's check also gives false for
        /// a destroyed object.
        /// </summary>
        public static implicit operator bool (Object o) {
            return !ReferenceEquals (o, null);
        }

        public static T Instantiate<T> (T original) where T : Object {
            if (original is Component c) {
                GameObject go = (GameObject) Instantiate (c.gameObject);
                return (T) (Object) go.components[c.gameObject.components.IndexOf (c)];
            }
            GameObject clone = ((GameObject) (Object) original).Clone (null);
            Engine.Refresh (clone);
            return (T) (Object) clone;
        }

        /// <summary>Destroys a game object or a component's object; an asset such as a texture is left to
        /// the garbage collector.</summary>
        public static void Destroy (Object o) {
            // Destruction happens at once here, with OnDisable and OnDestroy sent inside this
            // call; Unity delays it until after the current Update loop.
            if (o is GameObject || o is Component) {
                Engine.Destroy ((o as GameObject) ?? ((Component) o).gameObject);
            }
        }
    }

    public class GameObject : Object {
        internal List<Component> components = new List<Component> ();
        private bool active = true;

        public GameObject (string name, params Type[] components) {
            this.name = name;
            this.components.Add (new RectTransform { gameObject = this });
            Engine.objects.Add (this);
            foreach (Type t in components) {
                AddComponent (t);
            }
        }

        public Transform transform => (Transform) components[0];
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive (bool value) {
            active = value;
            Engine.Refresh (this);
        }

        public Component AddComponent (Type type) {
            Component c = (Component) Activator.CreateInstance (type);
            c.gameObject = this;
            components.Add (c);
            Engine.Refresh (this);
            return c;
        }

        public T AddComponent<T> () where T : Component {
            return (T) AddComponent (typeof (T));
        }

        public T GetComponent<T> () where T : Component {
            return components.OfType<T> ().FirstOrDefault ();
        }

        public T[] GetComponents<T> () where T : Component {
            return components.OfType<T> ().ToArray ();
        }

        /// <summary>The object itself first, then its active children depth first.</summary>
        public T GetComponentInChildren<T> () where T : Component {
            T own = GetComponent<T> ();
            if (own != null) {
                return own;
            }
            foreach (Transform child in transform.children.Where (c => c.gameObject.activeSelf)) {
                T found = child.gameObject.GetComponentInChildren<T> ();
                if (found != null) {
                    return found;
                }
            }
            return null;
        }

        internal GameObject Clone (Transform parent) {
            GameObject go = (GameObject) MemberwiseClone ();
            go.components = components.Select (c => c.Clone (go)).ToList ();
            go.transform.parent = parent;
            parent?.children.Add (go.transform);
            foreach (Transform child in transform.children) {
                child.gameObject.Clone (go.transform);
            }
            Engine.objects.Add (go);
            return go;
        }

        internal IEnumerable<GameObject> Tree () {
            return new[] { this }.Concat (transform.children.ToList ().SelectMany (c => c.gameObject.Tree ()));
        }
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T> () where T : Component {
            return gameObject.GetComponent<T> ();
        }

        public T GetComponentInChildren<T> () where T : Component {
            return gameObject.GetComponentInChildren<T> ();
        }

        internal virtual Component Clone (GameObject go) {
            Component c = (Component) MemberwiseClone ();
            c.gameObject = go;
            return c;
        }
    }

    public class Transform : Component {
        internal List<Transform> children = new List<Transform> ();
        public Vector3 position;
        public Vector3 localScale = new Vector3 (1, 1, 1);

        public Transform parent { get; internal set; }
        public int childCount => children.Count;

        public Transform GetChild (int index) {
            return children[index];
        }

        /// <summary>
        /// Only an exact direct child name matches; Unity also accepts a path such as a/b.
        /// </summary>
        public Transform Find (string n) {
            return children.FirstOrDefault (c => c.name == n);
        }

        public void SetParent (Transform p, bool worldPositionStays = true) {
            parent?.children.Remove (this);
            parent = p;
            p?.children.Add (this);
            Engine.Refresh (gameObject);
        }

        internal override Component Clone (GameObject go) {
            Transform t = (Transform) base.Clone (go);
            t.children = new List<Transform> ();
            return t;
        }
    }

    public class RectTransform : Transform {
        public Vector2 anchoredPosition, sizeDelta, offsetMin, offsetMax;
        public Vector2 anchorMin = new Vector2 (0.5f, 0.5f), anchorMax = new Vector2 (0.5f, 0.5f);
    }

    public class Behaviour : Component {
        private bool on = true;

        public bool enabled {
            get => on;
            set {
                on = value;
                Engine.Refresh (gameObject);
            }
        }
    }

    public class MonoBehaviour : Behaviour {
        internal bool awoken, live, started;

        public Coroutine StartCoroutine (IEnumerator routine) {
            Engine.Step (new Engine.Routine { owner = this, body = routine });
            return new Coroutine ();
        }

        /// <summary>Calls the message method (Awake, Update...) that the script declares, if any.</summary>
        internal void Send (string message) {
            MethodInfo m = GetType ().GetMethod (message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            try {
                m?.Invoke (this, null);
            } catch (TargetInvocationException e) {
                Debug.LogException (e.InnerException);
            }
        }

        internal override Component Clone (GameObject go) {
            MonoBehaviour b = (MonoBehaviour) base.Clone (go);
            b.awoken = b.live = b.started = false;
            return b;
        }
    }

    public class Coroutine { }
    public class WaitForEndOfFrame { }

    public class WaitForSeconds {
        internal float seconds;

        public WaitForSeconds (float seconds) {
            this.seconds = seconds;
        }
    }

    public static class Time {
        public static float time { get; internal set; }
        /// <summary>
        /// Fixed at 0.02 s, so every frame advances game time by the same amount; Unity measures
        /// each frame's real duration.
        /// </summary>
        public static float deltaTime => 0.02f;
        /// <summary>
        /// Read-only here, while Unity lets scripts set the fixed step.
        /// </summary>
        public static float fixedDeltaTime => 0.02f;
    }

    /// <summary>
    /// The player loop: Awake and OnEnable when a behaviour becomes active, Start before its first
    /// frame, then each frame FixedUpdate, Update, LateUpdate, OnGUI, with coroutines resumed after
    /// Update (null, WaitForSeconds) and at the end of the frame (WaitForEndOfFrame).
    /// </summary>
    public static class Engine {
        internal class Routine {
            public MonoBehaviour owner;
            public IEnumerator body;
            public float until;
            public int frame;
        }

        internal static List<GameObject> objects = new List<GameObject> ();
        private static List<Routine> routines = new List<Routine> ();
        private static float fixedTime;
        private static int frameCount;

        /// <summary>Runs frames until that much game time has passed.</summary>
        public static void Run (float seconds) {
            float end = Time.time + seconds - 0.001f;
            while (Time.time < end) {
                Frame ();
            }
        }

        /// <summary>Quits as the engine does: OnDestroy everywhere, then PlayerPrefs saved.</summary>
        public static void Quit () {
            foreach (GameObject go in Roots ()) {
                Destroy (go);
            }
            PlayerPrefs.Save ();
        }

        public static IEnumerable<GameObject> Roots () {
            return objects.Where (o => o.transform.parent == null).ToList ();
        }

        private static void Frame () {
            Time.time += Time.deltaTime;
            frameCount++;
            foreach (MonoBehaviour b in Live ().Where (b => !b.started)) {
                b.started = true;
                b.Send ("Start");
            }
            for (; fixedTime + Time.fixedDeltaTime <= Time.time + 0.0001f; fixedTime += Time.fixedDeltaTime) {
                Send ("FixedUpdate");
            }
            Send ("Update");
            Resume (false);
            Send ("LateUpdate");
            Send ("OnGUI");
            Resume (true);
        }

        private static List<MonoBehaviour> Live () {
            return objects.SelectMany (o => o.components.OfType<MonoBehaviour> ()).Where (b => b.live).ToList ();
        }

        private static void Send (string message) {
            foreach (MonoBehaviour b in Live ().Where (b => b.started)) {
                if (b.live) {
                    b.Send (message);
                }
            }
        }

        private static void Resume (bool endOfFrame) {
            foreach (Routine r in routines.ToList ()) {
                if (routines.Contains (r) && endOfFrame == r.body.Current is WaitForEndOfFrame && (endOfFrame || r.frame < frameCount) && Time.time >= r.until - 0.0001f) {
                    routines.Remove (r);
                    Step (r);
                }
            }
        }

        internal static void Step (Routine r) {
            try {
                if (!r.body.MoveNext ()) {
                    return;
                }
            } catch (Exception e) {
                Debug.LogException (e);
                return;
            }
            r.until = r.body.Current is WaitForSeconds w ? Time.time + w.seconds : 0;
            r.frame = frameCount;
            routines.Add (r);
        }

        /// <summary>Brings every behaviour under root in line with its object's activity.</summary>
        internal static void Refresh (GameObject root) {
            foreach (GameObject go in root.Tree ().ToList ()) {
                foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour> ().ToList ()) {
                    bool on = go.activeInHierarchy && b.enabled;
                    if (on && !b.awoken) {
                        b.awoken = true;
                        b.Send ("Awake");
                    }
                    if (on && !b.live) {
                        b.live = true;
                        b.Send ("OnEnable");
                    } else if (!on && b.live) {
                        b.live = false;
                        routines.RemoveAll (r => r.owner == b);
                        b.Send ("OnDisable");
                    }
                }
            }
        }

        internal static void Destroy (GameObject root) {
            root.transform.parent?.children.Remove (root.transform);
            foreach (GameObject go in root.Tree ().ToList ()) {
                foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour> ()) {
                    routines.RemoveAll (r => r.owner == b);
                    if (b.live) {
                        b.live = false;
                        b.Send ("OnDisable");
                    }
                    if (b.awoken) {
                        b.Send ("OnDestroy");
                    }
                }
                objects.Remove (go);
            }
        }
    }
}
