// Stand-in for the UnityEngine.UIElements controls (UnityEngine.UIElementsModule): TextElement, Label,
// Button, BaseField/Toggle, ProgressBar, ScrollView, Image, TemplateContainer, value-change callbacks.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public class TextElement : VisualElement
    {
        public virtual string text { get; set; } = string.Empty;
    }

    public class Label : TextElement
    {
        public Label() : this(string.Empty) { }

        public Label(string text)
        {
            AddToClassList("unity-label");
            this.text = text;
        }
    }

    public class Button : TextElement
    {
        public event Action clicked;

        public Button() : this(null) { }

        // clicked fires from a ClickEvent reaching the button (its own or bubbling from a child).
        public Button(Action clickEvent)
        {
            AddToClassList("unity-button");
            focusable = true;
            clicked += clickEvent;
            RegisterCallback<ClickEvent>(_ => clicked?.Invoke());
        }
    }

    public interface INotifyValueChanged<T>
    {
        T value { get; set; }
        void SetValueWithoutNotify(T newValue);
    }

    public static class INotifyValueChangedExtensions
    {
        public static bool RegisterValueChangedCallback<T>(this INotifyValueChanged<T> control, EventCallback<ChangeEvent<T>> callback)
        {
            if (control is not VisualElement element)
            {
                return false;
            }

            element.RegisterCallback(callback);
            return true;
        }
    }

    public abstract class BaseField<TValueType> : VisualElement, INotifyValueChanged<TValueType>
    {
        private TValueType _value;

        /// <summary>
        /// label is only stored: no Label child is made or updated, unlike Unity's BaseField, which
        /// shows this text in its labelElement.
        /// </summary>
        public string label { get; set; }

        // A change sends ChangeEvent<TValueType> from the field (when it is on a panel).
        public virtual TValueType value
        {
            get => _value;
            set
            {
                if (EqualityComparer<TValueType>.Default.Equals(_value, value))
                {
                    return;
                }

                var previous = _value;
                // _value is written directly rather than through SetValueWithoutNotify, so an
                // override of that method is skipped on this path, unlike Unity's BaseField, whose
                // value setter calls SetValueWithoutNotify.
                _value = value;
                using var evt = ChangeEvent<TValueType>.GetPooled(previous, value);
                SendEvent(evt);
            }
        }

        public virtual void SetValueWithoutNotify(TValueType newValue) => _value = newValue;
    }

    public class Toggle : BaseField<bool>
    {
        public Toggle() : this(null) { }

        public Toggle(string label)
        {
            AddToClassList("unity-toggle");
            this.label = label;
            focusable = true;
            RegisterCallback<ClickEvent>(_ => value = !value);
        }

        /// <summary>
        /// text is only stored and nothing shows it, unlike Unity's Toggle, which displays it in a
        /// Label beside the checkmark.
        /// </summary>
        public string text { get; set; }
    }

    public class ProgressBar : VisualElement
    {
        private readonly VisualElement _progress;
        private readonly Label _title;
        private float _value;
        private float _lowValue;
        private float _highValue = 100f;

        // Same inner parts as Unity's: a background holding the fill ("unity-progress-bar__progress") and the title.
        public ProgressBar()
        {
            AddToClassList("unity-progress-bar");
            var background = new VisualElement();
            background.AddToClassList("unity-progress-bar__background");
            _progress = new VisualElement();
            _progress.AddToClassList("unity-progress-bar__progress");
            _title = new Label();
            _title.AddToClassList("unity-progress-bar__title");
            background.Add(_progress);
            background.Add(_title);
            hierarchy.Add(background);
            Refresh();
        }

        public float value
        {
            get => _value;
            set
            {
                _value = value;
                Refresh();
            }
        }

        public float lowValue
        {
            get => _lowValue;
            set
            {
                _lowValue = value;
                Refresh();
            }
        }

        public float highValue
        {
            get => _highValue;
            set
            {
                _highValue = value;
                Refresh();
            }
        }

        public string title
        {
            get => _title.text;
            set => _title.text = value;
        }

        private void Refresh()
        {
            var range = _highValue - _lowValue;
            var share = range == 0f ? 0f : Mathf.Clamp01((_value - _lowValue) / range);
            _progress.style.width = Length.Percent(share * 100f);
        }
    }

    public enum ScrollViewMode { Vertical, Horizontal }

    public class ScrollView : VisualElement
    {
        private readonly VisualElement _content;

        public ScrollView() : this(ScrollViewMode.Vertical) { }

        public ScrollView(ScrollViewMode scrollViewMode)
        {
            mode = scrollViewMode;
            AddToClassList("unity-scroll-view");
            contentViewport = new VisualElement { name = "unity-content-viewport" };
            _content = new VisualElement { name = "unity-content-container" };
            if (scrollViewMode == ScrollViewMode.Horizontal)
            {
                _content.style.flexDirection = FlexDirection.Row;
            }

            hierarchy.Add(contentViewport);
            contentViewport.hierarchy.Add(_content);
        }

        public ScrollViewMode mode { get; set; }
        public VisualElement contentViewport { get; }
        public override VisualElement contentContainer => _content ?? this;
    }

    public class Image : VisualElement
    {
        public Image() => AddToClassList("unity-image");
        public Texture image { get; set; }
        public ScaleMode scaleMode { get; set; }
    }

    public class TemplateContainer : VisualElement
    {
        public TemplateContainer(string templateId) => this.templateId = templateId;
        public string templateId { get; }
    }
}

namespace UnityEngine
{
    // UnityEngine.ScaleMode (how Image draws its texture); kept here as only Image uses it.
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }
}
