/*
 * Immutable display data for one card: identity and version, type, owner side, the four edge
 * connectors, colours, texts, cost, strength with its modifier, damage, loyalty and exertion
 * state, and a dependency image with its own border colour. The constructor copies every argument
 * into a readonly field without checks, so a card that changes must be shown through a new
 * CardView.
 */
using System;
using Telmetra.Thronedream.Model.Characters.Loyalty;
using UnityEngine;

namespace Telmetra.Thronedream.ViewModel.State
{
    public class CardView
    {
        /// <summary>
        /// Closed and OpenContested are aliases with the same values as None and Blocked, so there
        /// are only three distinct states. A switch cannot list an alias and its original as
        /// separate cases, and comparisons cannot tell them apart.
        /// </summary>
        public enum ConnectorState { None, Blocked, Open, Closed = None, OpenContested = Blocked }
        /// <summary>
        /// Only the first nine members have distinct values, and every later name is an alias of
        /// one of them. For example, Hero equals Character, and both Condition and
        /// CharacterLocalCondition equal ConditionLocal.
        /// </summary>
        public enum Type
        {
            Location,
            Unit,
            Character,
            Action,
            ConditionLocal,
            ConditionGlobal,
            EventOutcomePositive,
            EventOutcomeNegative,
            EventOutcomeAmbiguous,
            CharacterLocation = Location,
            CharacterUnit = Unit,
            CharacterAction = Action,
            CharacterLocalCondition = ConditionLocal,
            CharacterGlobalCondition = ConditionGlobal,
            EventOutcomeBeneficial = EventOutcomePositive,
            EventOutcomeHarmful = EventOutcomeNegative,
            Condition = ConditionLocal,
            Hero = Character
        }

        public readonly int CardID;
        public readonly int Version;
        public readonly Type CardType;
        public readonly bool IsPlayer;
        public readonly ConnectorState TopConnector;
        public readonly ConnectorState BottomConnector;
        public readonly ConnectorState LeftConnector;
        public readonly ConnectorState RightConnector;
        public readonly Color BorderColor;
        public readonly string Name;
        public readonly string Text;
        public readonly string StatText;
        public readonly string FlavourText;
        public readonly string TooltipText;
        public readonly string ImageFilePath;
        public readonly string Cost;
        /// <summary>
        /// Strength and StrengthModifier are stored separately; this class does not combine them
        /// into a total.
        /// </summary>
        public readonly int Strength;
        public readonly int StrengthModifier;
        public readonly bool IsDamaged;
        /// <summary>
        /// IsFullyDamagedLocation is an independent flag and is not derived from IsDamaged or
        /// CardType here.
        /// </summary>
        public readonly bool IsFullyDamagedLocation;
        public readonly CardLoyalty LoyaltyState;
        public readonly int Loyalty;
        public readonly bool IsExerted;
        public readonly int NumCopiesCreatedOnPlay;
        /// <summary>
        /// The dependency image path and its border colour form a second picture with its own
        /// frame; the path is not checked for null.
        /// </summary>
        public readonly string DependencyImageFilePath;
        public readonly Color DependencyBorderColor;

        public CardView(int cardID, int version, Type cardType, bool isPlayer, ConnectorState topConnector, ConnectorState bottomConnector, ConnectorState leftConnector, ConnectorState rightConnector, Color borderColor, string name, string text, string statText, string flavourText, string tooltipText, string imageFilePath, string cost, int strength, int strengthModifier, bool isDamaged, bool isFullyDamagedLocation, CardLoyalty loyaltyState, int loyalty, bool isExerted, int numCopiesCreatedOnPlay, string dependencyImageFilePath, Color dependencyBorderColor)
        {
            CardID = cardID;
            Version = version;
            CardType = cardType;
            IsPlayer = isPlayer;
            TopConnector = topConnector;
            BottomConnector = bottomConnector;
            LeftConnector = leftConnector;
            RightConnector = rightConnector;
            BorderColor = borderColor;
            Name = name;
            Text = text;
            StatText = statText;
            FlavourText = flavourText;
            TooltipText = tooltipText;
            ImageFilePath = imageFilePath;
            Cost = cost;
            Strength = strength;
            StrengthModifier = strengthModifier;
            IsDamaged = isDamaged;
            IsFullyDamagedLocation = isFullyDamagedLocation;
            LoyaltyState = loyaltyState;
            Loyalty = loyalty;
            IsExerted = isExerted;
            NumCopiesCreatedOnPlay = numCopiesCreatedOnPlay;
            DependencyImageFilePath = dependencyImageFilePath;
            DependencyBorderColor = dependencyBorderColor;
        }
    }
}
