// Stand-in for UniRx's Observable factories and Subscribe extension (UniRx).
using System;

namespace UniRx
{
    public static class Observable
    {
        public static IObservable<T> Create<T>(Func<IObserver<T>, IDisposable> subscribe) => new AnonymousObservable<T>(subscribe);

        /// <summary>Emits the value and completes, synchronously on Subscribe.</summary>
        public static IObservable<T> Return<T>(T value) => Create<T>(observer =>
        {
            observer.OnNext(value);
            observer.OnCompleted();
            return Disposable.Empty;
        });

        private sealed class AnonymousObservable<T> : IObservable<T>
        {
            private readonly Func<IObserver<T>, IDisposable> _subscribe;

            public AnonymousObservable(Func<IObserver<T>, IDisposable> subscribe)
            {
                _subscribe = subscribe;
            }

            public IDisposable Subscribe(IObserver<T> observer) => _subscribe(observer) ?? Disposable.Empty;
        }
    }

    /// <summary>
    /// This observer keeps forwarding after OnError or OnCompleted; the observer made by UniRx's
    /// Subscribe stops itself after either.
    /// </summary>
    internal sealed class AnonymousObserver<T> : IObserver<T>
    {
        private readonly Action<T> _onNext;
        private readonly Action<Exception> _onError;
        private readonly Action _onCompleted;

        public AnonymousObserver(Action<T> onNext, Action<Exception> onError, Action onCompleted)
        {
            _onNext = onNext;
            _onError = onError;
            _onCompleted = onCompleted;
        }

        public void OnNext(T value) => _onNext?.Invoke(value);

        public void OnError(Exception error) => _onError(error);

        public void OnCompleted() => _onCompleted?.Invoke();
    }

    public static class ObservableExtensions
    {
        // As in UniRx, an error with no handler is rethrown to whoever pushed it.
        private static readonly Action<Exception> Throw = e => System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e).Throw();

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext) => source.Subscribe(new AnonymousObserver<T>(onNext, Throw, null));
    }
}
