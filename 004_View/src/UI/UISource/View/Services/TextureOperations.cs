/*
 * Texture helpers that resize a texture on the GPU and cut one texture's shape out with another's
 * alpha; GetMasked calls ScaleTexture to bring both inputs to the requested size before combining
 * them pixel by pixel.
 */
using UnityEngine;

namespace Telmetra.Thronedream.View.Services
{

    internal class TextureOperations : ITextureOperations
    {
        /// <summary>
        /// Blits source into a temporary render texture of the target size, then reads it back
        /// through the active render target into a new Texture2D that the caller owns; the active
        /// render target is set to null afterwards.
        /// </summary>
        public Texture2D ScaleTexture(Texture2D source, int width, int height)
        {
            // Create temporary render texture
            RenderTexture rt = RenderTexture.GetTemporary(width, height);

            // Set bilinear filtering for smooth scaling
            rt.filterMode = FilterMode.Bilinear;
            RenderTexture.active = rt;
            Graphics.Blit(source, rt);

            // Create target texture
            Texture2D result = new Texture2D(width, height);
            result.ReadPixels(new Rect(0, 0, width, height), 0, 0);
            result.Apply();

            // Cleanup
            RenderTexture.active = null;
            RenderTexture.ReleaseTemporary(rt);

            return result;
        }

        public Texture2D GetMasked(Texture2D source, Texture2D mask, int width, int height)
        {
            // Ensure both textures are the right size
            Texture2D originalSource = source, originalMask = mask;
            if (source.width != width || source.height != height)
            {
                source = ScaleTexture(source, width, height);
            }

            if (mask.width != width || mask.height != height)
            {
                mask = ScaleTexture(mask, width, height);
            }

            // Create output texture
            Texture2D result = new Texture2D(width, height, TextureFormat.RGBA32, true)
            {
                filterMode = FilterMode.Trilinear,
                anisoLevel = 4
            };

            // Get pixel data
            Color[] sourceColors = source.GetPixels();
            Color[] maskColors = mask.GetPixels();
            // Scaled copies made above are destroyed once their pixels are read, while the
            // caller's original textures are left alone.
            if (source != originalSource) UnityEngine.Object.Destroy(source);
            if (mask != originalMask) UnityEngine.Object.Destroy(mask);
            // After scaling, both arrays hold width * height entries, so index i is the same pixel
            // in each. The result keeps the source colour and multiplies the alphas: source alpha
            // 0.8 under mask alpha 0.5 gives 0.4.
            Color[] resultColors = new Color[sourceColors.Length];

            // Apply mask
            for (int i = 0; i < sourceColors.Length; i++)
            {
                // Combine source and mask alpha
                resultColors[i] = new Color(
                    sourceColors[i].r,
                    sourceColors[i].g,
                    sourceColors[i].b,
                    sourceColors[i].a * maskColors[i].a);
            }

            result.SetPixels(resultColors);
            result.Apply();

            return result;
        }
    }
}
