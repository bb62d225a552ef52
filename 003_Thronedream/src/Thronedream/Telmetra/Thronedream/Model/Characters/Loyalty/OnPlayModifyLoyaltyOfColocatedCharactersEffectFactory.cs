/*
 * Offers colocated-loyalty effects during effect synthesis, each lowering the loyalty of the
 * characters that share the played card's board position by 1 to 4. Nothing is offered when a peer
 * of that effect type is already present or when the player has no character on the board. Values
 * grow linearly with the console variable for a loyalty change of minus one.
 */
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Characters.Loyalty;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Effects.Synthesis;
using Telmetra.Thronedream.Model.Zones;
using Telmetra.Thronedream.Model.Zones.Board;
using Telmetra.Thronedream.Utility.ConsoleVariables;
using System.Collections.Generic;
using System.Linq;

namespace Telmetra.Thronedream.Model.Characters.Loyalty;

internal class OnPlayModifyLoyaltyOfColocatedCharactersEffectFactory : IEffectFactory
{
    private readonly IGameParameters GameParameters;
    private readonly IZoneService ZoneService;
    /// <summary>
    /// Only the minus-one value is kept, because this factory creates only lowering effects.
    /// </summary>
    private readonly LoyaltyValueOfMinusOne LoyaltyValueOfMinusOne;

    public OnPlayModifyLoyaltyOfColocatedCharactersEffectFactory (
        IGameParameters gameParameters, IZoneService zoneService, IConsoleVariables consoleVariables)
    {
        GameParameters = gameParameters;
        ZoneService = zoneService;
        LoyaltyValueOfMinusOne = consoleVariables.GetVar<LoyaltyValueOfMinusOne>();
    }

    public List<IEffect> CreateEffects (double minValue, double maxValue, EffectSynthesisContext effectContext)
    {
        bool alreadyHaveThisEffectType = effectContext.PeerEffects
            .Any(e => e is OnPlayModifyLoyaltyOfColocatedCharactersEffect);

        if (alreadyHaveThisEffectType)
            return new List<IEffect>();

        // This counts player-owned characters anywhere on the board, not at any particular
        // position.
        int charactersCount = ZoneService.GetCards(
            effectContext.State,
            Core.CardType.Character,
            CardZone.Board,
            CardOwnershipQuery.Player).Length;

        if (charactersCount == 0)
            return new List<IEffect>();

        // The amount range 1 to 4 is negated in the constructor lambda, so created effects carry
        // Amount -1 through -4. Each effect's value is GetValueOfMinus of the positive amount.
        return EffectFactoryHelper.GetEffects(
            GetValueOfMinus, minValue, maxValue,
            amount => new OnPlayModifyLoyaltyOfColocatedCharactersEffect(GetValueOfMinus(amount), -amount),
            minAmount: 1, maxAmount: 4).ToList();
    }

    /// <summary>
    /// The value is linear in the amount: a minus-one value of v gives 3v for a change of -3.
    /// </summary>
    private double GetValueOfMinus (int amount)
        => LoyaltyValueOfMinusOne.Value * amount;
}
