/*
 * Bundles the inputs an effect is synthesized against: the game state, where the effect sits, the
 * card it belongs to, the effects placed alongside it and an optional project cost. The fields are
 * readonly, and WithLocation and WithPeerEffects return new copies that change one field, so one
 * context can be reused while the location or peers vary. EffectOwner works out from the location
 * alone which side, Threat or Player, owns the effect.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Cards.Generation.Synthesis;
using System;
using System.Collections.Immutable;

namespace Telmetra.Thronedream.Model.Effects.Synthesis
{
    class EffectSynthesisContext
    {
        public readonly GameState State;
        public readonly EffectLocation Location;
        public readonly Card BaseCard;
        /// <summary>
        /// Effects already chosen for the same card; the three-argument constructor makes this an
        /// empty list.
        /// </summary>
        public readonly ImmutableList<IEffect> PeerEffects;
        /// <summary>
        /// Null unless a cost was passed to the five-argument constructor; both copy methods carry
        /// it over unchanged.
        /// </summary>
        public readonly ResourceAmount? ProjectCost;

        public EffectSynthesisContext( GameState state, EffectLocation location, Card baseCard, ImmutableList<IEffect> peerEffects, ResourceAmount? projectCost )
        {
            State = state;
            Location = location;
            BaseCard = baseCard;
            PeerEffects = peerEffects;
            ProjectCost = projectCost;
        }

        /// <summary>
        /// Starts a fresh context with no peer effects and no project cost.
        /// </summary>
        public EffectSynthesisContext( GameState state, EffectLocation location, Card baseCard )
            : this(state, location, baseCard, ImmutableList<IEffect>.Empty, null)
        {
        }

        /// <summary>
        /// Recomputed from Location on every read rather than stored. For example,
        /// Planning_Location gives Player and Threat_ConditionGlobal_OnTimer gives Threat.
        /// </summary>
        public CardOwner EffectOwner
        {
            get
            {
                // Every listed Threat_ location maps to Threat, and every listed Planning_ and
                // Event_ location maps to Player, negative events included.
                switch ( Location )
                {
                    case EffectLocation.Threat_Unit: return CardOwner.Threat;
                    case EffectLocation.Threat_Action: return CardOwner.Threat;

                    case EffectLocation.Threat_ConditionLocal_Ongoing: return CardOwner.Threat;
                    case EffectLocation.Threat_ConditionLocal_Ongoing_Removable: return CardOwner.Threat;
                    case EffectLocation.Threat_ConditionLocal_OnTimer: return CardOwner.Threat;
                    case EffectLocation.Threat_ConditionLocal_Removal: return CardOwner.Threat;

                    case EffectLocation.Threat_ConditionGlobal_Ongoing: return CardOwner.Threat;
                    case EffectLocation.Threat_ConditionGlobal_Ongoing_Removable: return CardOwner.Threat;
                    case EffectLocation.Threat_ConditionGlobal_OnTimer: return CardOwner.Threat;
                    case EffectLocation.Threat_ConditionGlobal_Removal: return CardOwner.Threat;

                    case EffectLocation.Planning_Unit: return CardOwner.Player;
                    case EffectLocation.Planning_Location: return CardOwner.Player;
                    case EffectLocation.Planning_Location_Secondary: return CardOwner.Player;
                    case EffectLocation.Planning_Character: return CardOwner.Player;
                    case EffectLocation.Planning_Character_Loyalty: return CardOwner.Player;
                    case EffectLocation.Planning_Action: return CardOwner.Player;

                    case EffectLocation.Planning_ConditionLocal: return CardOwner.Player;
                    case EffectLocation.Planning_ConditionGlobal: return CardOwner.Player;

                    case EffectLocation.Event_LoyaltyEffect: return CardOwner.Player;
                    case EffectLocation.Event_Positive: return CardOwner.Player;
                    case EffectLocation.Event_Negative: return CardOwner.Player;
                    case EffectLocation.Event_PositiveAndNegative: return CardOwner.Player;

                    case EffectLocation.Event_Positive_Pivotal: return CardOwner.Player;
                    case EffectLocation.Event_Negative_Pivotal: return CardOwner.Player;
                    case EffectLocation.Event_PositiveAndNegative_Pivotal: return CardOwner.Player;

                    // Any EffectLocation without a case here throws, so a new location value needs
                    // its own case before EffectOwner can be read for it.
                    default: throw new NotImplementedException();
                }
            }
        }

        /// <summary>
        /// Passes the other four fields through as they are, including the same peer list
        /// reference.
        /// </summary>
        public EffectSynthesisContext WithLocation( EffectLocation location )
        {
            return new EffectSynthesisContext(State, location, BaseCard, PeerEffects, ProjectCost);
        }

        /// <summary>
        /// Replaces only the peer list; state, location, card and cost are passed through.
        /// </summary>
        public EffectSynthesisContext WithPeerEffects( ImmutableList<IEffect> peerEffects )
        {
            return new EffectSynthesisContext(State, Location, BaseCard, peerEffects, ProjectCost);
        }
    }
}
