// Stand-in for Unity's player loop (stand-in only API): the host and tests drive frames through it.
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal static readonly List<GameObject> SceneObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        internal static readonly List<MonoBehaviour> PendingStart = new List<MonoBehaviour>();
        private static readonly List<(Object obj, float at)> s_toDestroy = new List<(Object, float)>();
        private static readonly Dictionary<(Collider, Collider), bool> s_touching = new Dictionary<(Collider, Collider), bool>();
        private static readonly UnitySynchronizationContext s_context = new UnitySynchronizationContext();

        public static event Action OnFixedUpdate;

        public static event Action OnUpdate;

        public static event Action OnLateUpdate;

        public static SynchronizationContext SyncContext => s_context;

        // Stand-in: while held (PauseAwake), components added to active scene objects wait for their Awake/OnEnable
        // until ResumeAwake (the host injects the scene in between, as Zenject's SceneContext does).
        public static void PauseAwake() => Lifecycle.s_holdDepth++;

        public static void ResumeAwake()
        {
            if (Lifecycle.s_holdDepth > 0)
            {
                Lifecycle.s_holdDepth--;
            }
            Lifecycle.ReleaseHeld();
        }

        // Stand-in: installs the loop's SynchronizationContext on the calling thread.
        public static void InstallSyncContext()
        {
            s_context.SetMainThread();
            SynchronizationContext.SetSynchronizationContext(s_context);
        }

        public static void RunFrame()
        {
            if (SynchronizationContext.Current != s_context)
            {
                InstallSyncContext();
            }
            Input.BeginFrame();
            Time.BeginFrame();
            RunStarts();

            int steps = 0;
            // At most ten fixed steps run per frame here; Unity instead limits catch-up through
            // Time.maximumDeltaTime.
            while (Time.ConsumeFixedStep() && steps++ < 10)
            {
                Time.s_inFixed = true;
                foreach (MonoBehaviour mb in Snapshot())
                {
                    Tick(mb, "FixedUpdate");
                }
                Raise(OnFixedUpdate);
                Coroutines.Run(Coroutine.Wait.Fixed);
                Time.s_inFixed = false;
            }
            // Triggers are found once per frame after all fixed steps, and only enter and exit are
            // sent; Unity runs trigger callbacks within each physics step and also sends
            // OnTriggerStay while a pair keeps overlapping.
            UpdateTriggers();

            foreach (MonoBehaviour mb in Snapshot())
            {
                Tick(mb, "Update");
            }
            Raise(OnUpdate);
            Coroutines.Run(Coroutine.Wait.Frame);
            s_context.Drain();

            foreach (MonoBehaviour mb in Snapshot())
            {
                Tick(mb, "LateUpdate");
            }
            Raise(OnLateUpdate);
            Coroutines.Run(Coroutine.Wait.EndOfFrame);
            ProcessDestroyQueue();
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                RunFrame();
            }
        }

        public static void Reset()
        {
            foreach (GameObject go in SceneObjects.ToArray())
            {
                if (!go._destroyed && go.transform.parent == null)
                {
                    Lifecycle.DestroyGameObject(go);
                }
            }
            SceneObjects.Clear();
            Behaviours.Clear();
            PendingStart.Clear();
            s_toDestroy.Clear();
            s_touching.Clear();
            Coroutines.Active.Clear();
            Lifecycle.s_holdDepth = 0;
            Lifecycle.ReleaseHeld();
            OnFixedUpdate = null;
            OnUpdate = null;
            OnLateUpdate = null;
            s_context.Clear();
            Input.ResetAll();
            Time.ResetAll();
            Resources.ClearCache();
            Application.ResetState();
        }

        private static void Raise(Action a)
        {
            if (a == null)
            {
                return;
            }
            foreach (Action h in a.GetInvocationList())
            {
                try
                {
                    h();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        private static MonoBehaviour[] Snapshot()
        {
            Behaviours.RemoveAll(b => b._destroyed);
            return Behaviours.ToArray();
        }

        private static void Tick(MonoBehaviour mb, string message)
        {
            if (mb._started && mb._enableCalled && !mb._destroyed && mb._gameObject.IsLive)
            {
                Lifecycle.Call(mb, message);
            }
        }

        private static void RunStarts()
        {
            while (PendingStart.Count > 0)
            {
                MonoBehaviour[] batch = PendingStart.ToArray();
                PendingStart.Clear();
                foreach (MonoBehaviour mb in batch)
                {
                    mb._startQueued = false;
                    if (mb._started || mb._destroyed || !mb._enableCalled || !mb._gameObject.IsLive)
                    {
                        continue;
                    }
                    mb._started = true;
                    if (Lifecycle.Call(mb, "Start") is System.Collections.IEnumerator routine)
                    {
                        mb.StartCoroutine(routine);
                    }
                }
            }
        }

        // ---- destroy ----

        internal static void ScheduleDestroy(Object obj, float delay) => s_toDestroy.Add((obj, Time.time + delay));

        internal static void DestroyNow(Object obj)
        {
            if (!Object.IsAlive(obj))
            {
                return;
            }
            switch (obj)
            {
                case GameObject go:
                    Lifecycle.DestroyGameObject(go);
                    break;
                case Component c:
                    Lifecycle.DestroyComponent(c);
                    break;
                default:
                    Lifecycle.Call(obj, "OnDisable");
                    Lifecycle.Call(obj, "OnDestroy");
                    obj._destroyed = true;
                    break;
            }
        }

        private static void ProcessDestroyQueue()
        {
            if (s_toDestroy.Count == 0)
            {
                return;
            }
            var due = s_toDestroy.FindAll(d => d.at <= Time.time);
            s_toDestroy.RemoveAll(d => d.at <= Time.time);
            foreach ((Object obj, float _) in due)
            {
                DestroyNow(obj);
            }
        }

        // ---- triggers ----

        private static void UpdateTriggers()
        {
            var colliders = new List<Collider>();
            foreach (GameObject go in SceneObjects)
            {
                if (!go.IsLive)
                {
                    continue;
                }
                foreach (Component c in go._components)
                {
                    if (c is Collider col && !col._destroyed && col.enabled)
                    {
                        colliders.Add(col);
                    }
                }
            }
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider a = colliders[i];
                    Collider b = colliders[j];
                    // No Rigidbody is needed for a pair to count here, unlike Unity, where trigger
                    // events need a Rigidbody on at least one of the two objects.
                    if ((!a.isTrigger && !b.isTrigger) || a.transform.IsChildOf(b.transform) || b.transform.IsChildOf(a.transform))
                    {
                        continue;
                    }
                    // Overlap is tested on the world bounds boxes, so spheres or rotated boxes can
                    // count as touching here where Unity, which tests the real shapes, would
                    // report no contact.
                    if (a.bounds.Intersects(b.bounds))
                    {
                        now.Add(Key(a, b));
                    }
                }
            }
            foreach ((Collider, Collider) pair in now)
            {
                if (!s_touching.ContainsKey(pair))
                {
                    s_touching[pair] = true;
                    SendTrigger(pair.Item1, pair.Item2, "OnTriggerEnter");
                }
            }
            foreach ((Collider, Collider) pair in new List<(Collider, Collider)>(s_touching.Keys))
            {
                if (now.Contains(pair))
                {
                    continue;
                }
                s_touching.Remove(pair);
                (Collider a, Collider b) = pair;
                if (a && b && a.enabled && b.enabled && a.gameObject.IsLive && b.gameObject.IsLive)
                {
                    SendTrigger(a, b, "OnTriggerExit");
                }
            }
        }

        // A collider disabled inside a trigger leaves it without OnTriggerExit; enabled again inside, it enters anew.
        internal static void DropTriggers(Collider collider)
        {
            foreach ((Collider, Collider) pair in new List<(Collider, Collider)>(s_touching.Keys))
            {
                if (ReferenceEquals(pair.Item1, collider) || ReferenceEquals(pair.Item2, collider))
                {
                    s_touching.Remove(pair);
                }
            }
        }

        private static (Collider, Collider) Key(Collider a, Collider b) => a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);

        private static void SendTrigger(Collider a, Collider b, string message)
        {
            SendTo(a.gameObject, message, b);
            SendTo(b.gameObject, message, a);
        }

        private static void SendTo(GameObject go, string message, Collider other)
        {
            foreach (Component c in go._components.ToArray())
            {
                // Only scripts whose OnEnable has run get the message here; Unity also sends
                // trigger messages to disabled MonoBehaviours.
                if (c is MonoBehaviour mb && mb._enableCalled && !mb._destroyed && go.IsLive)
                {
                    Lifecycle.CallWithArg(mb, message, other);
                }
            }
        }
    }

    // Unity's main-thread SynchronizationContext: posts are queued and run once a frame by EngineLoop.
    public sealed class UnitySynchronizationContext : SynchronizationContext
    {
        private readonly Queue<(SendOrPostCallback, object)> _queue = new Queue<(SendOrPostCallback, object)>();
        private int _mainThreadId = -1;

        internal void SetMainThread() => _mainThreadId = Environment.CurrentManagedThreadId;

        public override SynchronizationContext CreateCopy() => this;

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (_queue)
            {
                _queue.Enqueue((d, state));
            }
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Environment.CurrentManagedThreadId == _mainThreadId)
            {
                d(state);
                return;
            }
            using var done = new ManualResetEventSlim();
            Post(s =>
            {
                try
                {
                    d(s);
                }
                finally
                {
                    done.Set();
                }
            }, state);
            done.Wait();
        }

        internal void Drain()
        {
            int count;
            lock (_queue)
            {
                count = _queue.Count;
            }
            for (int i = 0; i < count; i++)
            {
                (SendOrPostCallback d, object state) item;
                lock (_queue)
                {
                    if (_queue.Count == 0)
                    {
                        return;
                    }
                    item = _queue.Dequeue();
                }
                try
                {
                    item.d(item.state);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        internal void Clear()
        {
            lock (_queue)
            {
                _queue.Clear();
            }
        }
    }
}
