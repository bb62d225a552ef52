// Stand-in for UnityEngine.UIElements style values: Length, Style* wrappers with their implicit conversions, IStyle and IResolvedStyle.
namespace UnityEngine.UIElements;

/// <summary>
/// Defines the style value types behind inline styles. Each Style* wrapper pairs a value with a
/// StyleKeyword, where Undefined marks the value as set, and implicit conversions let a plain value
/// or a keyword be assigned directly. InlineStyle starts every property at StyleKeyword.Null.
/// ResolvedStyle reads an element's inline style and otherwise falls back to a fixed default, or
/// for visibility, fontSize and color, to the parent's resolved value.
/// </summary>
public enum StyleKeyword { Undefined = 0, Null = 1, Auto = 2, None = 3, Initial = 4 }
public enum LengthUnit { Pixel = 0, Percent = 1 }
public enum DisplayStyle { Flex = 0, None = 1 }
public enum Visibility { Visible = 0, Hidden = 1 }
public enum Justify { FlexStart = 0, Center = 1, FlexEnd = 2, SpaceBetween = 3, SpaceAround = 4, SpaceEvenly = 5 }
public enum Align { Auto = 0, FlexStart = 1, Center = 2, FlexEnd = 3, Stretch = 4 }
public enum FlexDirection { Column = 0, ColumnReverse = 1, Row = 2, RowReverse = 3 }
public enum Position { Relative = 0, Absolute = 1 }
public enum Overflow { Visible = 0, Hidden = 1 }
public enum WhiteSpace { Normal = 0, NoWrap = 1 }
public enum Wrap { NoWrap = 0, Wrap = 1, WrapReverse = 2 }

public struct Length : IEquatable<Length> {
    public float value;
    public LengthUnit unit;
    public Length(float value) : this(value, LengthUnit.Pixel) { }
    public Length(float value, LengthUnit unit) { this.value = value; this.unit = unit; }
    public static Length Percent(float value) => new(value, LengthUnit.Percent);
    public static implicit operator Length(float value) => new(value);
    public static bool operator ==(Length a, Length b) => a.Equals(b);
    public static bool operator !=(Length a, Length b) => !a.Equals(b);
    public bool Equals(Length other) => value == other.value && unit == other.unit;
    public override bool Equals(object obj) => obj is Length l && Equals(l);
    public override int GetHashCode() => HashCode.Combine(value, unit);
    public override string ToString() => unit == LengthUnit.Percent ? $"{value}%" : $"{value}px";
}

public struct StyleLength : IEquatable<StyleLength> {
    public Length value;
    public StyleKeyword keyword;
    public StyleLength(float v) : this(new Length(v)) { }
    public StyleLength(Length v) { value = v; keyword = StyleKeyword.Undefined; }
    public StyleLength(StyleKeyword keyword) { value = default; this.keyword = keyword; }
    public static implicit operator StyleLength(float v) => new(v);
    public static implicit operator StyleLength(Length v) => new(v);
    public static implicit operator StyleLength(StyleKeyword keyword) => new(keyword);
    public static bool operator ==(StyleLength a, StyleLength b) => a.Equals(b);
    public static bool operator !=(StyleLength a, StyleLength b) => !a.Equals(b);
    public bool Equals(StyleLength other) => keyword == other.keyword && value == other.value;
    public override bool Equals(object obj) => obj is StyleLength s && Equals(s);
    public override int GetHashCode() => HashCode.Combine(value, keyword);
    public override string ToString() => keyword == StyleKeyword.Undefined ? value.ToString() : keyword.ToString();
}

public struct StyleFloat : IEquatable<StyleFloat> {
    public float value;
    public StyleKeyword keyword;
    public StyleFloat(float v) { value = v; keyword = StyleKeyword.Undefined; }
    public StyleFloat(StyleKeyword keyword) { value = 0; this.keyword = keyword; }
    public static implicit operator StyleFloat(float v) => new(v);
    public static implicit operator StyleFloat(StyleKeyword keyword) => new(keyword);
    public static bool operator ==(StyleFloat a, StyleFloat b) => a.Equals(b);
    public static bool operator !=(StyleFloat a, StyleFloat b) => !a.Equals(b);
    public bool Equals(StyleFloat other) => keyword == other.keyword && value == other.value;
    public override bool Equals(object obj) => obj is StyleFloat s && Equals(s);
    public override int GetHashCode() => HashCode.Combine(value, keyword);
    public override string ToString() => keyword == StyleKeyword.Undefined ? value.ToString() : keyword.ToString();
}

/// <summary>
/// Unlike Unity's StyleInt, this stub has no == operator or Equals(StyleInt) overload, so comparing
/// two values needs object.Equals.
/// </summary>
public struct StyleInt {
    public int value;
    public StyleKeyword keyword;
    public StyleInt(int v) { value = v; keyword = StyleKeyword.Undefined; }
    public StyleInt(StyleKeyword keyword) { value = 0; this.keyword = keyword; }
    public static implicit operator StyleInt(int v) => new(v);
    public static implicit operator StyleInt(StyleKeyword keyword) => new(keyword);
}

public struct StyleColor : IEquatable<StyleColor> {
    public Color value;
    public StyleKeyword keyword;
    public StyleColor(Color v) { value = v; keyword = StyleKeyword.Undefined; }
    public StyleColor(StyleKeyword keyword) { value = Color.clear; this.keyword = keyword; }
    public static implicit operator StyleColor(Color v) => new(v);
    public static implicit operator StyleColor(StyleKeyword keyword) => new(keyword);
    public static bool operator ==(StyleColor a, StyleColor b) => a.Equals(b);
    public static bool operator !=(StyleColor a, StyleColor b) => !a.Equals(b);
    public bool Equals(StyleColor other) => keyword == other.keyword && value == other.value;
    public override bool Equals(object obj) => obj is StyleColor s && Equals(s);
    public override int GetHashCode() => HashCode.Combine(value, keyword);
    public override string ToString() => keyword == StyleKeyword.Undefined ? value.ToString() : keyword.ToString();
}

public struct StyleEnum<T> : IEquatable<StyleEnum<T>> where T : struct, IConvertible {
    public T value;
    public StyleKeyword keyword;
    public StyleEnum(T v) { value = v; keyword = StyleKeyword.Undefined; }
    public StyleEnum(StyleKeyword keyword) { value = default; this.keyword = keyword; }
    public static implicit operator StyleEnum<T>(T v) => new(v);
    public static implicit operator StyleEnum<T>(StyleKeyword keyword) => new(keyword);
    public static bool operator ==(StyleEnum<T> a, StyleEnum<T> b) => a.Equals(b);
    public static bool operator !=(StyleEnum<T> a, StyleEnum<T> b) => !a.Equals(b);
    public bool Equals(StyleEnum<T> other) => keyword == other.keyword && EqualityComparer<T>.Default.Equals(value, other.value);
    public override bool Equals(object obj) => obj is StyleEnum<T> s && Equals(s);
    public override int GetHashCode() => HashCode.Combine(value, keyword);
    public override string ToString() => keyword == StyleKeyword.Undefined ? value.ToString() : keyword.ToString();
}

public struct Background {
    public Texture2D texture;
    public Sprite sprite;
    public static Background FromTexture2D(Texture2D t) => new() { texture = t };
    public static Background FromSprite(Sprite s) => new() { sprite = s };
}

public struct StyleBackground {
    public Background value;
    public StyleKeyword keyword;
    public StyleBackground(Texture2D v) : this(Background.FromTexture2D(v)) { }
    public StyleBackground(Sprite v) : this(Background.FromSprite(v)) { }
    public StyleBackground(Background v) { value = v; keyword = v.texture is null && v.sprite is null ? StyleKeyword.None : StyleKeyword.Undefined; }
    public StyleBackground(StyleKeyword keyword) { value = default; this.keyword = keyword; }
    public static implicit operator StyleBackground(Texture2D v) => new(v);
    public static implicit operator StyleBackground(Background v) => new(v);
    public static implicit operator StyleBackground(StyleKeyword keyword) => new(keyword);
}

public struct TransformOrigin {
    public Length x, y;
    public float z;
    public TransformOrigin(Length x, Length y, float z = 0f) { this.x = x; this.y = y; this.z = z; }
    public static TransformOrigin Initial() => new(Length.Percent(50), Length.Percent(50));
}

public struct StyleTransformOrigin {
    public TransformOrigin value;
    public StyleKeyword keyword;
    public StyleTransformOrigin(TransformOrigin v) { value = v; keyword = StyleKeyword.Undefined; }
    public StyleTransformOrigin(StyleKeyword keyword) { value = TransformOrigin.Initial(); this.keyword = keyword; }
    public static implicit operator StyleTransformOrigin(TransformOrigin v) => new(v);
    public static implicit operator StyleTransformOrigin(StyleKeyword keyword) => new(keyword);
}

public struct Scale {
    public Vector3 value;
    public Scale(Vector2 scale) { value = new Vector3(scale.x, scale.y, 1); }
    public Scale(Vector3 scale) { value = scale; }
    public static Scale None() => new(Vector3.one);
}

public struct StyleScale {
    public Scale value;
    public StyleKeyword keyword;
    public StyleScale(Scale v) { value = v; keyword = StyleKeyword.Undefined; }
    public StyleScale(Vector2 v) : this(new Scale(v)) { }
    public StyleScale(StyleKeyword keyword) { value = Scale.None(); this.keyword = keyword; }
    public static implicit operator StyleScale(Scale v) => new(v);
    public static implicit operator StyleScale(Vector2 v) => new(v);
    public static implicit operator StyleScale(StyleKeyword keyword) => new(keyword);
}

public struct Translate {
    public Length x, y;
    public float z;
    public Translate(Length x, Length y, float z = 0f) { this.x = x; this.y = y; this.z = z; }
    public static Translate None() => new(0, 0);
}

public struct StyleTranslate {
    public Translate value;
    public StyleKeyword keyword;
    public StyleTranslate(Translate v) { value = v; keyword = StyleKeyword.Undefined; }
    public StyleTranslate(StyleKeyword keyword) { value = Translate.None(); this.keyword = keyword; }
    public static implicit operator StyleTranslate(Translate v) => new(v);
    public static implicit operator StyleTranslate(Vector2 v) => new(new Translate(v.x, v.y));
    public static implicit operator StyleTranslate(StyleKeyword keyword) => new(keyword);
}

public struct Rotate {
    public float angle;
    public Rotate(float degrees) { angle = degrees; }
    public static Rotate None() => new(0);
}

public struct StyleRotate {
    public Rotate value;
    public StyleKeyword keyword;
    public StyleRotate(Rotate v) { value = v; keyword = StyleKeyword.Undefined; }
    public StyleRotate(StyleKeyword keyword) { value = Rotate.None(); this.keyword = keyword; }
    public static implicit operator StyleRotate(Rotate v) => new(v);
    public static implicit operator StyleRotate(StyleKeyword keyword) => new(keyword);
}

/// <summary>The inline style of an element; unset values hold StyleKeyword.Null as in Unity.</summary>
public interface IStyle {
    StyleEnum<Align> alignItems { get; set; }
    StyleEnum<Align> alignSelf { get; set; }
    StyleColor backgroundColor { get; set; }
    StyleBackground backgroundImage { get; set; }
    StyleColor borderBottomColor { get; set; }
    StyleColor borderLeftColor { get; set; }
    StyleColor borderRightColor { get; set; }
    StyleColor borderTopColor { get; set; }
    StyleLength borderBottomLeftRadius { get; set; }
    StyleLength borderBottomRightRadius { get; set; }
    StyleLength borderTopLeftRadius { get; set; }
    StyleLength borderTopRightRadius { get; set; }
    StyleFloat borderBottomWidth { get; set; }
    StyleFloat borderLeftWidth { get; set; }
    StyleFloat borderRightWidth { get; set; }
    StyleFloat borderTopWidth { get; set; }
    StyleLength bottom { get; set; }
    StyleColor color { get; set; }
    StyleEnum<DisplayStyle> display { get; set; }
    StyleEnum<FlexDirection> flexDirection { get; set; }
    StyleFloat flexGrow { get; set; }
    StyleFloat flexShrink { get; set; }
    StyleEnum<Wrap> flexWrap { get; set; }
    StyleLength fontSize { get; set; }
    StyleLength height { get; set; }
    StyleEnum<Justify> justifyContent { get; set; }
    StyleLength left { get; set; }
    StyleLength marginBottom { get; set; }
    StyleLength marginLeft { get; set; }
    StyleLength marginRight { get; set; }
    StyleLength marginTop { get; set; }
    StyleLength maxHeight { get; set; }
    StyleLength maxWidth { get; set; }
    StyleLength minHeight { get; set; }
    StyleLength minWidth { get; set; }
    StyleFloat opacity { get; set; }
    StyleEnum<Overflow> overflow { get; set; }
    StyleLength paddingBottom { get; set; }
    StyleLength paddingLeft { get; set; }
    StyleLength paddingRight { get; set; }
    StyleLength paddingTop { get; set; }
    StyleEnum<Position> position { get; set; }
    StyleLength right { get; set; }
    StyleRotate rotate { get; set; }
    StyleScale scale { get; set; }
    StyleLength top { get; set; }
    StyleTransformOrigin transformOrigin { get; set; }
    StyleTranslate translate { get; set; }
    StyleColor unityBackgroundImageTintColor { get; set; }
    StyleEnum<TextAnchor> unityTextAlign { get; set; }
    StyleEnum<Visibility> visibility { get; set; }
    StyleEnum<WhiteSpace> whiteSpace { get; set; }
    StyleLength width { get; set; }
}

internal sealed class InlineStyle : IStyle {
    private static readonly StyleKeyword N = StyleKeyword.Null;
    public StyleEnum<Align> alignItems { get; set; } = N;
    public StyleEnum<Align> alignSelf { get; set; } = N;
    public StyleColor backgroundColor { get; set; } = N;
    public StyleBackground backgroundImage { get; set; } = N;
    public StyleColor borderBottomColor { get; set; } = N;
    public StyleColor borderLeftColor { get; set; } = N;
    public StyleColor borderRightColor { get; set; } = N;
    public StyleColor borderTopColor { get; set; } = N;
    public StyleLength borderBottomLeftRadius { get; set; } = N;
    public StyleLength borderBottomRightRadius { get; set; } = N;
    public StyleLength borderTopLeftRadius { get; set; } = N;
    public StyleLength borderTopRightRadius { get; set; } = N;
    public StyleFloat borderBottomWidth { get; set; } = N;
    public StyleFloat borderLeftWidth { get; set; } = N;
    public StyleFloat borderRightWidth { get; set; } = N;
    public StyleFloat borderTopWidth { get; set; } = N;
    public StyleLength bottom { get; set; } = N;
    public StyleColor color { get; set; } = N;
    public StyleEnum<DisplayStyle> display { get; set; } = N;
    public StyleEnum<FlexDirection> flexDirection { get; set; } = N;
    public StyleFloat flexGrow { get; set; } = N;
    public StyleFloat flexShrink { get; set; } = N;
    public StyleEnum<Wrap> flexWrap { get; set; } = N;
    public StyleLength fontSize { get; set; } = N;
    public StyleLength height { get; set; } = N;
    public StyleEnum<Justify> justifyContent { get; set; } = N;
    public StyleLength left { get; set; } = N;
    public StyleLength marginBottom { get; set; } = N;
    public StyleLength marginLeft { get; set; } = N;
    public StyleLength marginRight { get; set; } = N;
    public StyleLength marginTop { get; set; } = N;
    public StyleLength maxHeight { get; set; } = N;
    public StyleLength maxWidth { get; set; } = N;
    public StyleLength minHeight { get; set; } = N;
    public StyleLength minWidth { get; set; } = N;
    public StyleFloat opacity { get; set; } = N;
    public StyleEnum<Overflow> overflow { get; set; } = N;
    public StyleLength paddingBottom { get; set; } = N;
    public StyleLength paddingLeft { get; set; } = N;
    public StyleLength paddingRight { get; set; } = N;
    public StyleLength paddingTop { get; set; } = N;
    public StyleEnum<Position> position { get; set; } = N;
    public StyleLength right { get; set; } = N;
    public StyleRotate rotate { get; set; } = N;
    public StyleScale scale { get; set; } = N;
    public StyleLength top { get; set; } = N;
    public StyleTransformOrigin transformOrigin { get; set; } = N;
    public StyleTranslate translate { get; set; } = N;
    public StyleColor unityBackgroundImageTintColor { get; set; } = N;
    public StyleEnum<TextAnchor> unityTextAlign { get; set; } = N;
    public StyleEnum<Visibility> visibility { get; set; } = N;
    public StyleEnum<WhiteSpace> whiteSpace { get; set; } = N;
    public StyleLength width { get; set; } = N;
}

/// <summary>The computed style: the inline value where set, else the UI Toolkit default (sizes unknown without layout are NaN).</summary>
public interface IResolvedStyle {
    DisplayStyle display { get; }
    Visibility visibility { get; }
    float opacity { get; }
    float width { get; }
    float height { get; }
    float left { get; }
    float top { get; }
    float fontSize { get; }
    float marginLeft { get; }
    float marginRight { get; }
    float marginTop { get; }
    float marginBottom { get; }
    float paddingLeft { get; }
    float paddingRight { get; }
    float paddingTop { get; }
    float paddingBottom { get; }
    Color color { get; }
    Color backgroundColor { get; }
    Scale scale { get; }
}

internal sealed class ResolvedStyle : IResolvedStyle {
    private readonly VisualElement Element;
    public ResolvedStyle(VisualElement element) => Element = element;
    private IStyle S => Element.style;

    /// <summary>
    /// Only a pixel length with keyword Undefined is used. A percent such as Length.Percent(50)
    /// gives the fallback instead, whereas Unity resolves percentages against the parent's layout.
    /// </summary>
    private static float Px(StyleLength l, float fallback) => l.keyword == StyleKeyword.Undefined && l.value.unit == LengthUnit.Pixel ? l.value.value : fallback;

    public DisplayStyle display => S.display.keyword == StyleKeyword.Undefined ? S.display.value : DisplayStyle.Flex;
    public Visibility visibility => S.visibility.keyword == StyleKeyword.Undefined ? S.visibility.value : Element.parent?.resolvedStyle.visibility ?? Visibility.Visible;
    public float opacity => S.opacity.keyword == StyleKeyword.Undefined ? S.opacity.value : 1f;
    public float width => Px(S.width, float.NaN);
    public float height => Px(S.height, float.NaN);
    public float left => Px(S.left, 0);
    public float top => Px(S.top, 0);
    public float fontSize => Px(S.fontSize, Element.parent?.resolvedStyle.fontSize ?? 12f);
    public float marginLeft => Px(S.marginLeft, 0);
    public float marginRight => Px(S.marginRight, 0);
    public float marginTop => Px(S.marginTop, 0);
    public float marginBottom => Px(S.marginBottom, 0);
    public float paddingLeft => Px(S.paddingLeft, 0);
    public float paddingRight => Px(S.paddingRight, 0);
    public float paddingTop => Px(S.paddingTop, 0);
    public float paddingBottom => Px(S.paddingBottom, 0);
    public Color color => S.color.keyword == StyleKeyword.Undefined ? S.color.value : Element.parent?.resolvedStyle.color ?? Color.black;
    public Color backgroundColor => S.backgroundColor.keyword == StyleKeyword.Undefined ? S.backgroundColor.value : Color.clear;
    public Scale scale => S.scale.keyword == StyleKeyword.Undefined ? S.scale.value : Scale.None();
}
