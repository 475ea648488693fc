// Stand-in for UniRx's Subject<T> (UniRx): a hot stream that pushes to its current observers.
using System;
using System.Collections.Generic;

namespace UniRx
{
    public interface ISubject<T> : IObserver<T>, IObservable<T>
    {
    }

    public class Subject<T> : ISubject<T>, IDisposable
    {
        private readonly List<IObserver<T>> _observers = new List<IObserver<T>>();
        private bool _stopped;
        private Exception _error;

        public void OnNext(T value)
        {
            if (_stopped)
            {
                return;
            }
            foreach (var observer in _observers.ToArray())
            {
                observer.OnNext(value);
            }
        }

        public void OnError(Exception error)
        {
            if (_stopped)
            {
                return;
            }
            _stopped = true;
            _error = error;
            var observers = _observers.ToArray();
            _observers.Clear();
            foreach (var observer in observers)
            {
                observer.OnError(error);
            }
        }

        public void OnCompleted()
        {
            if (_stopped)
            {
                return;
            }
            _stopped = true;
            var observers = _observers.ToArray();
            _observers.Clear();
            foreach (var observer in observers)
            {
                observer.OnCompleted();
            }
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            if (_stopped)
            {
                if (_error != null)
                {
                    observer.OnError(_error);
                }
                else
                {
                    observer.OnCompleted();
                }
                return Disposable.Empty;
            }
            _observers.Add(observer);
            return Disposable.Create(() => _observers.Remove(observer));
        }

        /// <summary>
        /// After Dispose, OnNext and OnCompleted are ignored and Subscribe sends OnCompleted.
        /// UniRx's Subject throws ObjectDisposedException for these instead.
        /// </summary>
        public void Dispose()
        {
            _stopped = true;
            _observers.Clear();
        }
    }
}
