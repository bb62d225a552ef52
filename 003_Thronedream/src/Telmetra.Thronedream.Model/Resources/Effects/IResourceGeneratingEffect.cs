/*
 * An effect that exposes a potential resource amount and computes the actual amount, with a
 * description, for a given state and card.
 */
using System;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Effects;

namespace Telmetra.Thronedream.Model.Resources.Effects
{
    /// <summary>An effect that generates resources each turn.</summary>
    public interface IResourceGeneratingEffect : IEffect
    {
        ResourceAmount PotentialResourceGenerationAmount { get; }

        (ResourceAmount Amount, string Description) CalculateResourceGeneration(GameState state, Card card, IServiceProvider serviceProvider);
    }
}
