/*
 * Copies a visual element, rendered at the given pixel size, to the clipboard.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UIElements;

namespace Telmetra.Thronedream.View.Services
{
    public interface IClipboardService
    {
        Task CopyVisualElementToClipboardAsync(VisualElement element, Vector2Int size);
    }
}
