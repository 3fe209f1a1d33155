// Part of the stand-in for the Unity engine: the frame loop a host drives (HOST), life cycle, coroutines, Time, scenes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal class SceneData
    {
        public string name;
        public readonly List<Transform> roots = new List<Transform>();
    }

    public static class Engine
    {
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly List<(Object obj, double at)> timed = new List<(Object, double)>();
        static readonly List<Object> destroys = new List<Object>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<(Animator animator, AnimationEvent evt, double at)> events = new List<(Animator, AnimationEvent, double)>();
        internal static readonly List<AsyncOperation> loads = new List<AsyncOperation>();
        internal static readonly List<SceneData> loaded = new List<SceneData>();
        internal static SceneData active;
        internal static string pendingLoad;
        internal static bool building;
        internal static int frame;

        internal static SceneData ActiveScene
        {
            get
            {
                if (active == null)
                    loaded.Add(active = new SceneData { name = "" });
                return active;
            }
        }

        public static void RegisterScene(string name, Action build) => builders[name] = build;

        public static void RunFrame(float deltaTime)
        {
            frame++;
            Time.deltaTime = deltaTime;
            Time.t += deltaTime;
            List<MonoBehaviour> todo;
            while ((todo = Behaviours().Where(b => !b.started).ToList()).Count > 0)
                foreach (MonoBehaviour b in todo)
                    if (b.onEnabled && !b.started)
                    {
                        b.started = true;
                        Send(b, "Start");
                    }
            foreach (MonoBehaviour b in Behaviours().ToList())
                if (b.started && b.onEnabled)
                    Send(b, "Update");
            foreach (Coroutine c in coroutines.ToArray())
                if (!c.done && c.Ready)
                    c.Step();
            coroutines.RemoveAll(c => c.done);
            foreach (var e in events.OrderBy(e => e.at).ToList())
                if (e.animator.destroyed)
                    events.Remove(e);
                else if (e.at <= Time.t && e.animator.isActiveAndEnabled)
                {
                    events.Remove(e);
                    e.animator.Fire(e.evt);
                }
            foreach (var d in timed.Where(d => d.at <= Time.t).ToList())
            {
                timed.Remove(d);
                destroys.Add(d.obj);
            }
            foreach (Camera cam in Object.FindObjectsOfType<Camera>())
                if (cam.enabled)
                {
                    // The view matrix is overwritten with Camera.identity on every frame, unlike
                    // Unity, which derives worldToCameraMatrix from the camera's transform and
                    // keeps a value a script assigns until ResetWorldToCameraMatrix is called;
                    // here an assigned matrix lasts only until the next frame.
                    cam.worldToCameraMatrix = Camera.identity;
                    Message(cam.gameObject, "OnPreRender");
                    Message(cam.gameObject, "OnPostRender");
                }
            while (destroys.Count > 0)
            {
                Object[] now = destroys.ToArray();
                destroys.Clear();
                foreach (Object o in now)
                    Kill(o);
            }
            if (pendingLoad != null)
            {
                string name = pendingLoad;
                pendingLoad = null;
                Load(name, true);
            }
            foreach (AsyncOperation op in loads.ToArray())
                op.Advance();
        }

        public static void Broadcast(string message, params object[] args)
        {
            foreach (MonoBehaviour b in Behaviours().ToList())
                if (b.onEnabled)
                    Send(b, message, args);
        }

        static void Message(GameObject go, string message)
        {
            foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().ToArray())
                if (b.onEnabled)
                    Send(b, message);
        }

        static IEnumerable<MonoBehaviour> Behaviours() => Active().OfType<MonoBehaviour>().Where(b => b.onEnabled);

        // Components of objects active in the hierarchy: scenes in load order, roots in order, depth first.
        internal static List<Component> Active()
        {
            var list = new List<Component>();
            foreach (SceneData s in loaded.ToArray())
                foreach (Transform t in s.roots.ToArray())
                    Walk(t.gameObject, list);
            return list;
        }

        static void Walk(GameObject go, List<Component> list)
        {
            if (!go.activeSelf)
                return;
            list.AddRange(go.components);
            foreach (Transform t in go.transform.children)
                Walk(t.gameObject, list);
        }

        internal static void Load(string name, bool single)
        {
            if (single)
            {
                foreach (SceneData old in loaded.ToArray())
                    foreach (Transform t in old.roots.ToArray())
                        Kill(t.gameObject);
                loaded.Clear();
                active = null;
            }
            var s = new SceneData { name = name };
            loaded.Add(s);
            SceneData previous = active;
            active = s;
            building = true;
            try
            {
                if (builders.TryGetValue(name, out Action build))
                    build();
                else
                    Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been registered");
            }
            finally
            {
                building = false;
            }
            if (previous != null)
                active = previous;
            foreach (Transform t in s.roots.ToArray())
                Sync(t.gameObject);
        }

        // Brings a component's messages in line with its state: Awake once first active, OnEnable/OnDisable.
        internal static void Sync(Component c)
        {
            if (building || c.destroyed)
                return;
            GameObject go = c.gameObject;
            bool mono = c is MonoBehaviour, woke = false;
            if (go.activeInHierarchy && !c.awoken)
            {
                c.awoken = woke = true;
                if (mono)
                    Send(c, "Awake");
            }
            if (c is Behaviour b)
            {
                bool on = b.enabled && go.activeInHierarchy && !c.destroyed;
                if (on && !b.onEnabled)
                {
                    b.onEnabled = true;
                    b.Enabled();
                    if (mono)
                        Send(c, "OnEnable");
                }
                else if (!on && b.onEnabled)
                {
                    b.onEnabled = false;
                    if (mono)
                        Send(c, "OnDisable");
                }
            }
            if (woke && mono)
                Send(c, "OnApplicationPause", false);
            if (!go.activeInHierarchy)
                StopCoroutines(c);
        }

        internal static void Sync(GameObject go)
        {
            if (building || go.destroyed)
                return;
            foreach (Component c in go.components.ToArray())
                Sync(c);
            foreach (Transform t in go.transform.children.ToArray())
                Sync(t.gameObject);
        }

        static void StopCoroutines(Component c)
        {
            foreach (Coroutine r in coroutines)
                if (r.owner == (object)c)
                    r.done = true;
        }

        internal static MethodInfo Find(Type type, string name)
        {
            if (!methods.TryGetValue((type, name), out MethodInfo m))
            {
                for (Type t = type; m == null && t != null && t.Assembly != typeof(Engine).Assembly; t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(i => i.Name == name);
                methods[(type, name)] = m;
            }
            return m;
        }

        internal static void Send(Component c, string name, params object[] args)
        {
            MethodInfo m = Find(c.GetType(), name);
            if (m != null && m.GetParameters().Length == args.Length)
                Invoke(m, c, args);
        }

        internal static void Invoke(MethodInfo m, object target, object[] args)
        {
            try
            {
                m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }

        internal static void Destroy(Object obj, float t)
        {
            if (obj == null)
                return;
            if (t > 0)
                timed.Add((obj, Time.t + t));
            else
                destroys.Add(obj);
        }

        static void Kill(Object o)
        {
            // Destroying a Transform is skipped here without any message, whereas Unity also
            // refuses it but logs an error saying to destroy the GameObject instead.
            if (o.destroyed || o is Transform)
                return;
            if (o is GameObject go)
            {
                foreach (Component c in go.components.ToArray())
                    Kill(c);
                foreach (Transform t in go.transform.children.ToArray())
                    Kill(t.gameObject);
                go.transform.Siblings.Remove(go.transform);
                go.destroyed = go.transform.destroyed = true;
                return;
            }
            if (o is Component comp)
            {
                bool mono = comp is MonoBehaviour;
                if (comp is Behaviour b && b.onEnabled)
                {
                    b.onEnabled = false;
                    if (mono)
                        Send(comp, "OnDisable");
                }
                if (comp.awoken && mono)
                    Send(comp, "OnDestroy");
                comp.gameObject.components.Remove(comp);
                StopCoroutines(comp);
            }
            o.destroyed = true;
        }

        // Instantiate: new components, then the serialised fields, references inside the copy remapped.
        internal static Object Clone(Object original, Transform parent, bool worldPositionStays)
        {
            GameObject src = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            bool was = building;
            building = true;
            GameObject root;
            try
            {
                root = CloneTree(src, null, map);
                root.name = src.name + "(Clone)";
                if (parent != null)
                    root.transform.SetParent(parent, false);
                if (parent == null || worldPositionStays)
                {
                    root.transform.position = src.transform.position;
                    root.transform.rotation = src.transform.rotation;
                }
                foreach (var pair in map)
                    if (pair.Key is Component c && !(c is Transform))
                        Serial.CopyFields(c, pair.Value, map);
            }
            finally
            {
                building = was;
            }
            Sync(root);
            return map[original];
        }

        static GameObject CloneTree(GameObject o, Transform parent, Dictionary<Object, Object> map)
        {
            var g = new GameObject(o.name, o.transform.GetType()) { tag = o.tag, layer = o.layer, activeSelf = o.activeSelf };
            map[o] = g;
            map[o.transform] = g.transform;
            if (parent != null)
                g.transform.SetParent(parent, false);
            g.transform.localPosition = o.transform.localPosition;
            g.transform.localRotation = o.transform.localRotation;
            foreach (Component c in o.components)
                if (!(c is Transform))
                {
                    var n = (Component)Activator.CreateInstance(c.GetType(), true);
                    g.Attach(n);
                    map[c] = n;
                    if (c is Behaviour b)
                        ((Behaviour)n).enabled = b.enabled;
                }
            foreach (Transform t in o.transform.children.ToArray())
                CloneTree(t.gameObject, g.transform, map);
            return g;
        }
    }

    public static class Time
    {
        internal static double t;
        public static float deltaTime { get; internal set; }
        public static float time => (float)t;
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        int frame;
        double until;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal bool Ready => Engine.frame > frame && Time.t >= until;

        // Runs to the next yield; a nested IEnumerator runs first (a CustomYieldInstruction is one).
        internal void Step()
        {
            while (stack.Count > 0 && !done)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                    done = true;
                    return;
                }
                if (!more)
                {
                    stack.Pop();
                    continue;
                }
                if (top.Current is IEnumerator inner)
                {
                    stack.Push(inner);
                    continue;
                }
                frame = Engine.frame;
                until = top.Current is WaitForSeconds w ? Time.t + w.seconds : 0;
                return;
            }
            done = true;
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) => this.predicate = predicate;
        public override bool keepWaiting => predicate();
    }

    // Without a time scale, real time is game time.
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly double until;
        public WaitForSecondsRealtime(float time) => until = Time.t + time;
        public override bool keepWaiting => Time.t < until;
    }

    public class AsyncOperation : YieldInstruction
    {
        internal string scene;
        internal bool single;
        public float progress { get; private set; }
        public bool isDone { get; private set; }
        public bool allowSceneActivation { get; set; } = true;

        internal void Advance()
        {
            if (progress < 0.9f)
                progress = 0.9f;
            else if (allowSceneActivation)
            {
                Engine.loads.Remove(this);
                Engine.Load(scene, single);
                progress = 1f;
                isDone = true;
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal SceneData data;
        public string name => data?.name;
    }

    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => Engine.pendingLoad = sceneName;

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation { scene = sceneName, single = mode == LoadSceneMode.Single };
            Engine.loads.Add(op);
            return op;
        }

        public static Scene GetSceneByName(string name) => new Scene { data = Engine.loaded.FirstOrDefault(s => s.name == name) };

        public static bool SetActiveScene(Scene scene)
        {
            if (scene.data == null || !Engine.loaded.Contains(scene.data))
                return false;
            Engine.active = scene.data;
            return true;
        }
    }
}
