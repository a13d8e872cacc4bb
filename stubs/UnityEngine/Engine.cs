// Stand-in for the Unity engine's scene objects (UnityEngine): not Unity, a plain tree of GameObjects with
// components, the MonoBehaviour messages called as Unity calls them, and a frame loop that a host drives.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        public static GameObject Instantiate(GameObject original, Transform parent, bool worldPositionStays)
        {
            bool loading = Engine.loading;
            Engine.loading = true;
            GameObject copy = Clone(original, parent);
            Engine.loading = loading;
            if (copy.activeInHierarchy && !loading) Engine.Enable(copy);
            return copy;
        }

        static GameObject Clone(GameObject original, Transform parent)
        {
            var copy = new GameObject(original.name + "(Clone)");
            copy.transform.SetParent(parent);
            copy.SetActive(original.activeSelf);
            Transform from = original.transform, to = copy.transform;
            // Only the local values are copied, whatever worldPositionStays says, so the copy
            // keeps the original's offset from its new parent rather than its world position.
            to.localPosition = from.localPosition;
            to.localScale = from.localScale;
            ((RectTransform)to).sizeDelta = ((RectTransform)from).sizeDelta;
            foreach (var c in original.components.Skip(1))
            {
                // This is a shallow copy: fields that point to objects or components in the
                // original's hierarchy still point there, whereas Unity's Instantiate redirects
                // them to the matching copies.
                var k = (Component)c.MemberwiseClone();
                k.gameObject = copy;
                if (k is MonoBehaviour mb) mb.awoken = mb.started = mb.destroyed = false;
                copy.components.Add(k);
            }
            for (int i = 0; i < from.childCount; i++) Clone(from.GetChild(i).gameObject, to);
            return copy;
        }

        public static void Destroy(Object obj)
        {
            // Only GameObjects are accepted: a component passed here throws InvalidCastException,
            // whereas Unity removes just that component. Teardown happens at once, with OnDisable,
            // OnDestroy and detaching in the same call, where Unity waits until the end of the
            // frame.
            var go = (GameObject)obj;
            if (go.destroyed) return;
            if (go.activeInHierarchy) Engine.Disable(go);
            Engine.Destroyed(go);
            go.transform.Detach();
        }

        /// <summary>The first component of the type on an active object of the loaded scenes.</summary>
        public static T FindObjectOfType<T>() where T : Object =>
            Engine.roots.ToArray().SelectMany(r => r.gameObject.GetComponentsInChildren<T>()).FirstOrDefault();

        public static void DontDestroyOnLoad(Object target)
        {
            // Only a GameObject may be passed; Unity also accepts a component and keeps its
            // GameObject.
            Engine.kept.Add((GameObject)target);
        }

        public override string ToString() => name;
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal readonly List<IDisposable> disposeOnDestroy = new List<IDisposable>();
        internal bool destroyed;
        bool active = true;

        public GameObject(string name)
        {
            this.name = name;
            // Every object gets a RectTransform, which Clone relies on for sizeDelta, whereas
            // Unity gives a new GameObject a plain Transform.
            transform = new RectTransform { gameObject = this };
            components.Add(transform);
            Engine.roots.Add(transform);
        }

        public Transform transform { get; }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            if (Engine.loading) return;
            if (!was && activeInHierarchy) Engine.Enable(this);
            else if (was && !activeInHierarchy) Engine.Disable(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type)) return transform;
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour mb && activeInHierarchy && !Engine.loading) Engine.Enable(mb);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var all = new List<T>();
            if (!includeInactive && !activeInHierarchy) return all.ToArray();
            all.AddRange(components.OfType<T>());
            for (int i = 0; i < transform.childCount; i++)
                all.AddRange(transform.GetChild(i).gameObject.GetComponentsInChildren<T>(includeInactive));
            return all.ToArray();
        }

        /// <summary>Finds an active object by name, or by a path of names.</summary>
        public static GameObject Find(string name)
        {
            var parts = name.Split('/', 2);
            foreach (var root in Engine.roots.ToArray())
                foreach (var t in root.gameObject.GetComponentsInChildren<Transform>())
                {
                    if (t.name != parts[0]) continue;
                    var found = parts.Length == 1 ? t : t.Find(parts[1]);
                    if (found != null && found.gameObject.activeInHierarchy) return found.gameObject;
                }
            return null;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (this is MonoBehaviour mb && mb.awoken && gameObject.activeInHierarchy && !Engine.loading)
                    mb.Call(value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, destroyed;
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        public static void print(object message) => Debug.Log(message);

        public void Invoke(string methodName, float time) => Engine.invokes.Add((Time.time + time, this, methodName));

        internal void Call(string method)
        {
            MethodInfo m;
            lock (methods)
            {
                if (!methods.TryGetValue((GetType(), method), out m))
                {
                    for (var t = GetType(); m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                        m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                    methods[(GetType(), method)] = m;
                }
            }
            if (m == null) return;
            // The return value is dropped, so a Start declared as IEnumerator is never run as a
            // coroutine, as Unity would run it.
            try { m.Invoke(this, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }
    }

    public class Transform : Component
    {
        Transform parentTransform;
        readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;

        public Transform parent => parentTransform;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public Vector3 position
        {
            // Positions only add up along the parent chain; unlike Unity, the parents' rotation
            // and scale play no part.
            get => parentTransform == null ? localPosition : parentTransform.position + localPosition;
            set => localPosition = parentTransform == null ? value : value - parentTransform.position;
        }

        public Transform Find(string path)
        {
            Transform t = this;
            foreach (var n in path.Split('/'))
                if ((t = t.children.FirstOrDefault(c => c.name == n)) == null) return null;
            return t;
        }

        public void SetParent(Transform p) => SetParent(p, true);

        /// <summary>
        /// worldPositionStays is ignored: localPosition is kept, so the world position moves with
        /// the new parent, whereas Unity with true keeps the world position.
        /// </summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            bool was = gameObject.activeInHierarchy;
            Detach();
            parentTransform = p;
            (p == null ? Engine.roots : p.children).Add(this);
            if (Engine.loading) return;
            if (!was && gameObject.activeInHierarchy) Engine.Enable(gameObject);
            else if (was && !gameObject.activeInHierarchy) Engine.Disable(gameObject);
        }

        internal void Detach() => (parentTransform == null ? Engine.roots : parentTransform.children).Remove(this);

        public void Translate(Vector3 translation) => position += translation;
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        /// <summary>
        /// Here this is the same as localPosition; in Unity it is measured from the anchors, so the
        /// two generally differ.
        /// </summary>
        public Vector3 anchoredPosition3D { get => localPosition; set => localPosition = value; }
    }

    /// <summary>
    /// Runs awaited continuations on the frame loop, as Unity's synchronization context does.
    /// </summary>
    public class FrameContext : SynchronizationContext
    {
        readonly ConcurrentQueue<(SendOrPostCallback, object)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
        public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));

        internal void Run()
        {
            for (int n = queue.Count; n > 0 && queue.TryDequeue(out var work); n--)
            {
                try { work.Item1(work.Item2); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
        internal void Clear() => queue.Clear();
    }

    /// <summary>
    /// The host's side of the engine: scenes by index, the frame loop, the mouse.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<Transform> roots = new List<Transform>();
        internal static readonly HashSet<GameObject> kept = new HashSet<GameObject>();
        internal static readonly List<(float at, MonoBehaviour target, string method)> invokes = new List<(float, MonoBehaviour, string)>();
        static readonly List<Func<bool>> frameActions = new List<Func<bool>>();
        internal static bool loading;
        internal static int? pendingScene;
        static (bool down, Vector3 position)? mouse;

        /// <summary>Builds scene n's objects; the engine then wakes them.</summary>
        public static readonly Dictionary<int, Action> Scenes = new Dictionary<int, Action>();
        public static readonly FrameContext Context = new FrameContext();
        public static IReadOnlyList<Transform> Roots => roots;

        public static void Reset()
        {
            roots.Clear(); kept.Clear(); invokes.Clear(); frameActions.Clear(); Scenes.Clear(); Context.Clear();
            pendingScene = null; mouse = null;
            Time.time = Time.deltaTime = 0;
            Input.Clear();
            DG.Tweening.DOTween.Clear();
            UniRx.MessageBroker.Default = new UniRx.MessageBroker();
            UnityEngine.Advertisements.Advertisement.initialized = false;
            UnityEngine.Advertisements.Advertisement.result = UnityEngine.Advertisements.ShowResult.Finished;
            Application.Reset();
            SynchronizationContext.SetSynchronizationContext(Context);
        }

        public static void LoadScene(int index)
        {
            pendingScene = null;
            foreach (var root in roots.ToArray())
                if (!kept.Contains(root.gameObject)) Object.Destroy(root.gameObject);
            loading = true;
            try { Scenes[index](); }
            finally { loading = false; }
            foreach (var root in roots.ToArray())
                if (!kept.Contains(root.gameObject) && root.gameObject.activeSelf) Enable(root.gameObject);
        }

        /// <summary>Mouse button 0 goes down or up in the next frame.</summary>
        public static void Mouse(bool down, Vector3 position) => mouse = (down, position);

        public static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            if (mouse != null) Input.Set(mouse.Value.down, mouse.Value.position);
            mouse = null;
            var behaviours = roots.ToArray().SelectMany(r => r.gameObject.GetComponentsInChildren<MonoBehaviour>())
                .Where(b => b.enabled && b.awoken).ToList();
            foreach (var b in behaviours)
                if (!b.started && !b.destroyed) { b.started = true; b.Call("Start"); }
            foreach (var b in behaviours)
                if (b.started && !b.destroyed && b.enabled && b.gameObject.activeInHierarchy) b.Call("Update");
            foreach (var f in frameActions.ToArray())
                if (frameActions.Contains(f) && !f()) frameActions.Remove(f);
            DG.Tweening.DOTween.Update(deltaTime);
            foreach (var i in invokes.Where(i => i.at <= Time.time).ToList())
            {
                invokes.Remove(i);
                if (!i.target.destroyed) i.target.Call(i.method);
            }
            Context.Run();
            Input.Clear();
            if (pendingScene != null) LoadScene(pendingScene.Value);
        }

        /// <summary>Runs f once a frame while it returns true, until disposed.</summary>
        internal static IDisposable OnFrame(Func<bool> f)
        {
            frameActions.Add(f);
            return UniRx.Disposable.Create(() => frameActions.Remove(f));
        }

        internal static void Enable(GameObject go)
        {
            foreach (var mb in go.components.OfType<MonoBehaviour>().ToList()) Enable(mb);
            foreach (var child in Children(go))
                if (child.activeSelf && child.activeInHierarchy) Enable(child);
        }

        internal static void Enable(MonoBehaviour mb)
        {
            if (!mb.awoken) { mb.awoken = true; mb.Call("Awake"); }
            if (mb.enabled && mb.gameObject.activeInHierarchy) mb.Call("OnEnable");
        }

        internal static void Disable(GameObject go)
        {
            foreach (var mb in go.components.OfType<MonoBehaviour>().ToList())
                if (mb.awoken && mb.enabled) mb.Call("OnDisable");
            foreach (var child in Children(go))
                if (child.activeSelf) Disable(child);
        }

        internal static void Destroyed(GameObject go)
        {
            go.destroyed = true;
            foreach (var mb in go.components.OfType<MonoBehaviour>().ToList())
                if (mb.awoken && !mb.destroyed) { mb.destroyed = true; mb.Call("OnDestroy"); }
            foreach (var d in go.disposeOnDestroy.ToArray()) d.Dispose();
            foreach (var child in Children(go)) Destroyed(child);
        }

        static List<GameObject> Children(GameObject go) =>
            Enumerable.Range(0, go.transform.childCount).Select(i => go.transform.GetChild(i).gameObject).ToList();
    }
}
