namespace Telmetra.Thronedream.Model.Acts.Goals
{
    // The completion threat delta variants of a resource goal; their names are the console variables' variants.
    public enum ActGoalCompletionThreatDeltaOptions
    {
        Gold,
        Supplies,
        Influence
    }
}
