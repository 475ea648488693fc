// Stand-in for the UnityEngine.UIElements runtime panel (UnityEngine.UIElementsModule): IPanel with Pick,
// the element scheduler driven by EngineLoop.OnUpdate, GeometryChangedEvent, RuntimePanelUtils, Painter2D.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UIElements
{
    public interface IPanel
    {
        VisualElement visualTree { get; }
        VisualElement Pick(Vector2 point);
    }

    // One panel holds every shown UIDocument root, ordered by sortingOrder (the last drawn on top). With no
    // layout engine the roots sit side by side (root i spans x from i * Width), so windows never overlap.
    internal sealed class Panel : IPanel
    {
        internal static readonly Panel Default = new Panel();

        private Panel()
        {
            visualTree = new VisualElement { name = "PanelRoot", pickingMode = PickingMode.Ignore };
            visualTree._ownerPanel = this;
        }

        public VisualElement visualTree { get; }
        internal static float Width => Screen.width > 0 ? Screen.width : 1920f;
        internal static float Height => Screen.height > 0 ? Screen.height : 1080f;

        internal IEnumerable<UIDocument> Documents => visualTree._children.Select(root => root._document);

        internal void Attach(UIDocument document, VisualElement root)
        {
            Prune();
            root.RemoveFromHierarchy();
            var index = visualTree._children.Count(r => r._document != null && r._document.sortingOrder <= document.sortingOrder);
            visualTree.hierarchy.Insert(index, root);
            Hook();
        }

        // Drops the roots of destroyed documents (after EngineLoop.Reset), and their pending scheduled items.
        private void Prune()
        {
            foreach (var root in visualTree._children.Where(r => r._document == null).ToList())
            {
                root.RemoveFromHierarchy();
                ScheduledItem.All.RemoveAll(item => item.element.Top == root);
            }
        }

        internal void Layout()
        {
            Prune();
            var i = 0;
            foreach (var root in visualTree._children)
            {
                root.Arrange(Vector2.zero, i++ * Width, 0f, Width, Height, false);
            }
        }

        public VisualElement Pick(Vector2 point)
        {
            Layout();
            return Pick(visualTree, point);
        }

        private static VisualElement Pick(VisualElement element, Vector2 point)
        {
            if (element.style.display == DisplayStyle.None || element.style.visibility == Visibility.Hidden)
            {
                return null;
            }

            for (var i = element._children.Count - 1; i >= 0; i--)
            {
                var picked = Pick(element._children[i], point);
                if (picked != null)
                {
                    return picked;
                }
            }

            return element.pickingMode == PickingMode.Position && element.worldBound.Contains(point) ? element : null;
        }

        internal static void Hook()
        {
            EngineLoop.OnUpdate -= Tick;
            EngineLoop.OnUpdate += Tick;
        }

        // Once a frame: layout, GeometryChangedEvent to elements whose box changed, then due scheduled items.
        private static void Tick()
        {
            Default.Layout();
            var changed = new List<VisualElement>();
            Default.visualTree.Collect(changed, null, null);
            foreach (var element in changed)
            {
                // Laid out just above: reading element.layout would lay the whole panel out again.
                var box = element._layout;
                if (element.HasCallbacks(typeof(GeometryChangedEvent)) && !box.Equals(element._reportedGeometry))
                {
                    using var evt = GeometryChangedEvent.GetPooled();
                    evt.oldRect = element._reportedGeometry;
                    evt.newRect = box;
                    element._reportedGeometry = box;
                    element.SendEvent(evt);
                }
            }

            ScheduledItem.RunDue();
        }
    }

    public interface IVisualElementScheduler
    {
        IVisualElementScheduledItem Execute(Action updateEvent);
    }

    public interface IVisualElementScheduledItem
    {
        VisualElement element { get; }
        bool isActive { get; }
        void Resume();
        void Pause();
        IVisualElementScheduledItem StartingIn(long delayMs);
    }

    // Runs on the frame loop once due (real time, ms), only while its element is on a panel, as Unity's does.
    internal sealed class ScheduledItem : IVisualElementScheduledItem
    {
        internal static readonly List<ScheduledItem> All = new();
        private readonly Action _action;
        private long _delay;
        /// <summary>
        /// Nothing sets _interval or _until, so every item runs once and then pauses; Unity's
        /// scheduled items also offer Every and Until for repeating and stop conditions, which this
        /// stub lacks.
        /// </summary>
        private long _interval;
        private long _due;
        private Func<bool> _until;

        private ScheduledItem(VisualElement element, Action action)
        {
            this.element = element;
            _action = action;
        }

        public VisualElement element { get; }
        public bool isActive { get; private set; }
        private static long Now => (long)(Time.realtimeSinceStartup * 1000f);

        public void Resume()
        {
            _due = Now + _delay;
            if (!isActive)
            {
                isActive = true;
                All.Add(this);
                Panel.Hook();
            }
        }

        public void Pause()
        {
            isActive = false;
            All.Remove(this);
        }

        public IVisualElementScheduledItem StartingIn(long delayMs)
        {
            _delay = delayMs;
            _due = Now + delayMs;
            return this;
        }

        internal static void RunDue()
        {
            var now = Now;
            foreach (var item in All.ToArray())
            {
                if (!item.isActive || item.element.panel == null || now < item._due)
                {
                    continue;
                }

                if (item._until != null && item._until())
                {
                    item.Pause();
                    continue;
                }

                if (item._interval > 0)
                {
                    item._due = now + item._interval;
                }
                else
                {
                    item.Pause();
                }

                try
                {
                    item._action?.Invoke();
                }
                catch (Exception e)
                {
                    Debug.LogError(e.ToString());
                }
            }
        }

        internal readonly struct Scheduler : IVisualElementScheduler
        {
            private readonly VisualElement _element;
            internal Scheduler(VisualElement element) => _element = element;

            public IVisualElementScheduledItem Execute(Action updateEvent)
            {
                var item = new ScheduledItem(_element, updateEvent);
                item.Resume();
                return item;
            }
        }
    }

    public static class RuntimePanelUtils
    {
        // Screen pixels (origin bottom left) to panel units (origin top left), at scale 1.
        public static Vector2 ScreenToPanel(IPanel panel, Vector2 screenPosition) => new Vector2(screenPosition.x, Panel.Height - screenPosition.y);
    }

    // Vector drawing: keeps its settings and draws nothing.
    public class Painter2D : IDisposable
    {
        public float lineWidth { get; set; } = 1f;
        public Color strokeColor { get; set; } = Color.black;
        public void BeginPath() { }
        public void MoveTo(Vector2 pos) { }
        public void LineTo(Vector2 pos) { }
        public void Stroke() { }
        public void Dispose() { }
    }

    public class MeshGenerationContext
    {
        public Painter2D painter2D { get; } = new Painter2D();
    }
}
