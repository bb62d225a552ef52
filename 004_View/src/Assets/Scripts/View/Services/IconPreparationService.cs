using Telmetra.Thronedream.Utility;
using System.Collections.Concurrent;
using UnityEngine;
using UnityEngine.UIElements;

namespace Telmetra.Thronedream.View.Services
{
    internal class IconPreparationService : MonoBehaviour, IIconPreparationService
    {
        private IImageCache ImageCache;
        private IVisualElementToTextureRenderer VisualElementToTextureRenderer;

        public void Initialize(IImageCache imageCache, IVisualElementToTextureRenderer visualElementToTextureRenderer)
        {
            ImageCache = imageCache;
            VisualElementToTextureRenderer = visualElementToTextureRenderer;
        }
    }
}
