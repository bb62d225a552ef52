using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UIElements;

namespace Telmetra.Thronedream.View.Services
{
    /// <summary>
    /// Renders a visual element off-screen into a texture of the given size.
    /// </summary>
    public interface IVisualElementToTextureRenderer
    {
        Task<Texture2D> ToTextureAsync(VisualElement element, Vector2Int size);

        Task<Texture2D> ToMipmappedTextureAsync(VisualElement element, Vector2Int size, FilterMode filterMode = FilterMode.Trilinear, float mipMapBias = -0.5f, int anisoLevel = 4);
    }
}
