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
    }
}
