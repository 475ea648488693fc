// Stand-in for UniTask's UniTask and UniTaskVoid (Cysharp.Threading.Tasks): awaitables completed on the player loop.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using Cysharp.Threading.Tasks.CompilerServices;
using Cysharp.Threading.Tasks.Internal;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public enum UniTaskStatus
    {
        Pending = 0,
        Succeeded = 1,
        Faulted = 2,
        Canceled = 3,
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly struct UniTask
    {
        private readonly UniTaskSource _source;

        internal UniTask(UniTaskSource source)
        {
            _source = source;
        }

        public static UniTask CompletedTask => default;

        /// <summary>
        /// Every awaiter of a task shares its one source, so this stub lets the same task be
        /// awaited more than once; UniTask itself allows only one await per task.
        /// </summary>
        public Awaiter GetAwaiter() => new Awaiter(_source);

        public static UniTask FromException(Exception exception)
        {
            var source = new UniTaskSource();
            source.TrySetException(exception);
            return new UniTask(source);
        }

        public static UniTask FromCanceled(CancellationToken cancellationToken = default)
        {
            var source = new UniTaskSource();
            source.TrySetCanceled(cancellationToken);
            return new UniTask(source);
        }

        /// <summary>Resumes on the next run of the timing (the next frame for Update).</summary>
        public static UniTask Yield() => Yield(PlayerLoopTiming.Update, default);

        public static UniTask Yield(PlayerLoopTiming timing, CancellationToken cancellationToken)
        {
            return Schedule(timing, cancellationToken, () => true);
        }

        public static UniTask Delay(int millisecondsDelay, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default, bool cancelImmediately = false)
        {
            return Delay(TimeSpan.FromMilliseconds(millisecondsDelay), ignoreTimeScale, delayTiming, cancellationToken, cancelImmediately);
        }

        /// <summary>Sums Time.deltaTime (unscaledDeltaTime when ignoreTimeScale) over the frames after this one.</summary>
        public static UniTask Delay(TimeSpan delayTimeSpan, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default, bool cancelImmediately = false)
        {
            var seconds = (float)delayTimeSpan.TotalSeconds;
            var elapsed = 0f;
            return Schedule(delayTiming, cancellationToken, () =>
            {
                elapsed += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
                return elapsed >= seconds;
            }, cancelImmediately);
        }

        /// <summary>Checks done once per run of the timing; cancellation is seen on the same runs.</summary>
        private static UniTask Schedule(PlayerLoopTiming timing, CancellationToken cancellationToken, Func<bool> done, bool cancelImmediately = false)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return FromCanceled(cancellationToken);
            }
            var source = new UniTaskSource();
            if (cancelImmediately && cancellationToken.CanBeCanceled)
            {
                cancellationToken.Register(() => source.TrySetCanceled(cancellationToken));
            }
            PlayerLoopRunner.Add(timing, () =>
            {
                if (source.Status != UniTaskStatus.Pending)
                {
                    return false;
                }
                if (cancellationToken.IsCancellationRequested)
                {
                    source.TrySetCanceled(cancellationToken);
                    return false;
                }
                bool finished;
                try
                {
                    finished = done();
                }
                catch (Exception e)
                {
                    source.TrySetException(e);
                    return false;
                }
                if (finished)
                {
                    source.TrySetResult();
                }
                return !finished;
            });
            return new UniTask(source);
        }

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly UniTaskSource _source;

            internal Awaiter(UniTaskSource source)
            {
                _source = source;
            }

            public bool IsCompleted => _source == null || _source.Status != UniTaskStatus.Pending;

            public void GetResult() => _source?.ThrowIfFailed();

            public void OnCompleted(Action continuation) => _source.OnCompleted(continuation);

            public void UnsafeOnCompleted(Action continuation) => _source.OnCompleted(continuation);
        }
    }

    /// <summary>Return type of fire-and-forget async methods; their exceptions are logged, cancellation ignored.</summary>
    [AsyncMethodBuilder(typeof(AsyncUniTaskVoidMethodBuilder))]
    public readonly struct UniTaskVoid
    {
        public void Forget()
        {
        }
    }
}

namespace Cysharp.Threading.Tasks.Internal
{
    /// <summary>Completion state of a pending UniTask; continuations run synchronously when it completes.</summary>
    internal class UniTaskSource
    {
        private Action _continuation;
        private ExceptionDispatchInfo _error;

        public UniTaskStatus Status { get; private set; }

        public bool TrySetResult() => Complete(UniTaskStatus.Succeeded, null);

        public bool TrySetException(Exception exception)
        {
            var status = exception is OperationCanceledException ? UniTaskStatus.Canceled : UniTaskStatus.Faulted;
            return Complete(status, ExceptionDispatchInfo.Capture(exception));
        }

        public bool TrySetCanceled(CancellationToken cancellationToken) =>
            Complete(UniTaskStatus.Canceled, ExceptionDispatchInfo.Capture(new OperationCanceledException(cancellationToken)));

        private bool Complete(UniTaskStatus status, ExceptionDispatchInfo error)
        {
            if (Status != UniTaskStatus.Pending)
            {
                return false;
            }
            Status = status;
            _error = error;
            var continuation = _continuation;
            _continuation = null;
            continuation?.Invoke();
            return true;
        }

        public void OnCompleted(Action continuation)
        {
            if (Status != UniTaskStatus.Pending)
            {
                continuation();
                return;
            }
            _continuation += continuation;
        }

        public void ThrowIfFailed() => _error?.Throw();

        public static void PublishUnobserved(Exception exception)
        {
            if (exception is OperationCanceledException)
            {
                return;
            }
            Debug.LogException(exception);
        }
    }
}
