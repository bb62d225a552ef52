/*
 * Produces a concept image file. The source texture from the image cache is scaled to the
 * requested size, shown in a control of the same size and rendered to a texture. That texture is
 * written as PNG to a path below the folder that contains Application.dataPath.
 */
using System.IO;
using Telmetra.Thronedream.View.Controls;
using UnityEngine;

namespace Telmetra.Thronedream.View.Services
{
    /// <summary>
    /// Service responsible for preparing concept card images for use in the game
    /// </summary>
    internal class ConceptPreparationService : MonoBehaviour, IConceptPreparationService
    {
        private IImageCache ImageCache;
        private IVisualElementToTextureRenderer VisualElementToTextureRenderer;
        private ITextureOperations TextureOperations;

        public void Initialize(
            IImageCache imageCache,
            IVisualElementToTextureRenderer visualElementToTextureRenderer,
            ITextureOperations textureOperations)
        {
            ImageCache = imageCache;
            VisualElementToTextureRenderer = visualElementToTextureRenderer;
            TextureOperations = textureOperations;
        }

        public async Task PrepareConceptAsync(string sourceResourcePath, string destPathRelativeToBase, int width, int height)
        {
            // The scaled copy is a new texture created here; it is destroyed at the end along with
            // the rendered one.
            var scaled = TextureOperations.ScaleTexture(ImageCache.GetTexture(sourceResourcePath), width, height);
            var control = new ConceptPreparationControl();
            control.Root.style.width = width;
            control.Root.style.height = height;
            control.Update(scaled);

            var texture = await VisualElementToTextureRenderer.ToTextureAsync(control.Root, new Vector2Int(width, height));

            // The destination is relative to the project folder, the parent of Assets
            var destPath = Path.Combine(
                Path.GetDirectoryName(Application.dataPath),
                destPathRelativeToBase.Replace('\\', Path.DirectorySeparatorChar));
            // Backslashes in the relative path were turned into the platform separator above.
            // Missing folders are created first so that writing to a new directory works.
            Directory.CreateDirectory(Path.GetDirectoryName(destPath));
            await File.WriteAllBytesAsync(destPath, texture.EncodeToPNG());

            // Both textures are destroyed only after the PNG has been written.
            Destroy(scaled);
            Destroy(texture);
        }
    }
}
