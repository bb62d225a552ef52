/*
 * Keeps a unit immobile for NumTurns turns, as a zero-value effect sharing
 * IUnitImmobileUntilAttackedEffect with the until-attacked effect. Instances are not modified in
 * place: WithOneLessTurn returns a new effect whose count is one lower.
 */
using System.Collections.Generic;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Core.Effects;

namespace Telmetra.Thronedream.Model.Units.Effects;

internal class UnitInitiallyImmobileEffect : EffectBase, IUnitImmobileUntilAttackedEffect
{
    public readonly int NumTurns;

    public UnitInitiallyImmobileEffect(int numTurns) : base(0)
    {
        NumTurns = numTurns;
    }

    /// <summary>
    /// A count of 1 reads "Immobile this turn", and any other count, including 0, uses the plural
    /// form, such as "Immobile for 2 turns".
    /// </summary>
    public override string GetDescription(EffectContext context) => NumTurns == 1 ? "Immobile this turn" : $"Immobile for {NumTurns} turns";

    private static readonly List<string> PlayerExplanation = new()
    {
        "<title>Immobile for X turns</title> - This unit will not move for the first X turns that it is in play. This effect is removed if the unit is dealt damage by another card.",
    };

    public override IReadOnlyList<string> GetPlayerExplanation(EffectContext context) => PlayerExplanation;

    public override IEffectCore ToEffectCore(EffectContext context) => new UnitInitiallyImmobileEffectCore();

    public UnitInitiallyImmobileEffect WithOneLessTurn()
    {
        // A count of 2 becomes 1 and a count of 1 becomes 0; the count is not clamped here.
        return new UnitInitiallyImmobileEffect(NumTurns - 1);
    }
}
