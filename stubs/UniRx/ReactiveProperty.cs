// Stand-in for UniRx's ReactiveProperty<T> (UniRx): a value whose subscribers get the current value first, then each change.
using System;
using System.Collections.Generic;

namespace UniRx
{
    public interface IReadOnlyReactiveProperty<T> : IObservable<T>
    {
        T Value { get; }
    }

    public interface IReactiveProperty<T> : IReadOnlyReactiveProperty<T>
    {
        new T Value { get; set; }
    }

    [Serializable]
    public class ReactiveProperty<T> : IReactiveProperty<T>, IDisposable
    {
        private static readonly IEqualityComparer<T> Comparer = EqualityComparer<T>.Default;

        private T _value;
        private Subject<T> _subject;
        private bool _disposed;

        public ReactiveProperty()
            : this(default)
        {
        }

        public ReactiveProperty(T initialValue)
        {
            _value = initialValue;
        }

        public T Value
        {
            get => _value;
            set
            {
                if (Comparer.Equals(_value, value))
                {
                    return;
                }
                SetValueAndForceNotify(value);
            }
        }

        public void SetValueAndForceNotify(T value)
        {
            _value = value;
            if (!_disposed)
            {
                _subject?.OnNext(value);
            }
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            if (_disposed)
            {
                observer.OnCompleted();
                return Disposable.Empty;
            }
            _subject ??= new Subject<T>();
            // The observer is subscribed before the current value is sent, so a change made during
            // that first OnNext also reaches it. UniRx sends the value before subscribing.
            var subscription = _subject.Subscribe(observer);
            observer.OnNext(_value);
            return subscription;
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            _subject?.OnCompleted();
            _subject = null;
        }

        public override string ToString() => _value == null ? "(null)" : _value.ToString();
    }
}
