/*
 * Renders a square icon from cached sprites and colours into a texture and saves it as a PNG file
 * under the project folder. Initialize stores the image cache and the renderer, and must run
 * before PrepareIconAsync, which dereferences both. PrepareIconAsync sizes an
 * IconPreparationControl, fills it with sprites looked up by path, renders its root to a dimension
 * by dimension texture, writes the encoded bytes, and then destroys the texture.
 */
using Telmetra.Thronedream.Utility;
using System.Collections.Concurrent;
using System.IO;
using Telmetra.Thronedream.View.Controls;
using UnityEngine;
using UnityEngine.UIElements;

namespace Telmetra.Thronedream.View.Services
{
    internal class IconPreparationService : MonoBehaviour, IIconPreparationService
    {
        private IImageCache ImageCache;
        private IVisualElementToTextureRenderer VisualElementToTextureRenderer;

        /// <summary>
        /// Both fields stay null until this runs, so calling PrepareIconAsync first throws when it
        /// reaches the image cache.
        /// </summary>
        public void Initialize(IImageCache imageCache, IVisualElementToTextureRenderer visualElementToTextureRenderer)
        {
            ImageCache = imageCache;
            VisualElementToTextureRenderer = visualElementToTextureRenderer;
        }

        public async Task PrepareIconAsync(
            string sourceResourcePath,
            string destPathRelativeToBase,
            int dimension,
            Color symbolColor,
            Color backgroundColor,
            Color innerBorderColor,
            Color outerBorderColor,
            string secondarySourceResourcePath,
            Color secondarySymbolColor)
        {
            var control = new IconPreparationControl();
            control.Root.style.width = dimension;
            control.Root.style.height = dimension;
            // Both sizes come from integer division, so a dimension of 256 passes 64 and 16, while
            // 30 passes 7 and 1. An empty secondary path makes GetSprite return null.
            control.Update(
                ImageCache.GetSprite(sourceResourcePath),
                dimension / 4,
                dimension / 16,
                symbolColor,
                backgroundColor,
                innerBorderColor,
                outerBorderColor,
                ImageCache.GetSprite(secondarySourceResourcePath),
                secondarySymbolColor);

            var texture = await VisualElementToTextureRenderer.ToTextureAsync(control.Root, new Vector2Int(dimension, dimension));

            // The destination is relative to the project folder, the parent of Assets
            var destPath = Path.Combine(
                Path.GetDirectoryName(Application.dataPath),
                destPathRelativeToBase.Replace('\\', Path.DirectorySeparatorChar));
            // Creates any missing parent folders of the destination; folders that already exist
            // are left as they are.
            Directory.CreateDirectory(Path.GetDirectoryName(destPath));
            await File.WriteAllBytesAsync(destPath, texture.EncodeToPNG());

            // Destroys the rendered texture once its PNG bytes have been written, because each
            // call creates a new one.
            Destroy(texture);
        }
    }
}
