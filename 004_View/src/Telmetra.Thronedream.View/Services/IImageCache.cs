using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace Telmetra.Thronedream.View.Services
{
    /// <summary>
    /// Loads images from files or resources ("resource:" prefix) and keeps them for reuse.
    /// </summary>
    public interface IImageCache
    {
        Task CacheAll(IReadOnlyList<string> filePaths);

        Texture2D GetTexture(string filePath);

        Task<Texture2D> GetTextureAsync(string filePath);

        Sprite GetSprite(string filePath);
    }
}
