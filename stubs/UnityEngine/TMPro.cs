// Stand-in for TextMesh Pro (TMPro): 3D text components that draw nothing.
using UnityEngine;

namespace TMPro;

public enum TextAlignmentOptions { TopLeft = 257, Top = 258, TopRight = 260, Left = 513, Center = 514, Right = 516, BottomLeft = 1025, Bottom = 1026, BottomRight = 1028 }

public class TMP_FontAsset : ScriptableObject {
    public Material material { get; set; } = new(Shader.Find("TextMeshPro/Distance Field"));
}

public class TMP_Settings : ScriptableObject {
    public static TMP_FontAsset defaultFontAsset { get; set; } = new() { name = "LiberationSans SDF" };
}

public class TextMeshPro : Behaviour {
    private Material SharedMaterial;

    public string text { get; set; } = "";
    public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
    public bool enableAutoSizing { get; set; }
    public float fontSize { get; set; } = 36f;
    public float fontSizeMin { get; set; } = 18f;
    public float fontSizeMax { get; set; } = 72f;
    public Color color { get; set; } = Color.white;
    public TMP_FontAsset font { get; set; } = TMP_Settings.defaultFontAsset;
    public Material fontSharedMaterial { get => SharedMaterial ?? font.material; set => SharedMaterial = value; }
    public Material material => fontSharedMaterial;
    /// <summary>
    /// A separate new RectTransform, not the GameObject's own transform as in TextMesh Pro, so
    /// changing it moves nothing.
    /// </summary>
    public RectTransform rectTransform { get; } = new();
    public void SetText(string sourceText) => text = sourceText;
}
