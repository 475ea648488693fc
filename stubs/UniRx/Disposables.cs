// Stand-in for UniRx's disposables (UniRx): Disposable, CompositeDisposable and the AddTo extensions.
using System;
using System.Collections;
using System.Collections.Generic;
using Cysharp.Threading.Tasks.Internal;
using UnityEngine;

namespace UniRx
{
    public static class Disposable
    {
        public static readonly IDisposable Empty = new ActionDisposable(null);

        public static IDisposable Create(Action disposeAction) => new ActionDisposable(disposeAction);

        private sealed class ActionDisposable : IDisposable
        {
            private Action _action;

            public ActionDisposable(Action action)
            {
                _action = action;
            }

            public void Dispose()
            {
                var action = _action;
                _action = null;
                action?.Invoke();
            }
        }
    }

    /// <summary>Holds disposables and disposes them together; items added after Dispose are disposed at once.</summary>
    public sealed class CompositeDisposable : ICollection<IDisposable>, IDisposable
    {
        /// <summary>
        /// No lock guards this list, unlike UniRx's CompositeDisposable, which guards its list with
        /// one.
        /// </summary>
        private readonly List<IDisposable> _items = new List<IDisposable>();

        public CompositeDisposable()
        {
        }

        public bool IsDisposed { get; private set; }

        public int Count => _items.Count;

        public bool IsReadOnly => false;

        public void Add(IDisposable item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }
            if (IsDisposed)
            {
                item.Dispose();
                return;
            }
            _items.Add(item);
        }

        public bool Remove(IDisposable item)
        {
            if (!_items.Remove(item))
            {
                return false;
            }
            item.Dispose();
            return true;
        }

        public void Clear()
        {
            var items = _items.ToArray();
            _items.Clear();
            foreach (var item in items)
            {
                item.Dispose();
            }
        }

        public void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            IsDisposed = true;
            Clear();
        }

        public bool Contains(IDisposable item) => _items.Contains(item);

        public void CopyTo(IDisposable[] array, int arrayIndex) => _items.CopyTo(array, arrayIndex);

        public IEnumerator<IDisposable> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class DisposableExtensions
    {
        public static T AddTo<T>(this T disposable, ICollection<IDisposable> container) where T : IDisposable
        {
            container.Add(disposable);
            return disposable;
        }

        public static T AddTo<T>(this T disposable, Component gameObjectComponent) where T : IDisposable
        {
            return AddToObject(disposable, gameObjectComponent);
        }

        private static T AddToObject<T>(T disposable, UnityEngine.Object owner) where T : IDisposable
        {
            if (owner == null)
            {
                disposable.Dispose();
                return disposable;
            }
            // The disposable is disposed on a later Update pass after owner is found destroyed, or
            // when a reset cancels all watched tokens. UniRx instead disposes it in OnDestroy
            // through ObservableDestroyTrigger.
            DestroyWatcher.GetToken(owner).Register(disposable.Dispose);
            return disposable;
        }
    }
}
