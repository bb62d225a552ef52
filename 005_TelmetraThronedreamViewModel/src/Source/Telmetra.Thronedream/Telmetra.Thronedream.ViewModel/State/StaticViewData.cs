/*
 * Player character data for the view: portrait path, name, description and narrative level. Only
 * PCDescription has a public setter, so it is the one value that can change after construction.
 */
using Telmetra.Thronedream.Core;

namespace Telmetra.Thronedream.ViewModel.State
{
    public class StaticViewData
    {
        public string PortraitSpriteFilePath { get; private set; }
        public string PCName { get; private set; }
        public string PCDescription { get; set; }
        public NarrativeLevel NarrativeLevel { get; private set; }

        public StaticViewData(string portraitSpriteFilePath, string pcName, string pcDescription, NarrativeLevel narrativeLevel)
        {
            PortraitSpriteFilePath = portraitSpriteFilePath;
            PCName = pcName;
            PCDescription = pcDescription;
            NarrativeLevel = narrativeLevel;
        }
    }
}
