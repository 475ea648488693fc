// Stand-in for Zenject's lifecycle interfaces and managers (Extenject: IInitializable, ITickable, ILateTickable,
// IFixedTickable, InitializableManager, TickableManager, DisposableManager).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenject
{
    public interface IInitializable
    {
        void Initialize();
    }

    public interface ITickable
    {
        void Tick();
    }

    public interface ILateTickable
    {
        void LateTick();
    }

    public interface IFixedTickable
    {
        void FixedTick();
    }

    /// <summary>Runs the container's own IInitializables once, in binding order.</summary>
    public class InitializableManager
    {
        private readonly DiContainer _container;
        private List<IInitializable> _initializables;
        private bool _initialized;

        public InitializableManager(DiContainer container)
        {
            _container = container;
        }

        /// <summary>Takes (and so builds) every IInitializable bound in the container; the runner calls it with the roots.</summary>
        internal void Collect() => _initializables ??= _container.ResolveAllLocal<IInitializable>();

        /// <summary>
        /// The IInitializables run in the order Collect resolved them, with no execution-order
        /// priority; Zenject's manager sorts them by the priorities set with BindExecutionOrder.
        /// </summary>
        public void Initialize()
        {
            Collect();
            if (_initialized)
            {
                return;
            }

            _initialized = true;
            foreach (var initializable in _initializables)
            {
                try
                {
                    initializable.Initialize();
                }
                catch (Exception e)
                {
                    throw new ZenjectException($"Error occurred while initializing IInitializable with type '{initializable.GetType().Name}': {e.Message}", e);
                }
            }
        }
    }

    /// <summary>
    /// Ticks the container's ITickable / ILateTickable / IFixedTickable in binding order, then the
    /// ones added later. Add and Remove are safe during a tick; an exception in one tickable is
    /// logged and the others still run, as Unity logs an Update exception and goes on.
    /// </summary>
    public class TickableManager
    {
        private readonly DiContainer _container;
        private readonly TaskList<ITickable> _tickables = new();
        private readonly TaskList<ILateTickable> _lateTickables = new();
        private readonly TaskList<IFixedTickable> _fixedTickables = new();
        private bool _collected;

        public TickableManager(DiContainer container)
        {
            _container = container;
        }

        internal void Collect()
        {
            if (_collected)
            {
                return;
            }

            _collected = true;
            _tickables.InsertFirst(_container.ResolveAllLocal<ITickable>());
            _lateTickables.InsertFirst(_container.ResolveAllLocal<ILateTickable>());
            _fixedTickables.InsertFirst(_container.ResolveAllLocal<IFixedTickable>());
        }

        /// <summary>
        /// Only ITickable can be added or removed here, and without a priority; Zenject's
        /// TickableManager also has priority overloads, AddLate, AddFixed, RemoveLate, RemoveFixed,
        /// Pause and Resume.
        /// </summary>
        public void Add(ITickable tickable) => _tickables.Add(tickable);

        public void Remove(ITickable tickable) => _tickables.Remove(tickable);

        public void Update()
        {
            Collect();
            _tickables.Run(t => t.Tick());
        }

        public void LateUpdate()
        {
            Collect();
            _lateTickables.Run(t => t.LateTick());
        }

        public void FixedUpdate()
        {
            Collect();
            _fixedTickables.Run(t => t.FixedTick());
        }

        private sealed class TaskList<T> where T : class
        {
            private readonly List<T> _items = new();
            private readonly HashSet<T> _removed = new(ReferenceEqualityComparer.Instance);

            public void InsertFirst(IEnumerable<T> items) => _items.InsertRange(0, items);

            public void Add(T item)
            {
                _removed.Remove(item);
                _items.Add(item);
            }

            public void Remove(T item)
            {
                if (_items.Remove(item))
                {
                    _removed.Add(item);
                }
            }

            public void Run(Action<T> call)
            {
                _removed.Clear();
                foreach (var item in _items.ToArray())
                {
                    if (_removed.Count > 0 && _removed.Contains(item))
                    {
                        continue;
                    }

                    try
                    {
                        call(item);
                    }
                    catch (Exception e)
                    {
                        UnityEngine.Debug.LogException(e);
                    }
                }
            }
        }
    }

    /// <summary>Disposes the container's IDisposables once, in binding order; errors are logged.</summary>
    public class DisposableManager : IDisposable
    {
        private readonly DiContainer _container;
        private readonly List<IDisposable> _added = new();
        private List<IDisposable> _disposables;
        private bool _disposed;

        public DisposableManager(DiContainer container)
        {
            _container = container;
        }

        internal void Collect() => _disposables ??= _container.ResolveAllLocal<IDisposable>();

        /// <summary>
        /// Disposal here goes forward in binding order; Zenject's DisposableManager disposes in the
        /// reverse of initialization order and also offers Add, Remove and LateDispose.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            foreach (var disposable in (_disposables ?? new List<IDisposable>()).Concat(_added).ToList())
            {
                try
                {
                    disposable.Dispose();
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogException(e);
                }
            }
        }
    }
}
