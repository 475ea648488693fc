// Stand-in for UnityEngine.UIElements.VisualElement (UnityEngine.UIElementsModule): a real element tree with
// names, classes, inline style, queries, event callbacks with bubbling, pointer capture and a scheduler.
// No layout engine: a box comes from the style's left/top/width/height; unsized elements stretch across
// a column parent and stack (column by default, row when flexDirection is Row), one with nothing in its flow is 100x20.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UIElements
{
    public class VisualElement : IEventHandler
    {
        internal const float LeafHeight = 20f;
        internal const float LeafWidth = 100f;
        private static readonly Dictionary<int, VisualElement> s_captures = new();

        internal readonly List<VisualElement> _children = new();
        private readonly List<string> _classes = new();
        private readonly InlineStyle _style = new();
        private Dictionary<Type, List<(Delegate Callback, Action<EventBase> Invoke)>> _callbacks;
        private ResolvedStyle _resolved;
        private VisualElementStyleSheetSet _styleSheets;
        private bool _enabledSelf = true;
        internal Rect _layout;
        private Rect _world;
        internal Rect _reportedGeometry;
        internal Panel _ownerPanel;     // set on a panel's visualTree only
        internal UIDocument _document;  // set on a document's root only

        public string name { get; set; }
        public object userData { get; set; }
        public string tooltip { get; set; }
        public bool focusable { get; set; }
        public PickingMode pickingMode { get; set; }
        public IStyle style => _style;
        public IResolvedStyle resolvedStyle => _resolved ??= new ResolvedStyle(this);
        public VisualElementStyleSheetSet styleSheets => _styleSheets ??= new VisualElementStyleSheetSet();
        public Action<MeshGenerationContext> generateVisualContent { get; set; }
        public IVisualElementScheduler schedule => new ScheduledItem.Scheduler(this);
        public VisualElement parent { get; private set; }
        public virtual VisualElement contentContainer => this;
        public Hierarchy hierarchy => new Hierarchy(this);

        public IPanel panel => Top._ownerPanel;

        internal VisualElement Top
        {
            get
            {
                var top = this;
                while (top.parent != null)
                {
                    top = top.parent;
                }

                return top;
            }
        }

        public bool enabledInHierarchy => _enabledSelf && (parent == null || parent.enabledInHierarchy);

        public void SetEnabled(bool value)
        {
            _enabledSelf = value;
            EnableInClassList("unity-disabled", !value);
        }

        /// <summary>
        /// Does nothing in this stub; in Unity it flags the element so its visual content is
        /// regenerated on the next repaint.
        /// </summary>
        public void MarkDirtyRepaint() { }

        // ---- children (through contentContainer, like Unity) ----
        public IEnumerable<VisualElement> Children() => contentContainer._children;
        public void Add(VisualElement child) => contentContainer.hierarchy.Add(child);
        public void Insert(int index, VisualElement child) => contentContainer.hierarchy.Insert(index, child);
        public void Remove(VisualElement child) => contentContainer.hierarchy.Remove(child);
        public void Clear() => contentContainer.hierarchy.Clear();
        public void RemoveFromHierarchy() => parent?.hierarchy.Remove(this);

        public void BringToFront()
        {
            if (parent != null)
            {
                parent._children.Remove(this);
                parent._children.Add(this);
            }
        }

        public readonly struct Hierarchy
        {
            private readonly VisualElement _owner;
            internal Hierarchy(VisualElement owner) => _owner = owner;
            public void Add(VisualElement child) => Insert(_owner._children.Count, child);

            public void Insert(int index, VisualElement child)
            {
                if (child == null)
                {
                    throw new ArgumentException("Cannot insert null element");
                }

                child.RemoveFromHierarchy();
                _owner._children.Insert(Math.Clamp(index, 0, _owner._children.Count), child);
                child.parent = _owner;
            }

            public void Remove(VisualElement child)
            {
                if (child == null || child.parent != _owner)
                {
                    throw new ArgumentException("This VisualElement is not my child");
                }

                _owner._children.Remove(child);
                child.parent = null;
            }

            public void Clear()
            {
                foreach (var child in _owner._children)
                {
                    child.parent = null;
                }

                _owner._children.Clear();
            }
        }

        // ---- classes ----
        public void AddToClassList(string className)
        {
            if (!string.IsNullOrEmpty(className) && !_classes.Contains(className))
            {
                _classes.Add(className);
            }
        }

        public void RemoveFromClassList(string className) => _classes.Remove(className);

        public void EnableInClassList(string className, bool enable)
        {
            if (enable)
            {
                AddToClassList(className);
            }
            else
            {
                RemoveFromClassList(className);
            }
        }

        // ---- queries: this element and its descendants, depth first ----
        public UQueryBuilder<T> Query<T>(string name = null, params string[] classes) where T : VisualElement => new UQueryBuilder<T>(this, name, classes);
        public T Q<T>(string name = null, params string[] classes) where T : VisualElement => Query<T>(name, classes).First();

        internal void Collect<T>(List<T> into, string name, string[] classes) where T : VisualElement
        {
            if (this is T match && (name == null || this.name == name) && (classes == null || classes.All(c => c == null || _classes.Contains(c))))
            {
                into.Add(match);
            }

            foreach (var child in _children)
            {
                child.Collect(into, name, classes);
            }
        }

        // ---- events ----
        public void RegisterCallback<TEventType>(EventCallback<TEventType> callback) where TEventType : EventBase<TEventType>, new()
        {
            _callbacks ??= new();
            if (!_callbacks.TryGetValue(typeof(TEventType), out var list))
            {
                _callbacks[typeof(TEventType)] = list = new();
            }

            if (!list.Exists(c => Equals(c.Callback, callback)))
            {
                list.Add((callback, e => callback((TEventType)e)));
            }
        }

        public void UnregisterCallback<TEventType>(EventCallback<TEventType> callback) where TEventType : EventBase<TEventType>, new()
        {
            if (_callbacks != null && _callbacks.TryGetValue(typeof(TEventType), out var list))
            {
                list.RemoveAll(c => Equals(c.Callback, callback));
            }
        }

        internal bool HasCallbacks(Type eventType) => _callbacks != null && _callbacks.TryGetValue(eventType, out var list) && list.Count > 0;

        // Dispatches to this element, then its ancestors while the event bubbles; nothing happens off a panel.
        public void SendEvent(EventBase evt)
        {
            // Callbacks run at once, on the target and then on each ancestor while the event
            // bubbles. Unity also has a trickle-down phase that runs ancestors' trickle-down
            // callbacks first. This stub has no such phase.
            if (evt == null || panel == null)
            {
                return;
            }

            evt.target = this;
            for (var element = this; element != null && !evt.isPropagationStopped; element = evt.bubbles ? element.parent : null)
            {
                evt.currentTarget = element;
                element.Invoke(evt);
            }

            evt.currentTarget = null;
        }

        private void Invoke(EventBase evt)
        {
            if (_callbacks == null || !_callbacks.TryGetValue(evt.GetType(), out var list))
            {
                return;
            }

            foreach (var (_, invoke) in list.ToArray())
            {
                try
                {
                    invoke(evt);
                }
                catch (Exception e)
                {
                    Debug.LogError(e.ToString());
                }

                if (evt.isImmediatePropagationStopped)
                {
                    break;
                }
            }
        }

        public void CapturePointer(int pointerId) => s_captures[pointerId] = this;
        public bool HasPointerCapture(int pointerId) => s_captures.TryGetValue(pointerId, out var e) && e == this;

        public void ReleasePointer(int pointerId)
        {
            if (HasPointerCapture(pointerId))
            {
                s_captures.Remove(pointerId);
            }
        }

        // ---- layout ----
        public Rect layout
        {
            get
            {
                // Every read lays out the whole tree again. Unity's layout instead returns the
                // rect from the panel's last layout pass.
                LayoutTree();
                return _layout;
            }
        }

        public Rect worldBound
        {
            get
            {
                LayoutTree();
                return _world;
            }
        }

        /// <summary>
        /// Uses the full layout size. Unity's contentRect subtracts padding and border.
        /// </summary>
        public Rect contentRect => new Rect(0f, 0f, layout.width, layout.height);

        private void LayoutTree()
        {
            var top = Top;
            if (top._ownerPanel != null)
            {
                top._ownerPanel.Layout();
            }
            else
            {
                // An element on no panel is still laid out against the default panel size. In
                // Unity such an element has no computed layout and reports NaN.
                top.Arrange(Vector2.zero, 0f, 0f, Panel.Width, Panel.Height, false);
            }
        }

        // Places this element at (x, y) in its parent (flow position) and returns the size it takes.
        internal Vector2 Arrange(Vector2 parentOrigin, float x, float y, float parentWidth, float parentHeight, bool inRow)
        {
            var s = _style;
            var width = s.width.Px(parentWidth);
            var height = s.height.Px(parentHeight);
            if (s.position == Position.Absolute)
            {
                x = 0f;
                y = 0f;
            }

            x += s.left.Px(parentWidth, 0f);
            y += s.top.Px(parentHeight, 0f);
            if (_document != null)
            {
                width = float.IsNaN(width) ? parentWidth : width;
                height = float.IsNaN(height) ? parentHeight : height;
            }
            else if (float.IsNaN(width) && !inRow && s.position != Position.Absolute)
            {
                width = parentWidth;
            }

            var origin = parentOrigin + new Vector2(x, y);
            // RowReverse flows like Row, and ColumnReverse like Column, with children in forward
            // order. Unity lays them out in reverse order.
            var row = s.flexDirection == FlexDirection.Row || s.flexDirection == FlexDirection.RowReverse;
            float flowX = 0f, flowY = 0f, crossMax = 0f;
            var flowing = 0;
            foreach (var child in _children)
            {
                if (child._style.display == DisplayStyle.None)
                {
                    child.Collapse(origin);
                    continue;
                }

                var size = child.Arrange(origin, row ? flowX : 0f, row ? 0f : flowY,
                    float.IsNaN(width) ? parentWidth : width, float.IsNaN(height) ? parentHeight : height, row);
                if (child._style.position == Position.Absolute)
                {
                    continue;
                }

                flowing++;
                if (row)
                {
                    flowX += size.x;
                    crossMax = Math.Max(crossMax, size.y);
                }
                else
                {
                    flowY += size.y;
                    crossMax = Math.Max(crossMax, size.x);
                }
            }

            if (float.IsNaN(width))
            {
                width = flowing == 0 ? LeafWidth : row ? flowX : crossMax;
            }

            if (float.IsNaN(height))
            {
                height = flowing == 0 ? LeafHeight : row ? crossMax : flowY;
            }

            _layout = new Rect(x, y, width, height);
            _world = new Rect(origin.x, origin.y, width, height);
            return new Vector2(width, height);
        }

        private void Collapse(Vector2 origin)
        {
            _layout = new Rect(0f, 0f, 0f, 0f);
            _world = new Rect(origin.x, origin.y, 0f, 0f);
            foreach (var child in _children)
            {
                child.Collapse(origin);
            }
        }

        // ---- stand-in only: what the host and tests drive ----

        // A click as a pointer would make it: a ClickEvent at the element's centre, bubbling. A Button invokes
        // clicked and a Toggle flips its value from that event. Disabled elements get nothing.
        public void SimulateClick()
        {
            if (!enabledInHierarchy)
            {
                return;
            }

            using var evt = ClickEvent.GetPooled();
            Fill(evt, this, worldBound.center, 0);
            SendEvent(evt);
        }

        // Pointer events at a panel position: sent to the element that captured the pointer, else to this one
        // (the element under the pointer), bubbling up from there.
        public void SendPointerDown(Vector2 position, int button = 0) => SendPointer(PointerDownEvent.GetPooled(), position, button);
        public void SendPointerMove(Vector2 position) => SendPointer(PointerMoveEvent.GetPooled(), position, -1);
        public void SendPointerUp(Vector2 position, int button = 0) => SendPointer(PointerUpEvent.GetPooled(), position, button);

        private void SendPointer<T>(T evt, Vector2 position, int button) where T : PointerEventBase<T>, new()
        {
            Panel.Default.Layout();
            var target = s_captures.TryGetValue(PointerId.mousePointerId, out var captured) && captured.panel != null ? captured : this;
            Fill(evt, target, position, button);
            target.SendEvent(evt);
            evt.Dispose();
        }

        private static void Fill(IPointerEventFill evt, VisualElement target, Vector2 position, int button)
        {
            evt.Set(PointerId.mousePointerId, position, position - target.worldBound.position, button);
        }
    }

    public struct UQueryBuilder<T> where T : VisualElement
    {
        private readonly VisualElement _root;
        private readonly string _name;
        private readonly string[] _classes;

        internal UQueryBuilder(VisualElement root, string name, string[] classes)
        {
            _root = root;
            _name = name;
            _classes = classes;
        }

        public List<T> ToList()
        {
            var list = new List<T>();
            _root?.Collect(list, _name, _classes);
            return list;
        }

        public T First() => ToList().FirstOrDefault();
    }

    public static class PointerId
    {
        public const int mousePointerId = 0;
    }
}
