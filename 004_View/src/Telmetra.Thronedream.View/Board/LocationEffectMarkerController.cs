/*
 * Builds and refreshes the row of text and icon objects that show one location effect, pooling
 * them under this marker's transform. Create makes the GameObject and stores the shared services.
 * UpdateMarker then walks the effect's elements in order, reusing or creating a TextMeshPro for
 * each text element and a quad MeshRenderer for each icon element. Element i is placed at local x
 * = i, so each element gets one unit of width. Objects that the current effect does not need are
 * deactivated, not destroyed, and a later update with more elements turns them back on. Only the
 * first icon carries the collider and tooltip for the whole effect.
 */
using Telmetra.Thronedream.View.Services;
using Telmetra.Thronedream.View.Tooltips.Tooltips;
using Telmetra.Thronedream.ViewModel.LocationEffects;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Telmetra.Thronedream.View.Board;

/// <summary>
/// Manages the placement of an individual Location Effect marker.
/// </summary>
internal class LocationEffectMarkerController : MonoBehaviour
{
    /// <summary>
    /// Pools kept across updates; each is indexed by a per-kind counter, not by the element's
    /// overall position.
    /// </summary>
    private readonly List<MeshRenderer> IconMeshRenderers = new List<MeshRenderer>();
    private readonly List<TextMeshPro> TextMeshRenderers = new List<TextMeshPro>();

    private BoardViewParameters BoardViewParameters;
    private IImageCache ImageCache;
    private TextTooltipControl TextTooltipControl;
    private ILocationEffectMarkerTextMaterialCache LocationEffectMarkerTextMaterialCache;

    /// <summary>
    /// Attached when the first icon is created; null until an effect with at least one icon has
    /// been shown.
    /// </summary>
    private TextTooltip Tooltip;

    /// <summary>
    /// Sets the services UpdateMarker relies on, so it must run before the first UpdateMarker call.
    /// </summary>
    public static LocationEffectMarkerController Create(BoardViewParameters boardViewParameters, IImageCache imageCache, TextTooltipControl textTooltipControl, ILocationEffectMarkerTextMaterialCache locationEffectMarkerTextMaterialCache)
    {
        LocationEffectMarkerController controller = new GameObject("Marker").AddComponent<LocationEffectMarkerController>();
        controller.BoardViewParameters = boardViewParameters;
        controller.ImageCache = imageCache;
        controller.TextTooltipControl = textTooltipControl;
        controller.LocationEffectMarkerTextMaterialCache = locationEffectMarkerTextMaterialCache;

        return controller;
    }

    /// <summary>
    /// effectIndex picks the cached text material and the icon render queue, which keeps text and
    /// icons of one effect in the same queue.
    /// </summary>
    public void UpdateMarker(LocationEffectView effect, int effectIndex)
    {
        // Separate counters let a row like [text, icon, text] use text renderers 0 and 1 and icon
        // renderer 0, while the layout still uses x = 0, 1, 2.
        int textIndex = 0;
        int iconIndex = 0;

        for (int i = 0; i < effect.Elements.Length; i++)
        {
            if (effect.Elements[i] is TextLocationEffectElement textElement)
            {
                if (TextMeshRenderers.Count <= textIndex)
                {
                    GameObject go = new GameObject("Text");
                    go.transform.SetParent(transform);
                    go.transform.localScale = Vector3.one;
                    // Rotated 90° about X so the text lies flat in the XZ plane, like the icon
                    // quads.
                    go.transform.rotation = Quaternion.Euler(x: 90f, y: 0f, z: 0f);
                    TextMeshPro text = go.AddComponent<TextMeshPro>();
                    text.fontSharedMaterial = LocationEffectMarkerTextMaterialCache.GetMaterial(effectIndex);
                    text.material.color = StyleConstants.LocationEffectTextColor;
                    text.enableAutoSizing = true;
                    text.fontSizeMin = 1f;
                    text.fontSizeMax = 7f;
                    // The 1×1 rect matches the unit cell, and auto sizing from 1 to 7 fits the
                    // text inside it.
                    text.rectTransform.sizeDelta = new Vector2(x: 1f, y: 1f);
                    text.alignment = TextAlignmentOptions.Center;
                    TextMeshRenderers.Add(text);
                }
                else
                {
                    // A reused renderer may have been deactivated by an earlier update that had
                    // fewer text elements.
                    TextMeshRenderers[textIndex].gameObject.SetActive(true);
                    TextMeshPro textMesh = TextMeshRenderers[textIndex].gameObject.GetComponent<TextMeshPro>();
                    textMesh.enableAutoSizing = true;
                    textMesh.fontSizeMin = 1f;
                    textMesh.fontSizeMax = 7f;
                }
                // Text is centred in its cell at (i + 0.5, 0.5) because the text rect is centred
                // on its position, while the icon quad starts at its corner.
                TextMeshRenderers[textIndex].transform.localPosition = new Vector3(i + 0.5f, 0, 0.5f);
                TextMeshRenderers[textIndex].SetText(textElement.Text);
                // Set on every update, so reused renderers follow changes to IsMuted.
                TextMeshRenderers[textIndex].material.color = effect.IsMuted ? StyleConstants.LocationEffectMutedColor : StyleConstants.LocationEffectNormalColor;

                textIndex++;
            }
            else if (effect.Elements[i] is IconLocationEffectElement iconElement)
            {
                if (IconMeshRenderers.Count <= iconIndex)
                {
                    GameObject go = new GameObject("Icon");
                    go.transform.SetParent(transform);
                    go.transform.localScale = Vector3.one;

                    // Create a custom mesh with correct UV mapping (no flipping)
                    Mesh mesh = new Mesh();
                    // Unit quad lying in the XZ plane from (0,0,0) to (1,0,1), the same one-unit
                    // cell that text uses.
                    mesh.vertices = new Vector3[]
                    {
                            new Vector3(0, 0, 0), // Bottom-left
                            new Vector3(1, 0, 0), // Bottom-right
                            new Vector3(0, 0, 1), // Top-left
                            new Vector3(1, 0, 1)  // Top-right
                    };
                    // This winding makes the front face point up (+Y), toward a camera above the
                    // board.
                    mesh.triangles = new int[]
                    {
                            0, 2, 1, // First triangle
                            1, 2, 3  // Second triangle
                    };
                    mesh.uv = new Vector2[]
                    {
                            new Vector2(0, 0), // Bottom-left
                            new Vector2(1, 0), // Bottom-right
                            new Vector2(0, 1), // Top-left
                            new Vector2(1, 1)  // Top-right
                    };
                    mesh.RecalculateBounds();
                    mesh.RecalculateNormals();

                    go.AddComponent<MeshFilter>().mesh = mesh;
                    MeshRenderer renderer = go.AddComponent<MeshRenderer>();

                    // Each icon gets its own material instance, so it can have its own texture and
                    // colour.
                    renderer.material = new Material(BoardViewParameters.UnlitShader);

                    // Set material to use alpha blending
                    renderer.material.SetFloat("_Surface", 1); // 1 = Transparent
                    renderer.material.SetFloat("_Blend", 0); // Alpha
                    renderer.material.SetFloat("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                    renderer.material.SetFloat("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                    renderer.material.SetFloat("_ZWrite", 0);
                    // Uses the same formula as the text material cache. For example, effect 0
                    // draws at queue 3002 and effect 1 at 3003.
                    renderer.material.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Transparent + 2 + effectIndex;
                    renderer.material.color = Color.gray;

                    // Only the first icon gets a MeshCollider built from the same quad, plus the
                    // tooltip.
                    if (iconIndex == 0)
                    {
                        go.AddComponent<MeshCollider>().sharedMesh = mesh;
                        Tooltip = TextTooltipControl.AddTooltipTo(go);
                    }

                    IconMeshRenderers.Add(renderer);
                }
                else
                {
                    IconMeshRenderers[iconIndex].gameObject.SetActive(true);
                }

                IconMeshRenderers[iconIndex].transform.localPosition = new Vector3(i, 0, 0);
                // The texture is fetched from the image cache by icon path on every update.
                IconMeshRenderers[iconIndex].material.mainTexture = ImageCache.GetTexture(iconElement.IconPath);
                IconMeshRenderers[iconIndex].material.color = effect.IsMuted ? StyleConstants.LocationEffectMutedColor : StyleConstants.LocationEffectNormalColor;

                // The tooltip text is updated only through the first icon, so an effect with no
                // icons leaves the earlier text unchanged.
                if (iconIndex == 0)
                {
                    Tooltip.SetText(effect.Tooltip);
                }

                iconIndex++;
            }
        }
        // Leftover pooled objects stay parented but hidden until a later update needs them.
        for (int i = textIndex; i < TextMeshRenderers.Count; i++)
        {
            TextMeshRenderers[i].gameObject.SetActive(false);
        }
        for (int i = iconIndex; i < IconMeshRenderers.Count; i++)
        {
            IconMeshRenderers[i].gameObject.SetActive(false);
        }
    }
}
