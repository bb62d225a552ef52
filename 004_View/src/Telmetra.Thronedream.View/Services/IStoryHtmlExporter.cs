/*
 * Writes the given story elements to a file as an HTML document, asynchronously.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Telmetra.Thronedream.ViewModel.State;

namespace Telmetra.Thronedream.View.Services
{
    public interface IStoryHtmlExporter
    {
        Task ExportToHtml(string filePath, IReadOnlyList<StoryElementView> storyElements);
    }
}
