/*
 * Produces textures scaled to a size, or masked by another texture at a size.
 */
using UnityEngine;

namespace Telmetra.Thronedream.View.Services
{
    public interface ITextureOperations
    {
        Texture2D ScaleTexture(Texture2D source, int width, int height);

        Texture2D GetMasked(Texture2D source, Texture2D mask, int width, int height);
    }
}
