/*
 * Holds one effect's contribution to a resource generation pass: the amount it added, the card
 * that carried it and the explanatory text, all fixed at construction.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;

namespace Telmetra.Thronedream.Model.Resources
{
    public class ResourceEffectTriggerResult
    {
        public readonly ResourceAmount AmountGenerated;
        public readonly Card Card;
        public readonly string EffectText;

        public ResourceEffectTriggerResult(ResourceAmount amountGenerated, Card card, string effectText)
        {
            this.AmountGenerated = amountGenerated;
            this.Card = card;
            this.EffectText = effectText;
        }
    }
}
