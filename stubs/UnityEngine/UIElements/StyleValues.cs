// Stand-in for UnityEngine.UIElements style values (UnityEngine.UIElementsModule): keywords, lengths,
// the Style* wrappers, IStyle (inline style) and IResolvedStyle.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    // Null comes first so that an unset inline value (the default) reads as StyleKeyword.Null, as in Unity.
    public enum StyleKeyword { Null, Undefined, Auto }
    public enum DisplayStyle { Flex, None }
    public enum Visibility { Visible, Hidden }
    public enum Position { Relative, Absolute }
    public enum Align { Auto, FlexStart, Center }
    public enum FlexDirection { Column, ColumnReverse, Row, RowReverse }
    public enum PickingMode { Position, Ignore }
    public enum LengthUnit { Pixel, Percent }

    public struct Length
    {
        public float value;
        public LengthUnit unit;

        public Length(float value) : this(value, LengthUnit.Pixel) { }

        public Length(float value, LengthUnit unit)
        {
            this.value = value;
            this.unit = unit;
        }

        public static Length Percent(float value) => new Length(value, LengthUnit.Percent);
        internal float Resolve(float parentSize) => unit == LengthUnit.Percent ? parentSize * value / 100f : value;
        public override string ToString() => unit == LengthUnit.Percent ? $"{value}%" : $"{value}px";
    }

    public struct StyleLength
    {
        public Length value;
        public StyleKeyword keyword;

        public StyleLength(float v) : this(new Length(v)) { }

        public StyleLength(Length v)
        {
            value = v;
            keyword = StyleKeyword.Undefined;
        }

        public StyleLength(StyleKeyword keyword)
        {
            value = default;
            this.keyword = keyword;
        }

        public static implicit operator StyleLength(Length v) => new StyleLength(v);
        public static implicit operator StyleLength(StyleKeyword k) => new StyleLength(k);

        // The pixel size against a parent size, or fallback when no length is set.
        internal float Px(float parentSize, float fallback = float.NaN) => keyword == StyleKeyword.Undefined ? value.Resolve(parentSize) : fallback;
    }

    public struct StyleFloat
    {
        public float value;
        public StyleKeyword keyword;

        public StyleFloat(float v)
        {
            value = v;
            keyword = StyleKeyword.Undefined;
        }

        /// <summary>
        /// StyleFloat has no StyleKeyword constructor or conversion here, so an inline float cannot
        /// be reset to a keyword such as StyleKeyword.Null, unlike Unity, whose StyleFloat converts
        /// from StyleKeyword.
        /// </summary>
        public static implicit operator StyleFloat(float v) => new StyleFloat(v);
    }

    public struct StyleColor
    {
        public Color value;
        public StyleKeyword keyword;

        public StyleColor(Color v)
        {
            value = v;
            keyword = StyleKeyword.Undefined;
        }

        public StyleColor(StyleKeyword keyword)
        {
            value = default;
            this.keyword = keyword;
        }

        public static implicit operator StyleColor(Color v) => new StyleColor(v);
        public static implicit operator StyleColor(StyleKeyword k) => new StyleColor(k);
    }

    public struct StyleEnum<T> : IEquatable<StyleEnum<T>> where T : struct, IConvertible
    {
        public T value;
        public StyleKeyword keyword;

        public StyleEnum(T v)
        {
            value = v;
            keyword = StyleKeyword.Undefined;
        }

        /// <summary>
        /// No StyleKeyword constructor or conversion exists here, so assigning StyleKeyword.Null to
        /// an enum style does not compile, unlike Unity's StyleEnum, which accepts keywords.
        /// </summary>
        public static implicit operator StyleEnum<T>(T v) => new StyleEnum<T>(v);
        public static bool operator ==(StyleEnum<T> a, StyleEnum<T> b) => a.Equals(b);
        public static bool operator !=(StyleEnum<T> a, StyleEnum<T> b) => !a.Equals(b);

        public bool Equals(StyleEnum<T> other) =>
            keyword == other.keyword && (keyword != StyleKeyword.Undefined || EqualityComparer<T>.Default.Equals(value, other.value));

        public override bool Equals(object obj) => obj is StyleEnum<T> other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(keyword, value);
        public override string ToString() => keyword == StyleKeyword.Undefined ? value.ToString() : keyword.ToString();

        internal T Or(T fallback) => keyword == StyleKeyword.Undefined ? value : fallback;
    }

    public struct Background
    {
        public Texture2D texture;
        public Sprite sprite;
        public static Background FromTexture2D(Texture2D t) => new Background { texture = t };
        public static Background FromSprite(Sprite s) => new Background { sprite = s };
    }

    public struct StyleBackground
    {
        public Background value;
        public StyleKeyword keyword;

        public StyleBackground(Background v)
        {
            value = v;
            keyword = StyleKeyword.Undefined;
        }

        /// <summary>
        /// StyleBackground cannot be built from a StyleKeyword here, unlike Unity's, which accepts
        /// one to clear or reset the inline background.
        /// </summary>
        public StyleBackground(Texture2D v) : this(Background.FromTexture2D(v)) { }
        public StyleBackground(Sprite v) : this(Background.FromSprite(v)) { }
    }

    public interface IStyle
    {
        StyleEnum<DisplayStyle> display { get; set; }
        StyleEnum<Visibility> visibility { get; set; }
        StyleEnum<Position> position { get; set; }
        StyleEnum<FlexDirection> flexDirection { get; set; }
        StyleEnum<Align> alignSelf { get; set; }
        StyleFloat opacity { get; set; }
        StyleFloat flexGrow { get; set; }
        StyleFloat flexShrink { get; set; }
        StyleLength width { get; set; }
        StyleLength height { get; set; }
        StyleLength left { get; set; }
        StyleLength top { get; set; }
        StyleLength marginLeft { get; set; }
        StyleLength marginRight { get; set; }
        StyleLength marginTop { get; set; }
        StyleLength marginBottom { get; set; }
        StyleBackground backgroundImage { get; set; }
        StyleColor backgroundColor { get; set; }
        StyleColor unityBackgroundImageTintColor { get; set; }
    }

    internal sealed class InlineStyle : IStyle
    {
        public StyleEnum<DisplayStyle> display { get; set; }
        public StyleEnum<Visibility> visibility { get; set; }
        public StyleEnum<Position> position { get; set; }
        public StyleEnum<FlexDirection> flexDirection { get; set; }
        public StyleEnum<Align> alignSelf { get; set; }
        public StyleFloat opacity { get; set; }
        public StyleFloat flexGrow { get; set; }
        public StyleFloat flexShrink { get; set; }
        public StyleLength width { get; set; }
        public StyleLength height { get; set; }
        public StyleLength left { get; set; }
        public StyleLength top { get; set; }
        public StyleLength marginLeft { get; set; }
        public StyleLength marginRight { get; set; }
        public StyleLength marginTop { get; set; }
        public StyleLength marginBottom { get; set; }
        public StyleBackground backgroundImage { get; set; }
        public StyleColor backgroundColor { get; set; }
        public StyleColor unityBackgroundImageTintColor { get; set; }
    }

    public interface IResolvedStyle
    {
        DisplayStyle display { get; }
        Visibility visibility { get; }
        float width { get; }
        float height { get; }
    }

    // Values come from the inline style (no style sheets); sizes from the element's layout box.
    internal sealed class ResolvedStyle : IResolvedStyle
    {
        private readonly VisualElement _owner;
        internal ResolvedStyle(VisualElement owner) => _owner = owner;
        private IStyle Style => _owner.style;
        public DisplayStyle display => Style.display.Or(DisplayStyle.Flex);
        public Visibility visibility => Style.visibility.Or(Visibility.Visible);
        public float width => _owner.layout.width;
        public float height => _owner.layout.height;
    }
}
