// Stand-in for Zenject's signals (Extenject: SignalBus, SignalBusInstaller, DeclareSignal, SignalDeclaration).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenject
{
    /// <summary>
    /// One bus per container (SignalBusInstaller copies the binding into every sub-container). A
    /// signal is looked up in the bus's container, then its parents; firing or subscribing to an
    /// undeclared signal throws (TryFire / TryUnsubscribe return quietly). Subscribers run in
    /// subscription order; those removed during a fire are skipped.
    /// </summary>
    public class SignalBus
    {
        private readonly DiContainer _container;
        private readonly Dictionary<(Type, object), SignalSubscription> _subscriptions = new();

        public SignalBus(DiContainer container)
        {
            _container = container;
        }

        /// <summary>
        /// Only the typed calls that take a signal value exist; Zenject's bus also has
        /// parameterless Subscribe(Action) overloads and FireId/SubscribeId for signals declared
        /// with an identifier.
        /// </summary>
        public void Fire<TSignal>(TSignal signal) => Fire(typeof(TSignal), signal, true);

        public void TryFire<TSignal>(TSignal signal) => Fire(typeof(TSignal), signal, false);

        public void Subscribe<TSignal>(Action<TSignal> callback) => Subscribe(typeof(TSignal), callback, s => callback((TSignal)s));

        public void Unsubscribe<TSignal>(Action<TSignal> callback) => Unsubscribe(typeof(TSignal), callback, true);

        public void TryUnsubscribe<TSignal>(Action<TSignal> callback) => Unsubscribe(typeof(TSignal), callback, false);

        private void Fire(Type signalType, object signal, bool required)
        {
            var declaration = Find(signalType);
            if (declaration == null)
            {
                if (required)
                {
                    throw new ZenjectException($"Fired undeclared signal '{signalType.Name}'!");
                }

                return;
            }

            declaration.Fire(signal);
        }

        private void Subscribe(Type signalType, object key, Action<object> handler)
        {
            var declaration = Find(signalType) ?? throw new ZenjectException($"Tried subscribing to undeclared signal '{signalType.Name}'!");
            if (_subscriptions.ContainsKey((signalType, key)))
            {
                throw new ZenjectException($"Tried subscribing to the same signal '{signalType.Name}' with the same callback twice.");
            }

            var subscription = new SignalSubscription(handler);
            _subscriptions.Add((signalType, key), subscription);
            declaration.Subscriptions.Add(subscription);
        }

        private void Unsubscribe(Type signalType, object key, bool required)
        {
            if (_subscriptions.Remove((signalType, key), out var subscription))
            {
                subscription.Removed = true;
                Find(signalType)?.Subscriptions.Remove(subscription);
                return;
            }

            if (required)
            {
                throw new ZenjectException($"Called Unsubscribe for signal '{signalType.Name}' but could not find the matching subscription.");
            }
        }

        private SignalDeclaration Find(Type signalType)
        {
            for (var c = _container; c != null; c = c.Parent)
            {
                if (c.Signals.TryGetValue(signalType, out var declaration))
                {
                    return declaration;
                }
            }

            return null;
        }
    }

    internal sealed class SignalSubscription
    {
        public readonly Action<object> Handler;
        public bool Removed;

        public SignalSubscription(Action<object> handler)
        {
            Handler = handler;
        }
    }

    internal sealed class SignalDeclaration
    {
        public readonly Type SignalType;
        public readonly List<SignalSubscription> Subscriptions = new();
        public bool RequireSubscriber;

        public SignalDeclaration(Type signalType)
        {
            SignalType = signalType;
        }

        public void Fire(object signal)
        {
            if (Subscriptions.Count == 0 && RequireSubscriber)
            {
                throw new ZenjectException($"Signal '{SignalType.Name}' fired but no subscriptions found, and it requires one.");
            }

            foreach (var subscription in Subscriptions.ToArray())
            {
                if (!subscription.Removed)
                {
                    subscription.Handler(signal);
                }
            }
        }
    }

    /// <summary>Returned by DeclareSignal.</summary>
    public sealed class DeclareSignalBinder
    {
        /// <summary>
        /// This binder offers no options; Zenject's DeclareSignal returns a binder with calls such
        /// as RequireSubscriber, OptionalSubscriber, RunAsync and WithId.
        /// </summary>
        private readonly SignalDeclaration _declaration;

        internal DeclareSignalBinder(SignalDeclaration declaration)
        {
            _declaration = declaration;
        }
    }

    public static class SignalExtensions
    {
        /// <summary>Declares the signal in this container: its bus and the buses of its sub-containers can use it.</summary>
        public static DeclareSignalBinder DeclareSignal<TSignal>(this DiContainer container) => container.DeclareSignal(typeof(TSignal));

        public static DeclareSignalBinder DeclareSignal(this DiContainer container, Type signalType)
        {
            if (!container.Signals.TryGetValue(signalType, out var declaration))
            {
                container.Signals[signalType] = declaration = new SignalDeclaration(signalType);
            }

            return new DeclareSignalBinder(declaration);
        }
    }

    /// <summary>Binds SignalBus in the container and, each its own, in every sub-container made later.</summary>
    public class SignalBusInstaller : Installer<SignalBusInstaller>
    {
        /// <summary>
        /// Only SignalBus is bound, and the bus here is not disposable; Zenject also binds its bus
        /// as ILateDisposable, so at teardown the subscriptions it still holds are cleared.
        /// </summary>
        public override void InstallBindings() => Container.Bind<SignalBus>().AsSingle().CopyIntoAllSubContainers();
    }
}
