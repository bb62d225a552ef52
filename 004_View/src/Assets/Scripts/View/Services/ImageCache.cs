/*
 * Loads images by path and caches textures and sprites in two dictionaries keyed by the path
 * string. A path starting with "resource:" loads through Resources.Load with that prefix removed,
 * and any other path is read from disk only if the file exists. A sprite is built from the cached
 * texture the first time it is requested, then kept separately. The sync and async methods share
 * both dictionaries, and CacheAll warms the texture cache by starting GetTextureAsync for every
 * path at once.
 */
using Telmetra.Thronedream.Utility;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace Telmetra.Thronedream.View.Services
{
    internal class ImageCache : MonoBehaviour, IImageCache
    {
        /// <summary>
        /// Loads textures only, no sprites. Each later GetSprite call for one of these paths still
        /// creates its sprite from the cached texture.
        /// </summary>
        public async Task CacheAll(IReadOnlyList<string> filePaths) => await Task.WhenAll(filePaths.Select(f => GetTextureAsync(f)));

        public Texture2D GetTexture(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return null;
            }

            // A stored null counts as a hit, so a resource or file that failed once returns null
            // without another attempt. A path whose file is absent is never stored and is checked
            // on disk again on every call.
            if (!LoadedTextures.TryGetValue(filePath, out var texture))
            {
                if (filePath.StartsWith("resource:"))
                {
                    texture = Resources.Load<Texture2D>(filePath.Substring("resource:".Length));
                    // Resources.Load yields null when nothing matches, and that null is cached
                    // here like a real texture.
                    LoadedTextures[filePath] = texture;
                }
                else if (File.Exists(filePath))
                {
                    texture = LoadImageFromFile(filePath);
                    LoadedTextures[filePath] = texture;
                }
            }

            return texture;
        }

        public async Task<Texture2D> GetTextureAsync(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return null;
            }

            if (!LoadedTextures.TryGetValue(filePath, out var texture))
            {
                if (filePath.StartsWith("resource:"))
                {
                    texture = Resources.Load<Texture2D>(filePath.Substring("resource:".Length));
                    LoadedTextures[filePath] = texture;
                }
                else if (File.Exists(filePath))
                {
                    // The file is read asynchronously, but decoding happens in
                    // LoadImageFromByteArray once the bytes arrive.
                    texture = await LoadImageFromFileAsync(filePath);
                    LoadedTextures[filePath] = texture;
                }
            }

            return texture;
        }

        public Sprite GetSprite(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return null;
            }

            if (!LoadedSprites.TryGetValue(filePath, out var sprite))
            {
                var texture = GetTexture(filePath);
                // After a miss, sprite is still null here, so AddSprite returns null when no
                // texture loaded and caches nothing, which makes the next call try again.
                sprite = AddSprite(filePath, sprite, texture);
            }

            return sprite;
        }

        public async Task<Sprite> GetSpriteAsync(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return null;
            }

            if (!LoadedSprites.TryGetValue(filePath, out var sprite))
            {
                var texture = await GetTextureAsync(filePath);
                sprite = AddSprite(filePath, sprite, texture);
            }

            return sprite;
        }

        private Sprite AddSprite(string filePath, Sprite sprite, Texture2D texture)
        {
            if (texture != null)
            {
                // The rect spans the whole texture and the pivot sits at its centre; a 64 by 32
                // texture gives Rect(0, 0, 64, 32) with pivot (0.5, 0.5).
                sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                LoadedSprites[filePath] = sprite;
            }

            return sprite;
        }

        private async Task<Texture2D> LoadImageFromFileAsync(string filePath)
        {
            byte[] fileData = await File.ReadAllBytesAsync(filePath);
            return LoadImageFromByteArray(fileData);
        }

        private Texture2D LoadImageFromFile(string filePath)
        {
            byte[] fileData = File.ReadAllBytes(filePath);
            return LoadImageFromByteArray(fileData);
        }

        private Texture2D LoadImageFromByteArray(byte[] imageData)
        {
            var texture = new Texture2D(2, 2); // Create a dummy texture. Image data will be populated when we call `LoadImage` (and will inherit this texture's resolution)

            // LoadImage returns false for bytes it cannot decode. The placeholder is then
            // destroyed and null is returned, which the Get methods store in the texture cache.
            if (texture.LoadImage(imageData))
            {
                return texture;
            }

            Debug.LogError($"Failed to load image from bytes");
            Destroy(texture);
            return null;
        }

        /// <summary>
        /// Concurrent dictionaries, so indexer writes from the async paths and lookups from the
        /// sync paths share one store.
        /// </summary>
        private readonly ConcurrentDictionary<string, Texture2D> LoadedTextures = new ConcurrentDictionary<string, Texture2D>();
        private readonly ConcurrentDictionary<string, Sprite> LoadedSprites = new ConcurrentDictionary<string, Sprite>();
    }
}
