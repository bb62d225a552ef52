using System.Threading.Tasks;
using UnityEngine;

namespace Telmetra.Thronedream.View.Services
{
    /// <summary>
    /// Renders a raw icon into a framed, coloured icon image and writes it as a PNG file.
    /// </summary>
    public interface IIconPreparationService
    {
        Task PrepareIconAsync(
            string sourceResourcePath,
            string destPathRelativeToBase,
            int dimension,
            Color symbolColor,
            Color backgroundColor,
            Color innerBorderColor,
            Color outerBorderColor,
            string secondarySourceResourcePath,
            Color secondarySymbolColor);
    }
}
