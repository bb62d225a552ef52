using System.Threading.Tasks;

namespace Telmetra.Thronedream.View.Services
{
    /// <summary>
    /// Renders a raw concept image at the size the cards show it and writes it as a PNG file.
    /// </summary>
    public interface IConceptPreparationService
    {
        Task PrepareConceptAsync(string sourceResourcePath, string destPathRelativeToBase, int width, int height);
    }
}
