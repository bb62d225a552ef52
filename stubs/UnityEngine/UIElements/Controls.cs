// Stand-in for UnityEngine.UIElements' controls (Label, Button, fields, lists...), UIDocument, panel settings and UXML loading.
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace UnityEngine.UIElements;

public enum SelectionType { None = 0, Single = 1, Multiple = 2 }
public enum PanelScaleMode { ConstantPixelSize = 0, ConstantPhysicalSize = 1, ScaleWithScreenSize = 2 }

[AttributeUsage(AttributeTargets.Class)]
public sealed class UxmlElementAttribute : Attribute {
    public UxmlElementAttribute(string name = null) => this.name = name;
    public string name { get; }
}

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
public sealed class UxmlAttributeAttribute : Attribute {
    public UxmlAttributeAttribute(string name = null) => this.name = name;
    public string name { get; }
}

public class TextElement : VisualElement {
    private string Text = "";
    public virtual string text { get => Text; set => Text = value ?? ""; }
    public bool enableRichText { get; set; } = true;

    /// <summary>An estimate (no font engine): 0.55 em per character, 1.25 em per line, wrapped to the width when it is given.</summary>
    public Vector2 MeasureTextSize(string textToMeasure, float width, MeasureMode widthMode, float height, MeasureMode heightMode) {
        float em = resolvedStyle.fontSize, charWidth = 0.55f * em, lineHeight = 1.25f * em;
        var lines = Regex.Replace(textToMeasure ?? "", "<[^>]*>", "").Split('\n');
        float widest = lines.Max(l => l.Length) * charWidth;
        int lineCount = widthMode == MeasureMode.Undefined || width <= 0 || charWidth <= 0
            ? lines.Length
            : lines.Sum(l => Math.Max(1, (int)MathF.Ceiling(l.Length * charWidth / width)));
        float w = widthMode == MeasureMode.Exactly ? width : widthMode == MeasureMode.AtMost ? MathF.Min(widest, width) : widest;
        float h = lineCount * lineHeight;
        if (heightMode == MeasureMode.Exactly) h = height;
        else if (heightMode == MeasureMode.AtMost) h = MathF.Min(h, height);
        return new Vector2(w, h);
    }
}

public class Label : TextElement {
    public Label() : this("") { }
    public Label(string text) { this.text = text; AddToClassList("unity-label"); }
}

public class Button : TextElement {
    private Clickable Clickable;

    public Button() : this(null) { }

    public Button(Action clickEvent) {
        AddToClassList("unity-button");
        clickable = new Clickable(clickEvent);
    }

    public Clickable clickable {
        get => Clickable;
        set {
            if (Clickable != null) this.RemoveManipulator(Clickable);
            Clickable = value;
            if (Clickable != null) this.AddManipulator(Clickable);
        }
    }

    /// <summary>
    /// Adding a handler throws when clickable is null, whereas Unity's Button creates a new
    /// Clickable for the handler in that case.
    /// </summary>
    public event Action clicked {
        add => Clickable.clicked += value;
        remove => Clickable.clicked -= value;
    }
}

public interface INotifyValueChanged<T> {
    T value { get; set; }
    void SetValueWithoutNotify(T newValue);
}

public static class INotifyValueChangedExtensions {
    public static bool RegisterValueChangedCallback<T>(this INotifyValueChanged<T> control, EventCallback<ChangeEvent<T>> callback) {
        if (control is not VisualElement e) return false;
        e.RegisterCallback(callback);
        return true;
    }

    public static bool UnregisterValueChangedCallback<T>(this INotifyValueChanged<T> control, EventCallback<ChangeEvent<T>> callback) {
        if (control is not VisualElement e) return false;
        e.UnregisterCallback(callback);
        return true;
    }
}

public static class VisualElementExtensions {
    public static void AddManipulator(this VisualElement element, IManipulator manipulator) => manipulator.target = element;

    public static void RemoveManipulator(this VisualElement element, IManipulator manipulator) {
        if (manipulator.target == element) manipulator.target = null;
    }
}

/// <summary>A field with a value: setting <c>value</c> to a different value sends ChangeEvent; SetValueWithoutNotify does not.</summary>
public abstract class BaseField<TValueType> : VisualElement, INotifyValueChanged<TValueType> {
    protected TValueType rawValue;
    private Label LabelElement;

    protected BaseField(string label) { this.label = label; }

    public Label labelElement => LabelElement;

    public string label {
        get => LabelElement?.text;
        set {
            // A null label is ignored and an empty one keeps the label element, whereas Unity
            // removes the label element when the label is set to null or empty.
            if (value == null) return;
            if (LabelElement == null) AddLabel(LabelElement = new Label { name = "" });
            LabelElement.text = value;
        }
    }

    private void AddLabel(Label l) { l.AddToClassList("unity-base-field__label"); Insert(0, l); }

    public virtual TValueType value {
        get => rawValue;
        set {
            // A ChangeEvent is sent even when the field is in no panel, whereas Unity only sets
            // the value, without an event, in that case.
            if (EqualityComparer<TValueType>.Default.Equals(value, rawValue)) return;
            var previous = rawValue;
            SetValueWithoutNotify(value);
            using var evt = ChangeEvent<TValueType>.GetPooled(previous, rawValue);
            SendEvent(evt);
        }
    }

    public virtual void SetValueWithoutNotify(TValueType newValue) => rawValue = newValue;
}

public interface ITextSelection {
    bool selectAllOnFocus { get; set; }
    bool selectAllOnMouseUp { get; set; }
    int cursorIndex { get; set; }
    int selectIndex { get; set; }
    void SelectAll();
    void SelectNone();
    void SelectRange(int cursorIndex, int selectionIndex);
    bool HasSelection();
}

public class TextField : BaseField<string>, ITextSelection {
    public TextField() : this(null) { }
    public TextField(string label) : base(label) { rawValue = ""; AddToClassList("unity-text-field"); }

    public string text { get => value; set => this.value = value; }
    public bool multiline { get; set; }
    public bool isReadOnly { get; set; }
    public bool isPasswordField { get; set; }
    public int maxLength { get; set; } = -1;
    public ITextSelection textSelection => this;
    public bool selectAllOnFocus { get; set; } = true;
    public bool selectAllOnMouseUp { get; set; } = true;
    public int cursorIndex { get; set; }
    public int selectIndex { get; set; }

    public override void SetValueWithoutNotify(string newValue) {
        newValue ??= "";
        rawValue = maxLength >= 0 && newValue.Length > maxLength ? newValue[..maxLength] : newValue;
        cursorIndex = Math.Min(cursorIndex, rawValue.Length);
        selectIndex = Math.Min(selectIndex, rawValue.Length);
    }

    public void SelectAll() { selectIndex = 0; cursorIndex = value.Length; }
    public void SelectNone() => selectIndex = cursorIndex;
    public void SelectRange(int cursorIndex, int selectionIndex) { this.cursorIndex = cursorIndex; selectIndex = selectionIndex; }
    public bool HasSelection() => selectIndex != cursorIndex;
}

public class Toggle : BaseField<bool> {
    public Toggle() : this(null) { }

    public Toggle(string label) : base(label) {
        AddToClassList("unity-toggle");
        RegisterCallback<ClickEvent>(_ => value = !value);
    }

    public string text { get; set; }
}

public abstract class BaseSlider<T> : BaseField<T> where T : IComparable<T> {
    protected BaseSlider(string label, T start, T end) : base(label) { lowValue = start; highValue = end; }
    public T lowValue { get; set; }
    public T highValue { get; set; }
    public bool showInputField { get; set; }

    public override void SetValueWithoutNotify(T newValue) {
        T min = lowValue.CompareTo(highValue) <= 0 ? lowValue : highValue, max = lowValue.CompareTo(highValue) <= 0 ? highValue : lowValue;
        rawValue = newValue.CompareTo(min) < 0 ? min : newValue.CompareTo(max) > 0 ? max : newValue;
    }
}

public class Slider : BaseSlider<float> {
    public Slider() : this(null) { }
    public Slider(string label, float start = 0f, float end = 10f) : base(label, start, end) { AddToClassList("unity-slider"); }
    public Slider(float start, float end) : this(null, start, end) { }
}

public class SliderInt : BaseSlider<int> {
    public SliderInt() : this(null) { }
    public SliderInt(string label, int start = 0, int end = 10) : base(label, start, end) { AddToClassList("unity-slider-int"); }
    public SliderInt(int start, int end) : this(null, start, end) { }
}

public class DropdownField : BaseField<string> {
    public DropdownField() : this(null) { }
    public DropdownField(string label) : base(label) { AddToClassList("unity-dropdown-field"); }

    public DropdownField(string label, List<string> choices, int defaultIndex) : this(label) {
        this.choices = choices;
        index = defaultIndex;
    }

    public List<string> choices { get; set; } = new();

    public int index {
        get => choices?.IndexOf(value) ?? -1;
        set => this.value = value >= 0 && choices != null && value < choices.Count ? choices[value] : null;
    }
}

public class ProgressBar : VisualElement {
    public ProgressBar() => AddToClassList("unity-progress-bar");
    public float lowValue { get; set; }
    public float highValue { get; set; } = 100f;
    public float value { get; set; }
    public string title { get; set; }
}

public class Scroller : VisualElement {
    public float lowValue { get; set; }
    public float highValue { get; set; } = 100f;
    public float value { get; set; }
}

public enum ScrollViewMode { Vertical = 0, Horizontal = 1, VerticalAndHorizontal = 2 }

public class ScrollView : VisualElement {
    private readonly VisualElement Content = new() { name = "unity-content-container" };

    public ScrollView() : this(ScrollViewMode.Vertical) { }

    public ScrollView(ScrollViewMode mode) {
        this.mode = mode;
        AddToClassList("unity-scroll-view");
        var viewport = new VisualElement { name = "unity-content-viewport" };
        HierarchyAdd(this, viewport);
        HierarchyAdd(viewport, Content);
        HierarchyAdd(this, verticalScroller);
        HierarchyAdd(this, horizontalScroller);
    }

    private static void HierarchyAdd(VisualElement parent, VisualElement child) => parent.InsertHierarchy(child);

    public ScrollViewMode mode { get; set; }
    public override VisualElement contentContainer => Content;
    public Scroller verticalScroller { get; } = new() { name = "unity-vertical-scroller" };
    public Scroller horizontalScroller { get; } = new() { name = "unity-horizontal-scroller" };
    public Vector2 scrollOffset { get => new(horizontalScroller.value, verticalScroller.value); set { horizontalScroller.value = value.x; verticalScroller.value = value.y; } }
    /// <summary>
    /// Does nothing here, whereas Unity scrolls so that the child comes into view.
    /// </summary>
    public void ScrollTo(VisualElement child) { }
}

/// <summary>A list that makes and binds one element per item of itemsSource (no virtualization).</summary>
public class ListView : VisualElement {
    private readonly ScrollView Scroll = new();
    private IList ItemsSource;
    private readonly List<int> Selected = new();

    public ListView() {
        AddToClassList("unity-list-view");
        Add(Scroll);
    }

    public Func<VisualElement> makeItem { get; set; }
    public Action<VisualElement, int> bindItem { get; set; }
    public Action<VisualElement, int> unbindItem { get; set; }
    public Action<VisualElement> destroyItem { get; set; }
    public float fixedItemHeight { get; set; } = 22f;
    public bool reorderable { get; set; }
    public bool showBorder { get; set; }
    public SelectionType selectionType { get; set; } = SelectionType.Single;
    public ScrollView scrollView => Scroll;

    public event Action<IEnumerable<int>> selectedIndicesChanged;
    public event Action<IEnumerable<object>> selectionChanged;
    public event Action<IEnumerable<object>> itemsChosen;

    public IList itemsSource {
        get => ItemsSource;
        set {
            ItemsSource = value;
            RefreshItems();
        }
    }

    public int selectedIndex {
        get => Selected.Count > 0 ? Selected[0] : -1;
        set => SetSelection(value);
    }

    public IEnumerable<int> selectedIndices => Selected.ToList();
    public object selectedItem => selectedIndex >= 0 && ItemsSource != null && selectedIndex < ItemsSource.Count ? ItemsSource[selectedIndex] : null;
    public IEnumerable<object> selectedItems => Selected.Where(i => ItemsSource != null && i < ItemsSource.Count).Select(i => ItemsSource[i]);

    /// <summary>The made items, one per item of itemsSource, in order.</summary>
    public IReadOnlyList<VisualElement> Items => Scroll.Children().ToList();

    public void RefreshItems() {
        var old = Scroll.Children().ToList();
        for (int i = 0; i < old.Count; i++) unbindItem?.Invoke(old[i], i);
        Scroll.Clear();
        if (ItemsSource == null || makeItem == null) return;
        for (int i = 0; i < ItemsSource.Count; i++) {
            var item = makeItem();
            Scroll.Add(item);
            if (bindItem != null) bindItem(item, i);
            else if (item is Label l) l.text = ItemsSource[i]?.ToString();
        }
    }

    public void Rebuild() => RefreshItems();
    public void RefreshItem(int index) => bindItem?.Invoke(Scroll[index], index);
    /// <summary>
    /// Does nothing here, whereas Unity scrolls the list so that the item comes into view.
    /// </summary>
    public void ScrollToItem(int index) { }
    public void ClearSelection() => SetSelection(Array.Empty<int>());
    public void SetSelection(int index) => SetSelection(index < 0 ? Array.Empty<int>() : new[] { index });
    public void AddToSelection(int index) => SetSelection(Selected.Append(index).ToArray());
    public void SetSelectionWithoutNotify(IEnumerable<int> indices) { Selected.Clear(); Selected.AddRange(indices); }

    public void SetSelection(IEnumerable<int> indices) {
        var list = indices.ToList();
        if (selectionType == SelectionType.None) list.Clear();
        if (list.SequenceEqual(Selected)) return;
        SetSelectionWithoutNotify(list);
        selectedIndicesChanged?.Invoke(selectedIndices);
        selectionChanged?.Invoke(selectedItems.ToList());
    }

    /// <summary>Simulates choosing (double-clicking) the item at index.</summary>
    public void ChooseItem(int index) {
        SetSelection(index);
        itemsChosen?.Invoke(selectedItems.ToList());
    }
}

public class Image : VisualElement {
    public Image() => AddToClassList("unity-image");
    public Texture image { get; set; }
    public Sprite sprite { get; set; }
    public Color tintColor { get; set; } = Color.white;
}

public class Foldout : BaseField<bool> {
    public Foldout() : base(null) { rawValue = true; AddToClassList("unity-foldout"); }
    public string text { get; set; }
}

public class Box : VisualElement { }
public class GroupBox : VisualElement { public string text { get; set; } }
public class TemplateContainer : VisualElement {
    public TemplateContainer() { }
    public TemplateContainer(string templateId) => this.templateId = templateId;
    public string templateId { get; }
}

public class StyleSheet : ScriptableObject { }
public class ThemeStyleSheet : StyleSheet { }
public class PanelTextSettings : ScriptableObject { }

public class PanelSettings : ScriptableObject {
    public float scale { get; set; } = 1f;
    public PanelScaleMode scaleMode { get; set; } = PanelScaleMode.ConstantPhysicalSize;
    public Vector2Int referenceResolution { get; set; } = new(1920, 1080);
    public RenderTexture targetTexture { get; set; }
    public bool clearColor { get; set; }
    public Color colorClearValue { get; set; } = Color.clear;
    public ThemeStyleSheet themeStyleSheet { get; set; }
    public PanelTextSettings textSettings { get; set; }
    public float sortingOrder { get; set; }
}

/// <summary>A UI document: its root element is the root of its own panel.</summary>
public class UIDocument : MonoBehaviour {
    private VisualElement Root;

    public PanelSettings panelSettings { get; set; }
    public VisualTreeAsset visualTreeAsset { get; set; }
    public float sortingOrder { get; set; }

    /// <summary>
    /// Each document gets its own panel here, while in Unity documents that use the same
    /// PanelSettings draw into one shared panel.
    /// </summary>
    public VisualElement rootVisualElement {
        get {
            if (Root != null) return Root;
            Root = new TemplateContainer { name = gameObject?.name + "-container" };
            _ = new Panel(Root);
            visualTreeAsset?.CloneTree(Root);
            return Root;
        }
    }
}

/// <summary>A UXML document. CloneTree builds the elements: tags map to the element types (ui:Button -> Button,
/// or a full type name such as Telmetra.Thronedream.View.Controls.AdvancedLabel), with name, text, class, style (display,
/// visibility, opacity, sizes), value, label, choices and any [UxmlAttribute] property; ui:Template/ui:Instance are expanded.</summary>
public class VisualTreeAsset : Object {
    private XDocument Document;
    private string FilePath;

    internal static VisualTreeAsset FromFile(string file) => new() { Document = XDocument.Load(file), FilePath = file };

    public TemplateContainer Instantiate() => CloneTree();

    public TemplateContainer CloneTree() {
        var container = new TemplateContainer(name);
        CloneTree(container);
        return container;
    }

    public void CloneTree(VisualElement target) {
        var templates = new Dictionary<string, string>();
        foreach (var node in Document.Root.Elements()) Build(node, target, templates);
    }

    private void Build(XElement node, VisualElement parent, Dictionary<string, string> templates) {
        var tag = node.Name.LocalName;
        // Style sheets named by Style are not loaded and AttributeOverrides are not applied,
        // whereas Unity applies both when it clones the tree.
        if (tag is "Style" or "AttributeOverrides") return;
        if (tag == "Template") {
            templates[(string)node.Attribute("name") ?? ""] = (string)node.Attribute("src") ?? (string)node.Attribute("path");
            return;
        }
        VisualElement element;
        if (tag == "Instance") {
            var template = ResolveTemplate(templates.GetValueOrDefault((string)node.Attribute("template") ?? ""));
            element = template?.CloneTree() ?? new TemplateContainer();
        } else {
            var type = ElementType(tag);
            element = (VisualElement)Activator.CreateInstance(type);
        }
        foreach (var attribute in node.Attributes()) Apply(element, attribute.Name.LocalName, attribute.Value);
        parent.Add(element);
        foreach (var child in node.Elements()) Build(child, element, templates);
    }

    private VisualTreeAsset ResolveTemplate(string src) {
        if (string.IsNullOrEmpty(src)) return null;
        // Only the file name of src is kept. It is looked for next to this UXML file, then in the
        // Documents folder under each Resources root, whereas Unity resolves src as a path
        // relative to the UXML file or the project.
        var fileName = Path.GetFileName(src.Split('?')[0]);
        var candidates = new[] { Path.Combine(Path.GetDirectoryName(FilePath)!, fileName) }
            .Concat(Resources.Roots.Select(r => Path.Combine(r, "Documents", fileName)));
        var file = candidates.FirstOrDefault(File.Exists);
        if (file == null) return null;
        var asset = FromFile(file);
        asset.name = Path.GetFileNameWithoutExtension(file);
        return asset;
    }

    private static readonly Dictionary<string, Type> TypeCache = new();

    private static Type ElementType(string tag) {
        lock (TypeCache) {
            if (TypeCache.TryGetValue(tag, out var cached)) return cached;
            var type = typeof(VisualElement).Assembly.GetType("UnityEngine.UIElements." + tag)
                ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(tag)).FirstOrDefault(t => t != null)
                ?? AppDomain.CurrentDomain.GetAssemblies().SelectMany(SafeTypes)
                    .FirstOrDefault(t => t.Name == tag && t.GetCustomAttribute<UxmlElementAttribute>() != null);
            // Unknown or abstract tags become a plain VisualElement here, while Unity's UXML
            // import reports an element it cannot create.
            if (type == null || !typeof(VisualElement).IsAssignableFrom(type) || type.IsAbstract) type = typeof(VisualElement);
            return TypeCache[tag] = type;
        }
    }

    private static IEnumerable<Type> SafeTypes(Assembly a) {
        try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
    }

    private static void Apply(VisualElement e, string attribute, string value) {
        switch (attribute) {
            case "name": e.name = value; return;
            case "class":
                foreach (var c in value.Split(' ', StringSplitOptions.RemoveEmptyEntries)) e.AddToClassList(c);
                return;
            case "tooltip": e.tooltip = value; return;
            case "style": ApplyInlineStyle(e, value); return;
            case "enabled": e.SetEnabled(value != "false"); return;
            case "focusable": e.focusable = value == "true"; return;
            case "picking-mode": e.pickingMode = value == "Ignore" ? PickingMode.Ignore : PickingMode.Position; return;
            case "choices" when e is DropdownField d: d.choices = value.Split(',').Select(s => s.Trim()).ToList(); return;
            case "index" when e is DropdownField d: d.SetValueWithoutNotify(d.choices.ElementAtOrDefault(int.Parse(value))); return;
            case "value" when e is DropdownField d: d.SetValueWithoutNotify(value); return;
            case "value" when e is TextField t: t.SetValueWithoutNotify(value); return;
            case "value" when e is Toggle t: t.SetValueWithoutNotify(value == "true"); return;
            case "value" when e is Slider s: s.SetValueWithoutNotify(float.Parse(value, CultureInfo.InvariantCulture)); return;
            case "value" when e is SliderInt s: s.SetValueWithoutNotify(int.Parse(value, CultureInfo.InvariantCulture)); return;
            case "value" when e is Foldout f: f.SetValueWithoutNotify(value != "false"); return;
        }
        // Besides [UxmlAttribute] names, any writable public property whose name matches the
        // attribute in camel case is set, which Unity's UXML loader does not do. Values of types
        // other than string, bool, enums and the four number types are dropped.
        var camel = Regex.Replace(attribute, "-([a-z])", m => m.Groups[1].Value.ToUpperInvariant());
        var property = e.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            .FirstOrDefault(p => p.GetCustomAttribute<UxmlAttributeAttribute>()?.name == attribute)
            ?? e.GetType().GetProperty(camel, BindingFlags.Instance | BindingFlags.Public);
        if (property == null || !property.CanWrite) return;
        var pt = property.PropertyType;
        object converted = pt == typeof(string) ? value
            : pt == typeof(bool) ? value == "true"
            : pt.IsEnum ? Enum.Parse(pt, value, true)
            : pt == typeof(int) || pt == typeof(float) || pt == typeof(long) || pt == typeof(double) ? Convert.ChangeType(value, pt, CultureInfo.InvariantCulture)
            : null;
        if (converted != null) property.SetValue(e, converted);
    }

    /// <summary>
    /// Only display, visibility, opacity, width, height, left, top and font-size are applied, and
    /// other declarations are skipped, whereas Unity parses every USS property in an inline style.
    /// </summary>
    private static void ApplyInlineStyle(VisualElement e, string css) {
        foreach (var declaration in css.Split(';', StringSplitOptions.RemoveEmptyEntries)) {
            var parts = declaration.Split(':', 2);
            if (parts.Length != 2) continue;
            var v = parts[1].Trim();
            switch (parts[0].Trim()) {
                case "display": e.style.display = v == "none" ? DisplayStyle.None : DisplayStyle.Flex; break;
                case "visibility": e.style.visibility = v == "hidden" ? Visibility.Hidden : Visibility.Visible; break;
                case "opacity": e.style.opacity = float.Parse(v, CultureInfo.InvariantCulture); break;
                case "width": e.style.width = ParseLength(v); break;
                case "height": e.style.height = ParseLength(v); break;
                case "left": e.style.left = ParseLength(v); break;
                case "top": e.style.top = ParseLength(v); break;
                case "font-size": e.style.fontSize = ParseLength(v); break;
            }
        }
    }

    private static StyleLength ParseLength(string v) {
        if (v == "auto") return StyleKeyword.Auto;
        bool percent = v.EndsWith('%');
        var number = float.Parse(v.TrimEnd('%').Replace("px", ""), CultureInfo.InvariantCulture);
        return new Length(number, percent ? LengthUnit.Percent : LengthUnit.Pixel);
    }
}
