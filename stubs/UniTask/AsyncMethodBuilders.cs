// Stand-in for UniTask's async method builders (Cysharp.Threading.Tasks.CompilerServices), so async UniTask/UniTaskVoid methods compile and run.
using System;
using System.Runtime.CompilerServices;
using Cysharp.Threading.Tasks.Internal;

namespace Cysharp.Threading.Tasks.CompilerServices
{
    /// <summary>Moves the state machine to the heap once, at its first real await.</summary>
    internal sealed class StateMachineBox<TStateMachine> where TStateMachine : IAsyncStateMachine
    {
        private TStateMachine _stateMachine;

        public static void Prepare(ref Action run, ref TStateMachine stateMachine)
        {
            if (run != null)
            {
                return;
            }
            var box = new StateMachineBox<TStateMachine>();
            // run is a field of the builder inside stateMachine: set it before the copy.
            run = box.MoveNext;
            box._stateMachine = stateMachine;
        }

        private void MoveNext() => _stateMachine.MoveNext();
    }

    public struct AsyncUniTaskMethodBuilder
    {
        private UniTaskSource _source;
        private Exception _exception;
        private Action _run;

        public static AsyncUniTaskMethodBuilder Create() => default;

        public UniTask Task
        {
            get
            {
                if (_source != null)
                {
                    return new UniTask(_source);
                }
                return _exception != null ? UniTask.FromException(_exception) : UniTask.CompletedTask;
            }
        }

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();

        public void SetStateMachine(IAsyncStateMachine stateMachine)
        {
        }

        public void SetResult() => _source?.TrySetResult();

        public void SetException(Exception exception)
        {
            if (_source != null)
            {
                _source.TrySetException(exception);
            }
            else
            {
                _exception = exception;
            }
        }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            _source ??= new UniTaskSource();
            StateMachineBox<TStateMachine>.Prepare(ref _run, ref stateMachine);
            awaiter.OnCompleted(_run);
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            _source ??= new UniTaskSource();
            StateMachineBox<TStateMachine>.Prepare(ref _run, ref stateMachine);
            awaiter.UnsafeOnCompleted(_run);
        }
    }

    /// <summary>Fire-and-forget: an exception other than cancellation is logged with Debug.LogException.</summary>
    public struct AsyncUniTaskVoidMethodBuilder
    {
        private Action _run;

        public static AsyncUniTaskVoidMethodBuilder Create() => default;

        public UniTaskVoid Task => default;

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();

        public void SetStateMachine(IAsyncStateMachine stateMachine)
        {
        }

        public void SetResult()
        {
        }

        public void SetException(Exception exception) => UniTaskSource.PublishUnobserved(exception);

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            StateMachineBox<TStateMachine>.Prepare(ref _run, ref stateMachine);
            awaiter.OnCompleted(_run);
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            StateMachineBox<TStateMachine>.Prepare(ref _run, ref stateMachine);
            awaiter.UnsafeOnCompleted(_run);
        }
    }
}
