/*
 * Renders a UI Toolkit element off screen into a Texture2D. The element is moved briefly into a
 * temporary UIDocument whose panel draws into a fresh RenderTexture. After the frames are awaited,
 * the element is put back where it was and the render texture's pixels are copied out. Panel
 * settings are pooled and reused across calls. New settings get the style sheet and text settings
 * loaded in Awake, so rendering depends on Awake having run first.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UIElements;

namespace Telmetra.Thronedream.View.Services
{
    internal class VisualElementToTextureRenderer : MonoBehaviour, IVisualElementToTextureRenderer
    {

        private readonly List<PanelSettings> PanelSettingsPool = new List<PanelSettings>();
        private ThemeStyleSheet DefaultStyleSheet;
        private PanelTextSettings TextSettings;

        private void Awake()
        {
            DefaultStyleSheet = Resources.Load<ThemeStyleSheet>("DefaultStyleSheet");
            TextSettings = Resources.Load<PanelTextSettings>("TextSettings");
        }

        public Task<Texture2D> ToTextureAsync(VisualElement element, Vector2Int size)
        {
            return ToTextureAsync(element, size, false);
        }

        public Task<Texture2D> ToMipmappedTextureAsync(VisualElement element, Vector2Int size, FilterMode filterMode = FilterMode.Trilinear, float mipMapBias = -0.5f, int anisoLevel = 4)
        {
            return ToTextureAsync(element, size, true, filterMode, mipMapBias, anisoLevel);
        }
        
        private async Task<Texture2D> ToTextureAsync(VisualElement element, Vector2Int size, bool useMipMapping, FilterMode filterMode = FilterMode.Trilinear, float mipMapBias = -0.5f, int anisoLevel = 4)
        {
            // Create container GameObject and add to this object
            GameObject container = new GameObject("Visual Element To Texture Renderer");
            container.transform.SetParent(transform);

            // Create and configure RenderTexture
            RenderTexture rt = new RenderTexture(size.x, size.y, 32)
            {
                format = RenderTextureFormat.ARGB32
            };

            // Get or create PanelSettings
            PanelSettings panelSettings = GetPanelSettings();
            panelSettings.targetTexture = rt;

            // Add UI components
            UIDocument document = container.AddComponent<UIDocument>();
            document.panelSettings = panelSettings;

            // Store original parent and position
            VisualElement originalParent = element.parent;
            // The element's position in its parent is saved before the Add below, since adding it
            // to the document root detaches it from its current parent.
            int originalIndex = originalParent?.IndexOf(element) ?? -1;

            // Add element to document
            document.rootVisualElement.Add(element);

            // Yield twice to let the panel process
            await Task.Yield();
            await Task.Yield();

            // Restore element to original parent
            if (originalParent != null)
            {
                document.rootVisualElement.Remove(element);

                // If the parent's child count shrank while the element was away, the saved index
                // may be out of range, so the element is appended instead.
                if (originalIndex >= 0 && originalIndex < originalParent.childCount)
                {
                    originalParent.Insert(originalIndex, element);
                }
                else
                {
                    originalParent.Add(element);
                }
            }

            // Clean up container
            Destroy(container);

            // Capture texture
            RenderTexture.active = rt;

            // Create texture with or without mipmapping
            Texture2D texture;
            // With mipmapping, Apply also builds the mip chain, and the default negative
            // mipMapBias favours sharper mip levels. Both branches read from the render texture
            // made active above.
            if (useMipMapping)
            {
                texture = new Texture2D(size.x, size.y, TextureFormat.RGBA32, true)
                {
                    filterMode = filterMode,
                    mipMapBias = mipMapBias,
                    anisoLevel = anisoLevel
                };
                texture.ReadPixels(new Rect(0, 0, size.x, size.y), 0, 0);
                texture.Apply();
            }
            else
            {
                texture = new Texture2D(size.x, size.y, TextureFormat.RGBA32, false);
                texture.ReadPixels(new Rect(0, 0, size.x, size.y), 0, 0);
                texture.Apply();
            }

            // The render target is reset before the render texture is released and destroyed, and
            // the texture returned is a new one that the caller owns.
            RenderTexture.active = null;

            // Clean up resources
            rt.Release();
            Destroy(rt);

            // Return panel settings to pool
            ReleasePanelSettings(panelSettings);

            return texture;
        }

        /// <summary>
        /// Pops from the end of the pool under a lock. A pooled entry still points at the previous
        /// call's destroyed render texture, and ToTextureAsync assigns a new one before any
        /// rendering.
        /// </summary>
        private PanelSettings GetPanelSettings()
        {
            // Check if there's one in the pool
            lock (PanelSettingsPool)
            {
                if (PanelSettingsPool.Count > 0)
                {
                    int lastIndex = PanelSettingsPool.Count - 1;
                    PanelSettings settings = PanelSettingsPool[lastIndex];
                    PanelSettingsPool.RemoveAt(lastIndex);
                    return settings;
                }
            }

            // No available settings, create a new one
            PanelSettings newSettings = ScriptableObject.CreateInstance<PanelSettings>();
            newSettings.themeStyleSheet = DefaultStyleSheet;
            newSettings.textSettings = TextSettings;

            // Configure for offscreen rendering
            newSettings.clearColor = true;
            // Together with clearColor above, clearing to transparent gives the captured texture a
            // transparent background. Constant pixel size maps one panel pixel to one texture
            // pixel at the default scale, so element sizes match the requested texture size.
            newSettings.colorClearValue = Color.clear;
            newSettings.scaleMode = PanelScaleMode.ConstantPixelSize;

            return newSettings;
        }

        private void ReleasePanelSettings(PanelSettings panelSettings)
        {
            lock (PanelSettingsPool)
            {
                PanelSettingsPool.Add(panelSettings);
            }
        }
    }
}
