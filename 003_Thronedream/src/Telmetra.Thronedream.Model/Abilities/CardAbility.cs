/*
 * Describes one card ability: an ID, name and cost, whether using it exerts the card, and the
 * extra input it needs. Its trigger maps a GameState, the card and an optional board position to a
 * new GameState. The first constructor makes an ability with no position list and no instruction
 * texts. The second makes one aimed at a board position: it fixes AdditionalInput to
 * DetermineLocation and carries the allowed positions, each paired with its validity explanation,
 * plus the instruction texts.
 */
using System;
using System.Collections.Immutable;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;

namespace Telmetra.Thronedream.Model.Abilities {
    public class CardAbility {

        /// <summary>
        /// Produces the instruction text for one specific target card.
        /// </summary>
        public delegate string GetSpecificTargetInstruction(Card target);

        public readonly int ID;
        public readonly string Name;
        public readonly ResourceAmount Cost;
        public readonly bool ExertsCard;
        public readonly AdditionalInput AdditionalInput;
        public readonly ImmutableArray<(BoardPos, ValidityExplanation)> ValidPositions;
        public readonly Func<GameState, Card, BoardPos?, GameState> Trigger;
        public readonly string Instruction;
        public readonly GetSpecificTargetInstruction GetTargetInstruction;

        /// <summary>
        /// Instruction and GetTargetInstruction are left null here, so readers of an ability built
        /// this way must allow for null.
        /// </summary>
        public CardAbility(int id, string name, ResourceAmount cost, bool exertsCard, AdditionalInput additionalInput,
                           Func<GameState, Card, BoardPos?, GameState> trigger) {
            ID = id;
            Name = name;
            Cost = cost;
            ExertsCard = exertsCard;
            AdditionalInput = additionalInput;
            // Uses an empty array rather than a default one, because enumerating a default
            // ImmutableArray throws.
            ValidPositions = ImmutableArray<(BoardPos, ValidityExplanation)>.Empty;
            Trigger = trigger;
        }

        // An ability aimed at one of the given board positions.
        public CardAbility(int id, string name, ResourceAmount cost, bool exertsCard, ImmutableArray<(BoardPos, ValidityExplanation)> additionalInput,
                           Func<GameState, Card, BoardPos?, GameState> trigger, string additionalInputInstruction, GetSpecificTargetInstruction getSpecificTargetInstruction) {
            ID = id;
            Name = name;
            Cost = cost;
            ExertsCard = exertsCard;
            // Here AdditionalInput names the enum type, not the field, so every ability built this
            // way asks for a location.
            AdditionalInput = AdditionalInput.DetermineLocation;
            // The parameter called additionalInput holds the candidate positions, not an
            // AdditionalInput value.
            ValidPositions = additionalInput;
            Trigger = trigger;
            Instruction = additionalInputInstruction;
            GetTargetInstruction = getSpecificTargetInstruction;
        }
    }
}
