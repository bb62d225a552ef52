/*
 * Pairs a card view with a description of the effect it applies, a player-facing explanation, and
 * whether the effect favours the player; all four fields are fixed at construction.
 */
namespace Telmetra.Thronedream.ViewModel.State
{
    public class CardEffectView
    {
        public readonly CardView Card;
        public readonly string EffectDescription;
        public readonly string EffectPlayerExplanation;
        public readonly bool IsPlayerAdvantagingEffect;

        public CardEffectView(CardView card, string effectDescription, string effectPlayerExplanation, bool isPlayerAdvantagingEffect)
        {
            Card = card;
            EffectDescription = effectDescription;
            EffectPlayerExplanation = effectPlayerExplanation;
            IsPlayerAdvantagingEffect = isPlayerAdvantagingEffect;
        }
    }
}
