/*
 * Blocks units from entering or leaving the location card that carries the effect. Two flags
 * choose whether player units, threat units or both are blocked. The same check answers both the
 * move-in and move-out queries from IMovementPreventingEffect, and the flags are carried over into
 * the core form built by ToEffectCore. Descriptions and explanations exist only for the all-units
 * and player-only cases.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.Effects;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Zones.Board;
using System;
using System.Collections.Generic;

namespace Telmetra.Thronedream.Model.Locations.Effects
{
    public class UnitsCannotMoveThroughLocationEffect : EffectBase, IMovementPreventingEffect
    {
        public readonly bool EffectsPlayerUnits;
        public readonly bool EffectsThreatUnits;

        public UnitsCannotMoveThroughLocationEffect(double value, bool effectsPlayerUnits, bool effectsThreatUnits) : base(value)
        {
            this.EffectsPlayerUnits = effectsPlayerUnits;
            this.EffectsThreatUnits = effectsThreatUnits;
        }

        public override string GetDescription(EffectContext context)
        {
            if (EffectsPlayerUnits && EffectsThreatUnits)
            {
                return "Units cannot move here";
            }
            else if (EffectsPlayerUnits)
            {
                return "Player units cannot move here";
            }
            else
            {
                // When only threat units are blocked, no description is shown. The same holds if
                // neither flag is set.
                return null;
            }
        }

        private static readonly List<string> _PlayerExplanations = new List<string>()
        {
            "<title>Units Cannot Move Here</title> - Units cannot move either into or out of this location."
        };
        private static readonly List<string> _PlayerExplanations_PlayerOnly = new List<string>()
        {
            "<title>Player Units Cannot Move Here</title> - Player units cannot move either into or out of this location."
        };
        public override IReadOnlyList<string> GetPlayerExplanation(EffectContext context)
        {
            if (EffectsPlayerUnits && EffectsThreatUnits)
            {
                return _PlayerExplanations;
            }
            else if (EffectsPlayerUnits)
            {
                return _PlayerExplanations_PlayerOnly;
            }
            // As with the description, the threat-only case gets no explanation text.
            return null;
        }

        public override IEffectCore ToEffectCore(EffectContext context)
        {
            return new UnitsCannotMoveThroughLocationEffectCore(EffectsPlayerUnits, EffectsThreatUnits);
        }

        public bool CouldMoveOutOf(GameState state, Card effectCard, Card card, BoardPos boardPosition, IServiceProvider serviceProvider)
        {
            return CouldMoveInOrOutOf(effectCard, card, boardPosition);
        }

        public bool CouldMoveInto(GameState state, Card effectCard, Card card, BoardPos boardPosition, IServiceProvider serviceProvider)
        {
            return CouldMoveInOrOutOf(effectCard, card, boardPosition);
        }

        /// <summary>
        /// This returns false only when the checked position is this location's own position, the
        /// moving card is a unit, and its owner side is flagged. For example, with
        /// EffectsPlayerUnits true and EffectsThreatUnits false, a threat unit there returns true
        /// and a player unit returns false. Any non-unit card, or any other position, always
        /// returns true.
        /// </summary>
        private bool CouldMoveInOrOutOf(Card effectCard, Card card, BoardPos boardPosition)
        {
            if (effectCard.BoardPosition == boardPosition && card.CardType == CardType.Unit)
            {
                if ((card.IsOwnedByPlayer && EffectsPlayerUnits) || (!card.IsOwnedByPlayer && EffectsThreatUnits))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
