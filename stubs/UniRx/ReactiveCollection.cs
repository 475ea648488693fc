// Stand-in for UniRx's ReactiveCollection<T> and its change events (UniRx).
using System;
using System.Collections.ObjectModel;

namespace UniRx
{
    public readonly struct CollectionAddEvent<T>
    {
        public CollectionAddEvent(int index, T value)
        {
            Index = index;
            Value = value;
        }

        public int Index { get; }

        public T Value { get; }

        public override string ToString() => $"Index:{Index} Value:{Value}";
    }

    public readonly struct CollectionRemoveEvent<T>
    {
        public CollectionRemoveEvent(int index, T value)
        {
            Index = index;
            Value = value;
        }

        public int Index { get; }

        public T Value { get; }

        public override string ToString() => $"Index:{Index} Value:{Value}";
    }

    [Serializable]
    public class ReactiveCollection<T> : Collection<T>, IDisposable
    {
        private Subject<CollectionAddEvent<T>> _add;
        private Subject<CollectionRemoveEvent<T>> _remove;
        private Subject<Unit> _reset;
        private Subject<int> _countChanged;

        public ReactiveCollection()
        {
        }

        /// <summary>
        /// SetItem is not overridden, so assigning through the indexer raises nothing. UniRx's
        /// ReactiveCollection raises a replace event there, and it also has move events that this
        /// stub lacks.
        /// </summary>
        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            _add?.OnNext(new CollectionAddEvent<T>(index, item));
            _countChanged?.OnNext(Count);
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            _remove?.OnNext(new CollectionRemoveEvent<T>(index, item));
            _countChanged?.OnNext(Count);
        }

        /// <summary>Raises a reset, and a count change when there were items.</summary>
        protected override void ClearItems()
        {
            var before = Count;
            base.ClearItems();
            _reset?.OnNext(Unit.Default);
            if (before > 0)
            {
                _countChanged?.OnNext(Count);
            }
        }

        public IObservable<CollectionAddEvent<T>> ObserveAdd() => _add ??= new Subject<CollectionAddEvent<T>>();

        public IObservable<CollectionRemoveEvent<T>> ObserveRemove() => _remove ??= new Subject<CollectionRemoveEvent<T>>();

        public IObservable<Unit> ObserveReset() => _reset ??= new Subject<Unit>();

        public IObservable<int> ObserveCountChanged(bool notifyCurrentCount = false)
        {
            _countChanged ??= new Subject<int>();
            if (!notifyCurrentCount)
            {
                return _countChanged;
            }
            return Observable.Create<int>(observer =>
            {
                observer.OnNext(Count);
                return _countChanged.Subscribe(observer);
            });
        }

        public void Dispose()
        {
            _add?.OnCompleted();
            _remove?.OnCompleted();
            _reset?.OnCompleted();
            _countChanged?.OnCompleted();
        }
    }
}
