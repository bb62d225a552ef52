/*
 * Builds the candidate loyalty-change effects offered during effect synthesis, one for each
 * player-owned character on the board and each direction, -1 or +1. Peer effects can cancel the
 * whole result: an existing mutually exclusive loyalty effect returns an empty list. So does a
 * base card that is neither an action nor a character when there are no peers yet. Each
 * candidate's value comes from a console variable and must fall within the requested range.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Characters.Loyalty;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Effects.Synthesis;
using Telmetra.Thronedream.Model.Zones;
using Telmetra.Thronedream.Model.Zones.Board;
using Telmetra.Thronedream.Utility.ConsoleVariables;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Telmetra.Thronedream.Model.Characters.Loyalty;

internal class OnPlaySpecificCharacterGetsLoyaltyModifierEffectFactory : IEffectFactory
{
    private readonly IGameParameters GameParameters;
    private readonly IZoneService ZoneService;

    private readonly LoyaltyValueOfMinusOne LoyaltyValueOfMinusOne;
    private readonly LoyaltyValueOfPlusOne LoyaltyValueOfPlusOne;

    public OnPlaySpecificCharacterGetsLoyaltyModifierEffectFactory(
        IGameParameters gameParameters, IZoneService zoneService, IConsoleVariables consoleVariables)
    {
        GameParameters = gameParameters;
        ZoneService = zoneService;
        // The value for each direction is read from these objects each time CreateEffects runs.
        LoyaltyValueOfMinusOne = consoleVariables.GetVar<LoyaltyValueOfMinusOne>();
        LoyaltyValueOfPlusOne = consoleVariables.GetVar<LoyaltyValueOfPlusOne>();
    }

    public List<IEffect> CreateEffects(double minValue, double maxValue, EffectSynthesisContext effectContext)
    {
        List<IEffect> effects = new List<IEffect>();

        // This tests the marker interface rather than this concrete type, so any peer that
        // implements it blocks every candidate here.
        bool alreadyHaveThisEffectType = effectContext.PeerEffects
            .Any(e => e is IMutuallyExclusiveLoyaltyEffect);

        if (alreadyHaveThisEffectType)
            return effects;

        int peerEffectsCount = effectContext.PeerEffects.Count;
        // With no peers yet, this effect would stand alone on the card, which is allowed only for
        // action and character base cards.
        if (peerEffectsCount == 0
            && effectContext.BaseCard.CardType != CardType.Action
            && effectContext.BaseCard.CardType != CardType.Character)
            return effects;

        ImmutableArray<Card> characterCards = ZoneService.GetCards(
            effectContext.State,
            Core.CardType.Character,
            CardZone.Board,
            CardOwnershipQuery.Player);

        foreach (Card card in characterCards)
        {
            // The loop runs over -1, 0 and +1 and skips 0, leaving two directions per character.
            for (int amount = -1; amount <= 1; amount++)
            {
                if (amount == 0)
                    continue;

                // A raise is not offered for a character already at the maximum, but a lowering
                // still is. For example, two characters with one at the maximum give three
                // candidates before the value filter.
                if (amount > 0 && card.Loyalty == GameParameters.MaxCharacterLoyalty)
                    continue;

                float value = amount == -1
                    ? LoyaltyValueOfMinusOne.Value
                    : LoyaltyValueOfPlusOne.Value;

                // Both bounds are inclusive, so a value equal to minValue or maxValue is kept.
                if (value < minValue || value > maxValue)
                    continue;

                OnPlaySpecificCharacterGetsLoyaltyModifierEffect effect = new OnPlaySpecificCharacterGetsLoyaltyModifierEffect(value, card.ID, amount);
                effects.Add(effect);
            }
        }

        return effects;
    }
}
