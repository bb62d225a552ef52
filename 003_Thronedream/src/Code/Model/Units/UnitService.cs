/*
 * Holds the unit rules used by the effects above. It converts between strength and value with a
 * precomputed, interpolated table. It also applies damage and healing, and drives the resumable
 * phase in which moved player units damage undefended locations. Every operation takes a GameState
 * and returns a new one, with the changed card written back through CardService and a
 * UnitModifyDamageStateChange appended. Callers must keep the returned state, and they chain these
 * calls the same way Bleed and the heal effect do.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Locations;
using Telmetra.Thronedream.Model.Units.Effects;
using Telmetra.Thronedream.Model.Zones;
using Telmetra.Thronedream.Model.Zones.Board;
using Telmetra.Thronedream.Utility.ConsoleVariables;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using UnityEngine;
using static Telmetra.Thronedream.Model.Locations.LocationService;

namespace Telmetra.Thronedream.Model.Units
{
    internal class UnitService : IUnitService
    {
        private readonly ICardService CardService;
        private readonly IZoneService ZoneService;
        private readonly IBoardService BoardService;
        private readonly ILocationService LocationService;
        private readonly IZoneChangingService ZoneChangingService;
        private readonly IEffectService EffectService;
        /// <summary>
        /// Entry s holds the value of s strength, for s from 0 to 99. It is filled once in the
        /// constructor, which is why the value console variables need a restart to take effect.
        /// </summary>
        private readonly ImmutableArray<double> ValueByStrength;

        public UnitService(
            IGameParameters gameParameters,
            ICardService cardService, 
            IZoneService zoneService, 
            IBoardService boardService,
            ILocationService locationService,
            IZoneChangingService zoneChangingService,
            IEffectService effectService,
            ValueScalingConsoleVar balanceValueScaling,
            ValueOfStrength valueOfStrength)
        {
            this.CardService = cardService ?? throw new ArgumentNullException(nameof(cardService));
            this.ZoneService = zoneService ?? throw new ArgumentNullException(nameof(zoneService));
            this.BoardService = boardService ?? throw new ArgumentNullException(nameof(boardService));
            this.LocationService = locationService ?? throw new ArgumentNullException(nameof(locationService));
            this.ZoneChangingService = zoneChangingService ?? throw new ArgumentNullException(nameof(zoneChangingService));
            this.EffectService = effectService ?? throw new ArgumentNullException(nameof(effectService));


            // Formula: value(s) = valueOfStrength * s * scaling^(s-1), so entry 0 is always 0.
            // With defaults 1.25 and 1, value(4) = 5. With scaling 1.1, value(2) = 1.25 * 2 * 1.1
            // = 2.75.
            List<double> valueByStrength = new();
            var valueOfStrengthLocal = valueOfStrength.Value;
            var valueScaling = balanceValueScaling.Value;
            for(int strength = 0; strength < 100; ++strength)
            {
                valueByStrength.Add(valueOfStrengthLocal * strength * Math.Pow(valueScaling, strength - 1));
            }
            this.ValueByStrength = valueByStrength.ToImmutableArray();
        }

        // You need to restart the game after changing this value
        [ConsoleVar("Units_ValueOfStrength", 1.25f, "The gold cost of 1 military strength. You need to restart the game after setting this value.")]
        internal class ValueOfStrength : ConsoleVariableFloat
        {
            public ValueOfStrength() { }
        }

        [ConsoleVar("Units_ValueScaling", 1f, "1 = no scaling, >1 = More expensive cards are worth less, <1 = More expensive cards are worth more.")]
        internal class ValueScalingConsoleVar : ConsoleVariableFloat
        {
            public ValueScalingConsoleVar() { }
        }

        /// <summary>
        /// Linearly interpolates between neighbouring table entries on the magnitude, then restores
        /// the sign. The index is capped at 98 so index + 1 stays in range, and strengths above 99
        /// extrapolate along the last segment. With defaults, 2.5 gives 2.5 + (3.75 - 2.5) * 0.5 =
        /// 3.125, and -2.5 gives -3.125.
        /// </summary>
        public double CalculateValue(double strength)
        {
            var absStrength = Math.Abs(strength);
            var index = Math.Min((int)absStrength, ValueByStrength.Length - 2);
            var value = ValueByStrength[index] + (ValueByStrength[index + 1] - ValueByStrength[index]) * (absStrength - index);
            return Math.Sign(strength) * value;
        }

        /// <summary>
        /// Inverse of CalculateValue: it walks forward to the first segment whose upper entry is
        /// not below the value, then interpolates inside it. With defaults, 3.125 stops at index 2
        /// and gives 2 + 0.625 / 1.25 = 2.5. Values past the table's end extrapolate on the last
        /// segment.
        /// </summary>
        public double CalculateStrength(double value)
        {
            var absValue = Math.Abs(value);
            var index = 0;
            while (index < ValueByStrength.Length - 2 && ValueByStrength[index + 1] < absValue)
            {
                index++;
            }
            var strength = index + (absValue - ValueByStrength[index]) / (ValueByStrength[index + 1] - ValueByStrength[index]);
            return Math.Sign(value) * strength;
        }

        /// <summary>
        /// Example: strength 5 with 2 damage leaves 3 effective strength. A unit leaves play when
        /// this reaches 0.
        /// </summary>
        public int CalculateEffectiveStrength(Card card)
        {
            int effectiveStrength = card.Strength - card.Damage;
            return effectiveStrength;
        }

        /// <summary>
        /// Damage is clamped to the remaining effective strength, so damage never exceeds strength.
        /// Example: strength 5, damage 2, hit 4 is clamped to 3. Damage becomes 5, which equals
        /// strength, so the unit moves out of play. Only a surviving unit hit by a non-null source
        /// loses its immobile-until-attacked effect. Unlike DamageUnits, a zero amount is still
        /// recorded as a state change.
        /// </summary>
        public (GameState state, Card unit) DamageUnit(GameState state, Card unit, int damage, Card sourceCard)
        {
            if(unit.CardType != CardType.Unit)
            {
                throw new InvalidOperationException("The card must be a unit");
            }

            if(damage < 0)
            {
                throw new InvalidOperationException("Damage must be non-negative");
            }

            var effectiveStrength = CalculateEffectiveStrength(unit);

            // Prevent overkill
            damage = Math.Min(damage, effectiveStrength);

            unit = unit.WithDamage(unit.Damage + damage);
            state = CardService.Update(state, unit);

            var damageChange = new UnitModifyDamageStateChange(state, unit.ID, damage);
            state = state.AddStateChange(damageChange);

            if(unit.Damage == unit.Strength)
            {
                (state, unit) = ZoneChangingService.MoveCardToOutOfPlay(state, unit);
            } else if(sourceCard != null)
            {
                // Remove "Immobile until attacked" if this card was attacked
                var effect = EffectService.GetEffect<IUnitImmobileUntilAttackedEffect>(state, unit);
                if(effect != null)
                {
                    unit = EffectService.RemoveEffect(unit, effect);
                    state = CardService.Update(state, unit);
                }
            }

            return (state, unit);
        }

        /// <summary>
        /// Batch form of DamageUnit. All inputs are validated before any change, so a bad entry
        /// throws with the state untouched. Amounts that clamp to zero are skipped and record no
        /// change. The unit returned by MoveCardToOutOfPlay is discarded because the loop moves on
        /// to the next entry.
        /// </summary>
        public GameState DamageUnits(GameState state, IReadOnlyList<Card> units, IReadOnlyList<int> damages, Card sourceCard)
        {
            if(units.Count != damages.Count)
            {
                throw new ArgumentException($"The number of cards {units.Count} and damages {damages.Count} must be equal");
            }

            for(int i = 0; i < units.Count; ++i)
            {
                if(units[i].CardType != CardType.Unit)
                {
                    throw new ArgumentException($"All cards must be units, {units[i].Name} is {units[i].CardType}", nameof(units));
                }
            }

            for(int i = 0; i < damages.Count; ++i)
            {
                if(damages[i] < 0)
                {
                    throw new ArgumentException($"All damages must be non-negative, idx {i} is {damages[i]}", nameof(damages));
                }
            }

            for(int i = 0; i < units.Count; ++i)
            {
                var unit = units[i];
                var damage = damages[i];

                var effectiveStrength = CalculateEffectiveStrength(unit);

                // Prevent over-damaging
                var finalDamage = Math.Min(damage, effectiveStrength);

                if (finalDamage == 0)
                {
                    continue;
                }

                unit = unit.WithDamage(unit.Damage + finalDamage);
                state = CardService.Update(state, unit);

                var damageChange = new UnitModifyDamageStateChange(state, unit.ID, finalDamage);
                state = state.AddStateChange(damageChange);

                if(unit.Damage == unit.Strength)
                {
                    state = ZoneChangingService.MoveCardToOutOfPlay(state, unit).State;
                } else if(sourceCard != null)
                {
                    // Remove "Immobile until attacked" if this card was attacked
                    var effect = EffectService.GetEffect<IUnitImmobileUntilAttackedEffect>(state, unit);
                    if(effect != null)
                    {
                        unit = EffectService.RemoveEffect(unit, effect);
                        state = CardService.Update(state, unit);
                    }
                }
            }

            return state;
        }

        /// <summary>
        /// The heal is capped at current damage and recorded as a negative change. Example: 3
        /// damage healed by 5 applies 3, leaving 0 damage with a change of -3. A unit with no
        /// damage still records a change of 0.
        /// </summary>
        public (GameState state, Card unit) HealUnit(GameState state, Card card, int damage)
        {
            if(card.CardType != CardType.Unit)
            {
                throw new InvalidOperationException("The card must be a unit");
            }

            if(damage < 0)
            {
                throw new InvalidOperationException("Damage must be non-negative");
            }

            // Prevent over-healing
            damage = Math.Min(damage, card.Damage);

            card = card.WithDamage(card.Damage - damage);
            state = CardService.Update(state, card);

            var damageChange = new UnitModifyDamageStateChange(state, card.ID, -damage);
            state = state.AddStateChange(damageChange);

            return (state, card);
        }

        /// <summary>
        /// Go through each of the player's units in player's location (not the destination location) and have them damage the residents.
        /// </summary>
        /// <returns>True if there are not any more player units in a player location</returns>
        public (bool done, GameState state) StartOrContinuePlayerMovedPhase(GameState state)
        {
            // Resumes at state.StepIteration and damages at most one location per call. The first
            // player unit on a location not owned by the player, with no opposing unit there,
            // damages it by the unit's effective strength. The call then returns false with the
            // index of the next unit stored. Resuming by index relies on GetCards returning the
            // units in the same order on each call.
            var playerAssaultUnits = ZoneService.GetCards(state, CardType.Unit, CardZone.Player, CardOwnershipQuery.Player);

            for(int i = state.StepIteration; i < playerAssaultUnits.Length; i++)
            {
                var unit = playerAssaultUnits[i];

                var unitPos = unit.BoardPosition;
                var locationCard = BoardService.GetLocationCard(state, unitPos);
                if(!locationCard.IsOwnedByPlayer)
                {
                    var location = BoardService.GetResidentCards(state, unitPos);

                    // Any non-player unit among the residents defends the location, so this unit
                    // skips it and the scan continues.
                    var opponentUnits = false;
                    for(int j = 0; j < location.Length; j++)
                    {
                        var resident = location[j];
                        if(resident.CardType == CardType.Unit && !resident.IsOwnedByPlayer)
                        {
                            opponentUnits = true;
                            break;
                        }
                    }

                    if(!opponentUnits)
                    {
                        var effectiveStrength = CalculateEffectiveStrength(unit);

                        (state, _) = LocationService.DamageLocation(state, locationCard, effectiveStrength);

                        return (false, state.WithStepIteration(i + 1));
                    }
                }
            }

            // Resetting the step index lets the next phase that uses StepIteration start from
            // zero.
            state = state.WithStepIteration(0);
            return (true, state);
        }

    }
}
