// Stand-in for UnityEngine.UIElements events and manipulators (UnityEngine.UIElementsModule): EventBase,
// the pointer, click, change and geometry events, EventCallback, Manipulator and AddManipulator.
using System;

namespace UnityEngine.UIElements
{
    public interface IEventHandler
    {
        void SendEvent(EventBase e);
    }

    public delegate void EventCallback<in TEventType>(TEventType evt);

    public abstract class EventBase : IDisposable
    {
        public IEventHandler target { get; set; }
        public IEventHandler currentTarget { get; internal set; }
        public virtual bool bubbles => true;
        public bool isPropagationStopped { get; private set; }
        /// <summary>
        /// Nothing in this stub sets this flag, so it stays false: there is no
        /// StopImmediatePropagation here, unlike Unity's EventBase, whose StopImmediatePropagation
        /// sets it.
        /// </summary>
        public bool isImmediatePropagationStopped { get; private set; }
        public void StopPropagation() => isPropagationStopped = true;

        public virtual void Dispose() { }
    }

    // Events are not pooled here: GetPooled gives a new instance.
    public abstract class EventBase<T> : EventBase where T : EventBase<T>, new()
    {
        public static T GetPooled() => new T();
    }

    public interface IPointerEvent
    {
        int pointerId { get; }
        Vector3 position { get; }
        Vector3 localPosition { get; }
        int button { get; }
    }

    internal interface IPointerEventFill
    {
        void Set(int pointerId, Vector2 position, Vector2 localPosition, int button);
    }

    public abstract class PointerEventBase<T> : EventBase<T>, IPointerEvent, IPointerEventFill where T : PointerEventBase<T>, new()
    {
        public int pointerId { get; private set; }
        public Vector3 position { get; private set; }
        public Vector3 localPosition { get; private set; }
        public int button { get; private set; }

        public static T GetPooled(IPointerEvent source)
        {
            var evt = GetPooled();
            evt.Set(source.pointerId, source.position, source.localPosition, source.button);
            return evt;
        }

        void IPointerEventFill.Set(int id, Vector2 pos, Vector2 local, int b) => Set(id, pos, local, b);

        private void Set(int id, Vector3 pos, Vector3 local, int b)
        {
            pointerId = id;
            position = pos;
            localPosition = local;
            button = b;
        }
    }

    public sealed class PointerDownEvent : PointerEventBase<PointerDownEvent> { }
    public sealed class PointerMoveEvent : PointerEventBase<PointerMoveEvent> { }
    public sealed class PointerUpEvent : PointerEventBase<PointerUpEvent> { }
    public sealed class ClickEvent : PointerEventBase<ClickEvent> { }

    public sealed class ChangeEvent<T> : EventBase<ChangeEvent<T>>
    {
        public T previousValue { get; private set; }
        public T newValue { get; private set; }

        public static ChangeEvent<T> GetPooled(T previousValue, T newValue)
        {
            var evt = GetPooled();
            evt.previousValue = previousValue;
            evt.newValue = newValue;
            return evt;
        }
    }

    public sealed class GeometryChangedEvent : EventBase<GeometryChangedEvent>
    {
        public Rect oldRect { get; internal set; }
        public Rect newRect { get; internal set; }
        public override bool bubbles => false;
    }

    public interface IManipulator
    {
        VisualElement target { get; set; }
    }

    public abstract class Manipulator : IManipulator
    {
        private VisualElement _target;

        public VisualElement target
        {
            get => _target;
            set
            {
                if (_target != null)
                {
                    UnregisterCallbacksFromTarget();
                }

                _target = value;
                if (_target != null)
                {
                    RegisterCallbacksOnTarget();
                }
            }
        }

        protected abstract void RegisterCallbacksOnTarget();
        protected abstract void UnregisterCallbacksFromTarget();
    }

    public static class VisualElementExtensions
    {
        public static void AddManipulator(this VisualElement element, IManipulator manipulator)
        {
            if (manipulator != null)
            {
                manipulator.target = element;
            }
        }
    }
}
