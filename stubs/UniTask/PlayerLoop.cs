// Stand-in for UniTask's PlayerLoopTiming and player-loop runner (Cysharp.Threading.Tasks), driven by UnityEngine.EngineLoop.
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public enum PlayerLoopTiming
    {
        FixedUpdate = 4,
        LastFixedUpdate = 5,
        Update = 8,
        PreLateUpdate = 10,
    }
}

namespace Cysharp.Threading.Tasks.Internal
{
    /// <summary>
    /// Runs items (return false when done) from EngineLoop's FixedUpdate, Update or LateUpdate hook.
    /// Update-phase items skip the frame they were added in, since UniTask's Update runner runs before
    /// MonoBehaviour.Update while EngineLoop.OnUpdate runs after it. EngineLoop.Reset drops the hooks;
    /// they are added again with the next item, and items from before the reset are dropped (tokens of
    /// watched objects canceled).
    /// </summary>
    internal static class PlayerLoopRunner
    {
        private readonly struct Item
        {
            public Item(Func<bool> step, int frame)
            {
                Step = step;
                Frame = frame;
            }

            public readonly Func<bool> Step;
            public readonly int Frame;
        }

        private static readonly List<Item> Fixed = new List<Item>();
        private static readonly List<Item> Update = new List<Item>();
        private static readonly List<Item> Late = new List<Item>();
        private static readonly Action RunFixed = () => Run(Fixed, false);
        private static readonly Action RunUpdate = () => Run(Update, true);
        private static readonly Action RunLate = () => Run(Late, false);
        private static int _lastFrame;

        public static void Add(PlayerLoopTiming timing, Func<bool> step)
        {
            CheckReset();
            EngineLoop.OnFixedUpdate -= RunFixed;
            EngineLoop.OnFixedUpdate += RunFixed;
            EngineLoop.OnUpdate -= RunUpdate;
            EngineLoop.OnUpdate += RunUpdate;
            EngineLoop.OnLateUpdate -= RunLate;
            EngineLoop.OnLateUpdate += RunLate;
            ListFor(timing).Add(new Item(step, Time.frameCount));
        }

        private static List<Item> ListFor(PlayerLoopTiming timing)
        {
            if (timing == PlayerLoopTiming.FixedUpdate || timing == PlayerLoopTiming.LastFixedUpdate)
            {
                return Fixed;
            }
            return timing >= PlayerLoopTiming.PreLateUpdate ? Late : Update;
        }

        // While hooked, RunUpdate sees every frame; a lower frame count or skipped frames mean
        // EngineLoop.Reset dropped the hooks, so what was pending belongs to the old scene.
        private static void CheckReset()
        {
            var frame = Time.frameCount;
            if (frame < _lastFrame || frame > _lastFrame + 1)
            {
                Fixed.Clear();
                Update.Clear();
                Late.Clear();
                DestroyWatcher.CancelAll();
            }
            _lastFrame = frame;
        }

        private static void Run(List<Item> list, bool skipSameFrame)
        {
            _lastFrame = Time.frameCount;
            if (list.Count == 0)
            {
                return;
            }
            var frame = Time.frameCount;
            var items = list.ToArray();
            list.Clear();
            var kept = new List<Item>();
            foreach (var item in items)
            {
                if (skipSameFrame && item.Frame == frame)
                {
                    kept.Add(item);
                    continue;
                }
                try
                {
                    if (item.Step())
                    {
                        kept.Add(item);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            // Items added while running (list) go after the kept ones.
            kept.AddRange(list);
            list.Clear();
            list.AddRange(kept);
        }
    }

    /// <summary>Cancels a token when its UnityEngine.Object is found destroyed on the player loop.</summary>
    internal static class DestroyWatcher
    {
        private static readonly Dictionary<UnityEngine.Object, CancellationTokenSource> Sources =
            new Dictionary<UnityEngine.Object, CancellationTokenSource>(ReferenceEqualityComparer.Instance);

        public static CancellationToken GetToken(UnityEngine.Object owner)
        {
            if (owner == null)
            {
                return new CancellationToken(true);
            }
            if (Sources.TryGetValue(owner, out var existing))
            {
                return existing.Token;
            }
            var cts = new CancellationTokenSource();
            PlayerLoopRunner.Add(PlayerLoopTiming.Update, () =>
            {
                if (owner != null)
                {
                    return true;
                }
                Sources.Remove(owner);
                cts.Cancel();
                return false;
            });
            Sources[owner] = cts;
            return cts.Token;
        }

        public static void CancelAll()
        {
            var sources = new List<CancellationTokenSource>(Sources.Values);
            Sources.Clear();
            foreach (var cts in sources)
            {
                try
                {
                    cts.Cancel();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
