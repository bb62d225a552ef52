/*
 * Current totals and per-turn rates for gold, supplies and influence, each rate paired with an
 * explanation string. All nine values are readonly and copied straight from the constructor.
 */
namespace Telmetra.Thronedream.ViewModel.State
{
    public class MetricsView
    {
        public readonly int Gold;
        /// <summary>
        /// Per-turn values are stored as given, with no range check; nothing here adds them to the
        /// totals.
        /// </summary>
        public readonly int GoldPerTurn;
        public readonly string GoldPerTurnExplanation;
        public readonly int Supplies;
        public readonly int SuppliesPerTurn;
        public readonly string SuppliesPerTurnExplanation;
        public readonly int Influence;
        public readonly int InfluencePerTurn;
        public readonly string InfluencePerTurnExplanation;

        public MetricsView(int gold, int goldPerTurn, string goldPerTurnExplanation, int supplies, int suppliesPerTurn, string suppliesPerTurnExplanation, int influence, int influencePerTurn, string influencePerTurnExplanation)
        {
            Gold = gold;
            GoldPerTurn = goldPerTurn;
            GoldPerTurnExplanation = goldPerTurnExplanation;
            Supplies = supplies;
            SuppliesPerTurn = suppliesPerTurn;
            SuppliesPerTurnExplanation = suppliesPerTurnExplanation;
            Influence = influence;
            InfluencePerTurn = influencePerTurn;
            InfluencePerTurnExplanation = influencePerTurnExplanation;
        }
    }
}
