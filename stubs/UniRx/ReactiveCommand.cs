// Stand-in for UniRx's ReactiveCommand and ReactiveCommand<T> (UniRx): Execute pushes to subscribers while CanExecute is true.
using System;

namespace UniRx
{
    public class ReactiveCommand<T> : IObservable<T>, IDisposable
    {
        private readonly Subject<T> _trigger = new Subject<T>();
        /// <summary>
        /// This stays true until Dispose: unlike UniRx, no canExecute source can be given.
        /// </summary>
        private readonly ReactiveProperty<bool> _canExecute = new ReactiveProperty<bool>(true);

        public bool IsDisposed { get; private set; }

        public bool Execute(T parameter)
        {
            if (IsDisposed || !_canExecute.Value)
            {
                return false;
            }
            _trigger.OnNext(parameter);
            return true;
        }

        public IDisposable Subscribe(IObserver<T> observer) => _trigger.Subscribe(observer);

        public void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            IsDisposed = true;
            _canExecute.Value = false;
            _trigger.OnCompleted();
            _canExecute.Dispose();
        }
    }

    public class ReactiveCommand : ReactiveCommand<Unit>
    {
        public bool Execute() => Execute(Unit.Default);
    }
}
