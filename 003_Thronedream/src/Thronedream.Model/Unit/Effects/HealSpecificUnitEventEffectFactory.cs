/*
 * Offers "heal a specific unit" event effects, one group for each damaged unit on the board that
 * the player owns. For each eligible unit, EffectFactoryHelper.GetEffects generates candidates
 * whose amounts run from 1 up to that unit's current damage. GetValue prices each candidate, and
 * all groups are joined into one list.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Effects.Synthesis;
using Telmetra.Thronedream.Model.Zones;
using Telmetra.Thronedream.Utility.ConsoleVariables;

namespace Telmetra.Thronedream.Model.Units.Effects;

internal class HealSpecificUnitEventEffectFactory : IEffectFactory
{
    private readonly IZoneService ZoneService;
    private readonly IUnitService UnitService;
    private readonly ValueMultiplierConsoleVar ValueMultiplier;

    public HealSpecificUnitEventEffectFactory(IZoneService zoneService, IUnitService unitService, IConsoleVariables consoleVariables)
    {
        ZoneService = zoneService;
        UnitService = unitService;
        ValueMultiplier = consoleVariables.GetVar<ValueMultiplierConsoleVar>();
    }

    public List<IEffect> CreateEffects(double minValue, double maxValue, EffectSynthesisContext effectContext)
    {
        var list = new List<IEffect>();
        var playerUnits = ZoneService.GetCards(effectContext.State, CardType.Unit, CardZone.Board, CardOwnershipQuery.Player);
        foreach (var unit in playerUnits)
        {
            // Units with no damage are skipped because there is nothing to heal. Units already
            // targeted by a peer heal are also skipped, so one card never holds two heals for the
            // same unit.
            if (unit.Damage == 0 || effectContext.PeerEffects.Any(x => x is HealSpecificUnitEventEffect eff && eff.SpecificCardID == unit.ID))
            {
                continue;
            }

            // Using unit.Damage as the upper bound keeps the heal from exceeding the current
            // damage: a unit with 3 damage yields amounts 1 to 3. The unit's position is captured
            // now, at creation time.
            var effects = EffectFactoryHelper.GetEffects(GetValue, minValue, maxValue, amount => new HealSpecificUnitEventEffect(GetValue(amount), amount, unit.ID, unit.BoardPosition), 1, unit.Damage);
            list.AddRange(effects);
        }
        return list;
    }

    private double GetValue(int amount)
    {
        // Pricing is linear before CalculateValue. With the default multiplier of 1.0, amount 3
        // becomes CalculateValue(3).
        return UnitService.CalculateValue(amount * ValueMultiplier.Value);
    }

    [ConsoleVar("Units_HealUnitInEvent_ValueMultiplier", 1.0f, "The value / cost of healing a specific unit in an event is X multiplied by this value.")]
    private class ValueMultiplierConsoleVar : ConsoleVariableFloat
    { }
}
