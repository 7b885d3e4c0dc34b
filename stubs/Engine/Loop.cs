// Stand-in for Unity's player loop, with the host API (Engine) that the example and tests drive it by:
// messages found by name (private ones too), coroutines, a single-thread SynchronizationContext pumped each
// frame, Time, and end-of-frame destroys and scene loads. See the frame order in Frame().
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal static readonly List<GameObject> doomed = new List<GameObject>();
        static readonly List<Coroutine> routines = new List<Coroutine>();
        static readonly List<MonoBehaviour> pending = new List<MonoBehaviour>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly Dictionary<(Type, string), MethodInfo> found = new Dictionary<(Type, string), MethodInfo>();
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static double tick;
        static string loading;
        internal static int hold, frames; // hold > 0: Awake/OnEnable wait (scene building, Instantiate)
        internal static string active = "";
        internal static LoopContext ctx = new LoopContext();

        public static bool Paced;
        public static event Action Resetting;

        public static void RegisterScene(string name, Action build) => scenes[name] = build;

        public static GameObject AsPrefab(GameObject go) { go.asset = true; return go; }

        public static void Run(float seconds)
        {
            for (int i = 0, n = (int)Math.Ceiling(seconds * 60 - 1e-3); i < n; i++) Frame();
        }

        // Unpaced, real I/O may lag game time: after maxSeconds of frames it goes on until maxSeconds of wall time too.
        public static bool RunUntil(Func<bool> done, float maxSeconds)
        {
            var wall = Stopwatch.StartNew();
            for (int i = 0; ; i++)
            {
                if (done()) return true;
                if (i >= maxSeconds * 60)
                {
                    if (wall.Elapsed.TotalSeconds >= maxSeconds) return false;
                    Thread.Sleep(1);
                }
                Frame();
            }
        }

        public static void Frame()
        {
            SynchronizationContext.SetSynchronizationContext(ctx);
            if (Paced)
            {
                tick = Math.Max(tick + 1.0 / 60, clock.Elapsed.TotalSeconds - 1.0 / 60);
                double wait = tick - clock.Elapsed.TotalSeconds;
                if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
            }
            frames++;
            Input.NextFrame();
            ctx.Pump();
            for (bool again = true; again;)
            {
                again = false;
                foreach (var b in Behaviours())
                    if (b.live && !b.started) { b.started = again = true; Send(b, "Start"); }
            }
            // FixedUpdate runs exactly once per frame here, whereas Unity runs it zero or more
            // times per frame depending on elapsed time.
            Phase("FixedUpdate");
            foreach (var g in all.ToArray())
                if (g.Live) foreach (var r in g.GetComponents<Rigidbody>()) g.transform.position += r.velocity * Time.fixedDeltaTime;
            Phase("Update");
            foreach (var c in routines.ToArray()) c.Step();
            routines.RemoveAll(c => c.done);
            Phase("LateUpdate");
            Phase("OnGUI");
            GUILayout.Clear();
            while (doomed.Count > 0)
            {
                var d = doomed.ToArray();
                doomed.Clear();
                foreach (var o in d) Kill(o);
            }
            if (loading != null) Load();
            Time.t += 1.0 / 60;
        }

        public static void Reset()
        {
            foreach (var g in all.ToArray()) if (g.transform.parent == null && !g.Asset) Kill(g);
            all.Clear(); doomed.Clear(); routines.Clear(); pending.Clear();
            loading = null; active = ""; hold = frames = 0; Time.t = 0;
            SynchronizationContext.SetSynchronizationContext(ctx = new LoopContext());
            Input.Clear(); GUILayout.Clear(); Screen.Clear(); PlayerPrefs.Clear();
            Resetting?.Invoke();
        }

        static List<MonoBehaviour> Behaviours() => all.ToArray().SelectMany(g => g.comps.ToArray()).OfType<MonoBehaviour>().ToList();

        static void Phase(string msg) { foreach (var b in Behaviours()) if (b.live && b.started) Send(b, msg); }

        internal static void Send(MonoBehaviour b, string msg)
        {
            var key = (b.GetType(), msg);
            if (!found.TryGetValue(key, out var m))
            {
                for (var t = key.Item1; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethod(msg, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                found[key] = m;
            }
            if (m != null) Try(() =>
            {
                if (m.Invoke(b, null) is Task t)
                    t.ContinueWith(x => Debug.LogException(x.Exception.InnerException), TaskContinuationOptions.OnlyOnFaulted);
            });
        }

        internal static void Try(Action a)
        {
            try { a(); }
            catch (Exception e) { Debug.LogException(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e); }
        }

        // Awake (once) and OnEnable for a component on a live object; held while a scene or copy is being built.
        internal static void Wake(MonoBehaviour b)
        {
            if (hold > 0) pending.Add(b);
            else if (b.go.Live)
            {
                if (!b.awoken) { b.awoken = true; Send(b, "Awake"); }
                if (b.enabled && !b.live && b.go.Live) { b.live = true; Send(b, "OnEnable"); }
            }
        }

        internal static void Sleep(MonoBehaviour b) { if (b.live) { b.live = false; Send(b, "OnDisable"); } }

        internal static void Release()
        {
            if (--hold > 0) return;
            while (pending.Count > 0)
            {
                var p = pending.ToArray();
                pending.Clear();
                foreach (var b in p) Wake(b);
            }
        }

        // g's subtree became live (on) or stopped being live.
        internal static void Activate(GameObject g, bool on)
        {
            foreach (var b in g.GetComponents<MonoBehaviour>())
                if (on) Wake(b); else { Sleep(b); StopRoutines(b); }
            foreach (Transform t in g.transform) if (t.gameObject.activeSelf) Activate(t.gameObject, on);
        }

        static void Kill(GameObject g)
        {
            if (g.dead) return;
            var gs = new List<GameObject>();
            Tree(g, gs);
            var cs = gs.SelectMany(x => x.comps).ToList();
            foreach (var b in cs.OfType<MonoBehaviour>()) { Sleep(b); StopRoutines(b); }
            foreach (var b in cs.OfType<MonoBehaviour>()) if (b.awoken) Send(b, "OnDestroy");
            foreach (var x in cs) { x.dead = true; x.go.comps.Remove(x); }
            foreach (var x in gs) { x.dead = true; all.Remove(x); }
            g.transform.parent?.kids.Remove(g.transform);
        }

        static void Tree(GameObject g, List<GameObject> into)
        {
            into.Add(g);
            foreach (Transform t in g.transform) Tree(t.gameObject, into);
        }

        internal static void LoadScene(string name)
        {
            if (!scenes.ContainsKey(name))
                Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
            else loading = name;
        }

        static void Load()
        {
            var name = loading;
            loading = null;
            foreach (var g in all.ToArray()) if (g.transform.parent == null && !g.kept && !g.Asset) Kill(g);
            active = name;
            hold++;
            Try(scenes[name]);
            Release();
        }

        internal static Coroutine StartRoutine(MonoBehaviour b, IEnumerator e)
        {
            if (!b.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{b.name}' is inactive!");
                return null;
            }
            var c = new Coroutine(b, e);
            routines.Add(c);
            c.Step();
            return c;
        }

        internal static void StopRoutines(MonoBehaviour b) { foreach (var c in routines) if (c.owner == b) c.done = true; }
    }

    // Runs posted continuations on the loop's thread, once per frame.
    sealed class LoopContext : SynchronizationContext
    {
        readonly ConcurrentQueue<(SendOrPostCallback, object)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
        public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));
        public override SynchronizationContext CreateCopy() => this;
        internal void Pump()
        {
            for (int n = queue.Count; n > 0 && queue.TryDequeue(out var w); n--) Engine.Try(() => w.Item1(w.Item2));
        }
    }

    public sealed class Coroutine
    {
        static readonly Func<bool> Now = () => true;
        internal readonly MonoBehaviour owner;
        internal bool done;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        Func<bool> ready = Now;

        internal Coroutine(MonoBehaviour owner, IEnumerator e) { this.owner = owner; stack.Push(e); }

        // null waits a frame, WaitForSeconds game time, an AsyncOperation until done, an IEnumerator runs nested.
        internal void Step()
        {
            if (!owner || !owner.gameObject.activeInHierarchy) done = true;
            while (!done && ready())
            {
                var top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); done = true; return; }
                ready = Now;
                if (!more) { stack.Pop(); done = stack.Count == 0; continue; }
                var y = top.Current;
                int f = Engine.frames;
                // Any other yielded value, including a Coroutine, waits just one frame here,
                // whereas in Unity yielding a started Coroutine waits until that coroutine
                // finishes.
                if (y is IEnumerator n) stack.Push(n);
                else if (y is WaitForSeconds w) { double t = Time.t + w.seconds; ready = () => Time.t >= t; }
                else if (y is AsyncOperation a) ready = () => a.isDone;
                else ready = () => Engine.frames > f;
            }
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    // deltaTime is a fixed 1/60 s step, the same as fixedDeltaTime, so one physics step runs per frame.
    public static class Time
    {
        internal static double t;
        public static float deltaTime => 1f / 60;
        public static float fixedDeltaTime => 1f / 60;
        /// <summary>
        /// Time.time advances by exactly 1/60 each frame whatever the wall-clock time, while in
        /// Unity it follows the real frame time, scaled by timeScale, which this stub lacks.
        /// </summary>
        public static float time => (float)t;
    }
}
