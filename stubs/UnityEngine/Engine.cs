// Part of the stand-in for the Unity engine: the frame loop, messages, coroutines and the main-thread SynchronizationContext.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// Drives the stand-in (not a Unity API): the host and the tests call Start once on their main
    /// thread, then Frame (or RunUntil/Run) to advance the game.
    /// </summary>
    public static class Engine
    {
        /// <summary>
        /// Only these five messages are ever sent. Unity also calls Update, FixedUpdate and
        /// OnDisable on live behaviours, but this stub never calls them.
        /// </summary>
        internal enum Message { Awake, OnEnable, Start, LateUpdate, OnDestroy }

        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<Object> pendingDestroy = new List<Object>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly ConcurrentDictionary<Type, MethodInfo[]> messageCache = new ConcurrentDictionary<Type, MethodInfo[]>();
        private static MainThreadContext context;
        private static Thread mainThread;
        private static readonly Stopwatch clock = new Stopwatch();
        private static double lastFrameSeconds;
        internal static int frameCount;
        private static bool inFrame, inEndOfFrame;

        /// <summary>A fresh engine on the calling thread, which becomes the main thread.</summary>
        public static void Start()
        {
            objects.Clear();
            pendingDestroy.Clear();
            coroutines.Clear();
            mainThread = Thread.CurrentThread;
            context = new MainThreadContext();
            SynchronizationContext.SetSynchronizationContext(context);
            Application.ReadDataPath();
            PlayerPrefs.Forget();
            Time.Reset();
            frameCount = 0;
            inFrame = inEndOfFrame = false;
            clock.Restart();
            lastFrameSeconds = 0;
        }

        /// <summary>Every live GameObject (roots and children) in creation order; a snapshot.</summary>
        public static IEnumerable<GameObject> Objects => objects.ToArray();

        /// <summary>One frame: queued callbacks, Start, coroutines, LateUpdate, end-of-frame coroutines, Destroys.</summary>
        public static void Frame()
        {
            if (mainThread == null) throw new InvalidOperationException("Engine.Start has not been called.");
            if (Thread.CurrentThread != mainThread) throw new InvalidOperationException("Engine.Frame must run on the thread that called Engine.Start.");
            if (inFrame) throw new InvalidOperationException("Engine.Frame cannot be called from inside a frame.");
            inFrame = true;
            try
            {
                frameCount++;
                double now = clock.Elapsed.TotalSeconds;
                Time.Advance((float)(now - lastFrameSeconds));
                lastFrameSeconds = now;

                context.Drain();
                ForEachBehaviour(mb => !mb.started, mb => { mb.started = true; Send(mb, Message.Start); });
                RunCoroutines(endOfFrame: false);
                ForEachBehaviour(mb => mb.started, mb => Send(mb, Message.LateUpdate));
                inEndOfFrame = true;
                RunCoroutines(endOfFrame: true);
                DestroyPending();
            }
            finally { inFrame = inEndOfFrame = false; }
        }

        /// <summary>Checks the condition, runs a frame, sleeps ~5 ms, until it holds or the time is up.</summary>
        public static bool RunUntil(Func<bool> condition, float timeoutSeconds)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed.TotalSeconds >= timeoutSeconds) return condition();
                Frame();
                Thread.Sleep(5);
            }
            return true;
        }

        /// <summary>Runs frames (about 5 ms apart) for that many seconds of real time.</summary>
        public static void Run(float seconds)
        {
            var watch = Stopwatch.StartNew();
            do { Frame(); Thread.Sleep(5); } while (watch.Elapsed.TotalSeconds < seconds);
        }

        // ---- objects and messages ----

        internal static void Register(GameObject go) => objects.Add(go);

        private static void ForEachBehaviour(Func<MonoBehaviour, bool> filter, Action<MonoBehaviour> action)
        {
            foreach (var go in objects.ToArray())
            {
                if (go.destroyed || !go.liveActive) continue;
                foreach (var c in go.components.ToArray())
                    if (c is MonoBehaviour mb && !mb.destroyed && go.liveActive && mb.awakened && filter(mb))
                        action(mb);
            }
        }

        internal static void Send(MonoBehaviour mb, Message message)
        {
            MethodInfo method = messageCache.GetOrAdd(mb.GetType(), FindMessages)[(int)message];
            if (method == null) return;
            try
            {
                method.Invoke(mb, null);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
        }

        private static MethodInfo[] FindMessages(Type type)
        {
            var names = Enum.GetNames(typeof(Message));
            var found = new MethodInfo[names.Length];
            for (int i = 0; i < names.Length; i++)
                for (var t = type; t != null && t != typeof(MonoBehaviour) && found[i] == null; t = t.BaseType)
                    found[i] = t.GetMethod(names[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return found;
        }

        /// <summary>Propagates a change of activeInHierarchy through the subtree, parent before children.</summary>
        internal static void Refresh(GameObject go)
        {
            bool now = go.ComputeActive();
            if (now == go.liveActive) return;
            go.liveActive = now;
            foreach (var c in go.components.ToArray())
            {
                if (go.liveActive != now) return;   // a message changed it again; that call has propagated
                if (c.destroyed) continue;
                if (now) Activate(c); else Deactivate(c);
            }
            if (go.liveActive != now) return;
            foreach (var child in go.transform.children.ToArray())
                if (ReferenceEquals(child.parentT, go.transform)) Refresh(child.go);
        }

        internal static void Activate(Component c)
        {
            if (!(c is MonoBehaviour mb)) return;
            if (!mb.awakened) { mb.awakened = true; Send(mb, Message.Awake); }
            if (!mb.enableCalled && mb.go.liveActive && !mb.destroyed)
            {
                mb.enableCalled = true;
                Send(mb, Message.OnEnable);
            }
        }

        private static void Deactivate(Component c)
        {
            if (!(c is MonoBehaviour mb)) return;
            // No OnDisable is sent here, unlike Unity, which calls OnDisable when a behaviour's
            // object becomes inactive. Coroutines are stopped, as Unity also does on deactivation.
            mb.enableCalled = false;
            StopCoroutines(mb);
        }

        // ---- destroy ----

        internal static void QueueDestroy(Object obj)
        {
            if (!pendingDestroy.Contains(obj)) pendingDestroy.Add(obj);
        }

        private static void DestroyPending()
        {
            for (int round = 0; pendingDestroy.Count > 0 && round < 100; round++)
            {
                var batch = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (var obj in batch)
                {
                    if (obj.destroyed) continue;
                    if (obj is GameObject go) DestroyGameObject(go);
                }
            }
        }

        private static void DestroyGameObject(GameObject go)
        {
            go.destroying = true;
            Refresh(go);
            var subtree = new List<GameObject>();
            Collect(go, subtree);
            foreach (var g in subtree)
                foreach (var c in g.components.ToArray())
                {
                    if (c is MonoBehaviour mb) { StopCoroutines(mb); if (mb.awakened) Send(mb, Message.OnDestroy); }
                    c.destroyed = true;
                }
            var parent = go.transform.parentT;
            if (!ReferenceEquals(parent, null)) parent.children.Remove(go.transform);
            go.transform.parentT = null;
            foreach (var g in subtree) { g.destroyed = true; g.liveActive = false; objects.Remove(g); }
        }

        private static void Collect(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (var child in go.transform.children) Collect(child.go, into);
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutine(Coroutine co)
        {
            co.done = true;
            coroutines.Remove(co);
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var co in coroutines.ToArray())
                if (ReferenceEquals(co.owner, owner)) StopCoroutine(co);
        }

        /// <summary>Runs the routine up to its next yield and decides when it resumes.</summary>
        private static void Step(Coroutine co)
        {
            bool more;
            try { more = co.routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            if (co.done) return;   // stopped from inside
            if (!more) { Finish(co); return; }
            object y = co.routine.Current;
            co.wait = Coroutine.Wait.Frame;
            co.resumeFrame = frameCount + 1;
            co.waitingOn = null;
            switch (y)
            {
                case WaitForSeconds w:
                    co.wait = Coroutine.Wait.Seconds;
                    co.resumeTime = Time.time + w.seconds;
                    break;
                case WaitForEndOfFrame _:
                    co.wait = Coroutine.Wait.EndOfFrame;
                    co.resumeFrame = inFrame && !inEndOfFrame ? frameCount : frameCount + 1;
                    break;
                case Coroutine inner when !inner.done:
                    co.wait = Coroutine.Wait.Other;
                    co.waitingOn = inner;
                    inner.waiters.Add(co);
                    break;
            }
        }

        private static void Finish(Coroutine co)
        {
            co.done = true;
            coroutines.Remove(co);
            foreach (var parent in co.waiters.ToArray())
                if (!parent.done && ReferenceEquals(parent.waitingOn, co)) Step(parent);
            co.waiters.Clear();
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.done || co.resumeFrame > frameCount) continue;
                bool due = endOfFrame
                    ? co.wait == Coroutine.Wait.EndOfFrame
                    : co.wait == Coroutine.Wait.Frame || (co.wait == Coroutine.Wait.Seconds && Time.time >= co.resumeTime);
                if (due) Step(co);
            }
        }

        /// <summary>Post queues to the main thread.</summary>
        private sealed class MainThreadContext : SynchronizationContext
        {
            private readonly ConcurrentQueue<(SendOrPostCallback callback, object state)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));

            internal void Drain()
            {
                for (int n = queue.Count; n > 0 && queue.TryDequeue(out var item); n--)
                {
                    try { item.callback(item.state); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
        }
    }
}
