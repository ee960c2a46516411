// Stand-in for Unity's UI Toolkit: inline style values are kept as set; no style sheet is applied.
namespace UnityEngine.UIElements
{
    /// <summary>
    /// Each style struct holds either a value, with keyword Undefined, or a keyword, with a default
    /// value. Implicit conversions let a plain value or a keyword be assigned directly. InlineStyle
    /// stores whatever is set, and nothing resolves or inherits these values here.
    /// </summary>
    public enum StyleKeyword { Undefined, Null, Auto, None, Initial }

    public enum DisplayStyle { Flex, None }

    public enum Position { Relative, Absolute }

    public enum FlexDirection { Column, ColumnReverse, Row, RowReverse }

    public enum LengthUnit { Pixel, Percent }

    public struct Length
    {
        public Length(float value, LengthUnit unit = LengthUnit.Pixel)
        {
            this.value = value;
            this.unit = unit;
        }

        public float value { get; }
        public LengthUnit unit { get; }

        public static Length Percent(float value) => new Length(value, LengthUnit.Percent);

        public static implicit operator Length(float value) => new Length(value);
    }

    public struct Background
    {
        public Texture2D texture { get; set; }
        public RenderTexture renderTexture { get; set; }

        public static Background FromRenderTexture(RenderTexture t) => new Background { renderTexture = t };
    }

    // A value set with a keyword (Null, Auto, ...) holds the default value; Undefined means "set to value".
    public struct StyleLength
    {
        public StyleLength(Length v) => (value, keyword) = (v, StyleKeyword.Undefined);
        public StyleLength(float v) : this(new Length(v)) { }
        public StyleLength(StyleKeyword keyword) => (value, this.keyword) = (default, keyword);

        public Length value { get; }
        public StyleKeyword keyword { get; }

        public static implicit operator StyleLength(Length v) => new StyleLength(v);
        public static implicit operator StyleLength(float v) => new StyleLength(v);
        public static implicit operator StyleLength(StyleKeyword keyword) => new StyleLength(keyword);
    }

    public struct StyleFloat
    {
        public StyleFloat(float v) => (value, keyword) = (v, StyleKeyword.Undefined);
        public StyleFloat(StyleKeyword keyword) => (value, this.keyword) = (default, keyword);

        public float value { get; }
        public StyleKeyword keyword { get; }

        public static implicit operator StyleFloat(float v) => new StyleFloat(v);
        public static implicit operator StyleFloat(StyleKeyword keyword) => new StyleFloat(keyword);
    }

    public struct StyleColor
    {
        public StyleColor(Color v) => (value, keyword) = (v, StyleKeyword.Undefined);
        public StyleColor(StyleKeyword keyword) => (value, this.keyword) = (default, keyword);

        public Color value { get; }
        public StyleKeyword keyword { get; }

        public static implicit operator StyleColor(Color v) => new StyleColor(v);
        public static implicit operator StyleColor(StyleKeyword keyword) => new StyleColor(keyword);
    }

    public struct StyleBackground
    {
        public StyleBackground(Background v) => (value, keyword) = (v, StyleKeyword.Undefined);
        public StyleBackground(Texture2D v) : this(new Background { texture = v }) { }
        public StyleBackground(StyleKeyword keyword) => (value, this.keyword) = (default, keyword);

        public Background value { get; }
        public StyleKeyword keyword { get; }

        public static implicit operator StyleBackground(Background v) => new StyleBackground(v);
        public static implicit operator StyleBackground(Texture2D v) => new StyleBackground(v);
        public static implicit operator StyleBackground(StyleKeyword keyword) => new StyleBackground(keyword);
    }

    public struct StyleEnum<T> where T : struct, System.IConvertible
    {
        public StyleEnum(T v) => (value, keyword) = (v, StyleKeyword.Undefined);
        public StyleEnum(StyleKeyword keyword) => (value, this.keyword) = (default, keyword);

        public T value { get; }
        public StyleKeyword keyword { get; }

        public static implicit operator StyleEnum<T>(T v) => new StyleEnum<T>(v);
        public static implicit operator StyleEnum<T>(StyleKeyword keyword) => new StyleEnum<T>(keyword);
    }

    /// <summary>
    /// Declares only a subset of Unity's inline style properties, so code using any other property
    /// will not compile against this stub.
    /// </summary>
    public interface IStyle
    {
        StyleEnum<DisplayStyle> display { get; set; }
        StyleEnum<Position> position { get; set; }
        StyleEnum<FlexDirection> flexDirection { get; set; }
        StyleEnum<FontStyle> unityFontStyleAndWeight { get; set; }
        StyleLength left { get; set; }
        StyleLength top { get; set; }
        StyleLength right { get; set; }
        StyleLength bottom { get; set; }
        StyleLength width { get; set; }
        StyleLength height { get; set; }
        StyleLength flexBasis { get; set; }
        StyleFloat flexGrow { get; set; }
        StyleFloat opacity { get; set; }
        StyleColor backgroundColor { get; set; }
        StyleBackground backgroundImage { get; set; }
    }

    // Unset values read as StyleKeyword.Null.
    sealed class InlineStyle : IStyle
    {
        public StyleEnum<DisplayStyle> display { get; set; } = StyleKeyword.Null;
        public StyleEnum<Position> position { get; set; } = StyleKeyword.Null;
        public StyleEnum<FlexDirection> flexDirection { get; set; } = StyleKeyword.Null;
        public StyleEnum<FontStyle> unityFontStyleAndWeight { get; set; } = StyleKeyword.Null;
        public StyleLength left { get; set; } = StyleKeyword.Null;
        public StyleLength top { get; set; } = StyleKeyword.Null;
        public StyleLength right { get; set; } = StyleKeyword.Null;
        public StyleLength bottom { get; set; } = StyleKeyword.Null;
        public StyleLength width { get; set; } = StyleKeyword.Null;
        public StyleLength height { get; set; } = StyleKeyword.Null;
        public StyleLength flexBasis { get; set; } = StyleKeyword.Null;
        public StyleFloat flexGrow { get; set; } = StyleKeyword.Null;
        public StyleFloat opacity { get; set; } = StyleKeyword.Null;
        public StyleColor backgroundColor { get; set; } = StyleKeyword.Null;
        public StyleBackground backgroundImage { get; set; } = StyleKeyword.Null;
    }

    // What the element shows: the inline value, or the default when none is set.
    public interface IResolvedStyle
    {
        /// <summary>
        /// Exposes only display and backgroundImage in this stub, whereas Unity's resolved style
        /// covers every style property.
        /// </summary>
        DisplayStyle display { get; }
        Background backgroundImage { get; }
    }
}
