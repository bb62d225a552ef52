namespace Telmetra.Thronedream.Core {
    // The value is the index of the story mode in the new game menu; the other names are other names for these levels.
    public enum NarrativeLevel {
        Core = 0,
        Simple = Core,
        Passive = Core,
        None = Core,
        Novel = Core,
        FistfulOfCards = Core,

        Balanced = 1,
        Normal = Balanced,
        Low = Balanced,
        OpenerOnly = Balanced,
        NonCharactersOnly = Balanced,

        Full = 2,
        Complicated = Full,
        FullStory = Full,
        Legendary = Full,
        Default = Full
    }
}
