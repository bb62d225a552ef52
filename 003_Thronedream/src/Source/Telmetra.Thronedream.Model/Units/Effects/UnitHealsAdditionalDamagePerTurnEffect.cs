/*
 * Represents a regeneration effect on a unit that holds the healed amount X and an optional
 * location card ID, where -1 means no specific location. It supplies description text, a single
 * fixed player explanation, and a core effect that is built from SpecificLocationID alone.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Core.Effects;
using Microsoft.Extensions.DependencyInjection;

namespace Telmetra.Thronedream.Model.Units.Effects;

internal class UnitHealsAdditionalDamagePerTurnEffect : EffectBase
{
    private static readonly List<string> _PlayerExplanations = new()
    {
        "<title><regenerates> Regenerates X</title> - At end of turn, this unit heals X damage",
    };

    public int Amount { get; }

    /// <summary>
    /// When the ID equals the declared default of -1, serialization omits it, and the
    /// JsonConstructor parameter default of -1 restores it on load.
    /// </summary>
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
    [System.ComponentModel.DefaultValue(-1)]
    public int SpecificLocationID { get; }

    [JsonConstructor]
    public UnitHealsAdditionalDamagePerTurnEffect(int amount, double value, int specificLocationID = -1) : base(value)
    {
        Amount = amount;
        SpecificLocationID = specificLocationID;
    }

    public override string GetDescription(EffectContext context)
    {
        if (SpecificLocationID != -1)
        {
            // The location's name is resolved from the current state through ICardService, so an
            // ID of 5 renders as "+2<regenerates> at " followed by card 5's name.
            var location = context.ServiceProvider.GetRequiredService<ICardService>().GetCard(context.State, SpecificLocationID);
            return $"+{Amount}<regenerates> at {location.Name}";
        }
        return $"{Amount}<regenerates>";
    }

    public override IReadOnlyList<string> GetPlayerExplanation(EffectContext context) => _PlayerExplanations;

    public override IEffectCore ToEffectCore(EffectContext context) => new UnitHealsAdditionalDamagePerTurnEffectCore(SpecificLocationID);
}
