namespace Telmetra.Thronedream.Model.Acts.Goals
{
    // The cost variants of a resource goal; their names are the console variables' variants.
    public enum ActGoalCostOptions
    {
        Gold,
        Supplies,
        Influence,
        GoldWithWinConstraint,
        SuppliesWithWinConstraint,
        InfluenceWithWinConstraint
    }
}
