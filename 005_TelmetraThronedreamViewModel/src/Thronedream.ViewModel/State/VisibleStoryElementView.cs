/*
 * Immutable display record for one story participant: a name, tooltip, portrait path and card
 * view, all copied into readonly fields by the constructor.
 */
using Telmetra.Utility;

namespace Telmetra.Thronedream.ViewModel.State;

public class VisibleStoryElementView
{
    public readonly string Name;
    public readonly string Tooltip;
    public readonly string PortraitFilePath;
    public readonly CardView CardView;

    public VisibleStoryElementView(string name, string tooltip, string portraitFilePath, CardView cardView)
    {
        Name = name;
        Tooltip = tooltip;
        PortraitFilePath = portraitFilePath;
        CardView = cardView;
    }
}
