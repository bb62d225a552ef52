/*
 * Turns an immutable game state into the view objects the interface draws: the board grid, draft,
 * hand and condition cards, resource totals, the current event, combat, small event, act and an
 * append-only story log. GetViewState is the entry point and threads one shared set of image paths
 * through every builder, so the finished view lists each image it uses. Most builders end up in
 * GetCardView, which turns one card into display text, stats, connector states and dependency
 * notes. Images are looked up in a user cache folder by GetSpriteFilePath, and built-in resource
 * paths stand in whenever a cached file is missing.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model;
using Telmetra.Thronedream.Model.Acts;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Characters;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Events;
using Telmetra.Thronedream.Model.Locations;
using Telmetra.Thronedream.Model.Resources;
using Telmetra.Thronedream.Model.Story;
using Telmetra.Thronedream.Model.Text;
using Telmetra.Thronedream.Model.Units;
using Telmetra.Thronedream.Model.Zones.Board;
using Telmetra.Thronedream.ViewModel.LocationEffects;
using Telmetra.Thronedream.ViewModel.State;
using Telmetra.Utility;
using UnityEngine;

namespace Telmetra.Thronedream.ViewModel
{
    /// <summary>
    /// Holds no state of its own beyond the injected services, so every call rebuilds its views
    /// from the GameState passed in and results depend only on that state and the image cache on
    /// disk.
    /// </summary>
    class ViewMappingService : IViewMappingService
    {
        /// <summary>
        /// Every service is assigned once in the constructor and never reassigned; ServiceProvider
        /// is only passed on to story elements and act goal conditions that produce their own text.
        /// </summary>
        private readonly IServiceProvider ServiceProvider;
        private readonly IGameParameters GameParameters;
        private readonly IUserDataParameters UserDataParameters;
        private readonly ICardService CardService;
        private readonly IResourceService ResourceService;
        private readonly IBoardService BoardService;
        private readonly IUnitService UnitService;
        private readonly IGameService GameService;
        private readonly IGameQueryService GameQueryService;
        private readonly ILocationPillagedDeterminer LocationPillagedDeterminer;
        private readonly IEffectService EffectService;
        private readonly ILocationEffectService LocationEffectService;
        private readonly IModifiedCombatDamageCalculator BonusDamageCalculator;
        private readonly IEventService EventService;

        /// <summary>
        /// Stores each dependency without any null check, so a missing service only surfaces as an
        /// exception the first time a method that uses it runs.
        /// </summary>
        public ViewMappingService(
            IServiceProvider serviceProvider,
            IUserDataParameters userDataParameters,
            IGameParameters gameParameters,
            ICardService cardService,
            IResourceService resourceService,
            IBoardService boardService,
            IUnitService unitService,
            IGameService gameService,
            IGameQueryService gameQueryService,
            ILocationPillagedDeterminer locationPillagedDeterminer,
            IEffectService effectService,
            ILocationEffectService locationEffectService,
            IModifiedCombatDamageCalculator bonusDamageCalculator,
            IEventService eventService)
        {
            ServiceProvider = serviceProvider;
            UserDataParameters = userDataParameters;
            GameParameters = gameParameters;
            CardService = cardService;
            ResourceService = resourceService;
            BoardService = boardService;
            UnitService = unitService;
            GameService = gameService;
            GameQueryService = gameQueryService;
            LocationPillagedDeterminer = locationPillagedDeterminer;
            EffectService = effectService;
            LocationEffectService = locationEffectService;
            BonusDamageCalculator = bonusDamageCalculator;
            EventService = eventService;
        }

        /// <summary>
        /// Builds a complete view from the game state; when viewState is given, its existing story
        /// elements are kept and only newer story entries are mapped, so the log grows without
        /// re-rendering earlier entries.
        /// </summary>
        public ViewState GetViewState(GameState gameState, ViewState viewState)
        {
            // Shared by every builder below; each image path resolved while building the views is
            // added here and the set is copied into the result.
            var imageFilePaths = new HashSet<string>();

            var staticData = GetStaticViewData(gameState, imageFilePaths);
            var board = GetBoardView(gameState, imageFilePaths);
            // Left lazy on purpose: the cards are only mapped when ToImmutableArray runs inside
            // the argument list, which C# evaluates left to right, before imageFilePaths is
            // copied, so the draft images still end up in the set.
            var draftViews = gameState.DraftedCards.Select(c => GetCardView(c, gameState, imageFilePaths));
            var handViews = gameState.Hand.Select(c => GetCardView(CardService.GetCard(gameState, c), gameState, imageFilePaths)).ToImmutableArray();
            var conditionViews = gameState.ActiveConditions.Select(c => GetCardView(CardService.GetCard(gameState, c), gameState, imageFilePaths)).ToImmutableArray();
            var metricsView = GetMetricsView(gameState);
            var eventView = GetEventView(gameState, imageFilePaths);
            var combatDamageView = GetCombatDamageView(gameState, imageFilePaths);
            var smallEventView = GetSmallEventView(gameState, imageFilePaths);
            var actView = GetActView(gameState, imageFilePaths);

            // The first build has no prior view, so it starts the story log from an empty list and
            // supplies the two trailing values (-1 and false) that With does not take and that
            // later rebuilds carry over unchanged.
            if (viewState == null)
            {
                return new ViewState(
                    staticData,
                    board,
                    draftViews.ToImmutableArray(),
                    handViews,
                    conditionViews,
                    metricsView,
                    eventView,
                    smallEventView,
                    combatDamageView,
                    imageFilePaths.ToImmutableArray(),
                    AddElements(ImmutableList<StoryElementView>.Empty, gameState),
                    actView,
                    -1,
                    false);
            }

            return viewState.With(
                staticData,
                board,
                draftViews.ToImmutableArray(),
                handViews,
                conditionViews,
                metricsView,
                eventView,
                smallEventView,
                combatDamageView,
                imageFilePaths.ToImmutableArray(),
                AddElements(viewState.StoryElements, gameState),
                actView);
        }

        /// <summary>
        /// Returns two parallel lists in outcome order: entry i of cards is the card for outcome i,
        /// and entry i of relatedCards holds that outcome's related non-character story elements,
        /// already de-duplicated by name.
        /// </summary>
        public (IReadOnlyList<CardView> cards, IReadOnlyList<IReadOnlyList<VisibleStoryElementView>> relatedCards) GetAsOutcomeCards(
            GameState gameState,
            Event @event,
            HashSet<string> imageFilePaths = null)
        {
            var views = new List<CardView>();
            var relatedCardViews = new List<IReadOnlyList<VisibleStoryElementView>>();
            foreach (var outcome in @event.Outcomes)
            {
                var outcomeView = GetAsOutcomeCard(gameState, @event, outcome, imageFilePaths);
                views.Add(outcomeView);

                relatedCardViews.Add(GetViews(gameState,  outcome.RelatedNonCharacterCards, imageFilePaths));
            }

            return (views, relatedCardViews);
        }

        /// <summary>
        /// Builds a pseudo-card for one event outcome; it gets ID -1 and version 0, is not
        /// player-owned and has no connectors, stats, loyalty or dependency.
        /// </summary>
        private CardView GetAsOutcomeCard(GameState gameState, Event @event, EventOutcome outcome,
            HashSet<string> imageFilePaths = null)
        {

            // The sign of Polarity alone picks the card style: above zero is positive, below zero
            // negative, exactly zero stays ambiguous.
            var type = CardView.Type.EventOutcomeAmbiguous;
            if (outcome.Polarity > 0)
            {
                type = CardView.Type.EventOutcomePositive;
            }
            else if (outcome.Polarity < 0)
            {
                type = CardView.Type.EventOutcomeNegative;
            }

            var concept = EventService.GetOutcomeConcept(gameState, @event, outcome);

            // A concept without a code falls back to the literal code "fallback", so the resource
            // path built below is always a complete string.
            var code = concept.Code ?? "fallback";
            // The outcome's own cached image wins; only when it is absent or not on disk is the
            // concept resource used, and that resource path is recorded too.
            var imagePath = GetSpriteFilePath(outcome.ImageURL, imageFilePaths);
            if (imagePath == null) {
                imagePath = $"resource:Concepts/concept_{code}";
                imageFilePaths?.Add(imagePath);
            }
            string effectText = EffectService.WriteEffects(gameState, null, outcome.Effects.Cast<IEffect>().ToImmutableArray()).effectText;
            // Effect segments come wrapped in e tags; each boundary between two segments becomes a
            // half-size blank line and the remaining tags are dropped, so "<e>A</e><e>B</e>"
            // becomes "A<size=50%>\n\n</size>B".
            effectText = effectText.Replace("</e><e>", "<size=50%>\n\n</size>").Replace("<e>", "").Replace("</e>", "");
            string lowerText, title, lowerNarrative;
            // Concept mode is used unless the state is enriched and the narrative level is
            // NonCharactersOnly; in that mode the effect text itself becomes the large centred
            // title and the concept sentence sits below it.
            if (!gameState.IsEnriched || gameState.NarrativeLevel != NarrativeLevel.NonCharactersOnly)
            {
                lowerText = concept.Concept;
                // Bullets are removed here; the first replacement runs first so a bullet after a
                // line break becomes a blank line, turning "• A\n• B" into "A\n\nB".
                effectText = effectText.Replace("\n• ", "\n\n").Replace("• ", "");
                title = "<align=\"center\"><size=200%>" + effectText + "</size></align>";
                lowerNarrative = null;
            }
            else
            {
                // In the enriched NonCharactersOnly case the outcome's two narrative sentences are
                // split between the lower text and the lower narrative, with the effect text kept
                // at normal size as the title.
                lowerText = outcome.FirstSentence;
                title = effectText.Replace("• ", "");
                lowerNarrative = outcome.SecondSentence;
            }

            return new CardView(
                -1, 0,
                type,
                false,
                CardView.ConnectorState.None,
                CardView.ConnectorState.None,
                CardView.ConnectorState.None,
                CardView.ConnectorState.None,
                Color.black,
                lowerText,
                title,
                null,
                lowerNarrative,
                "",
                imagePath,
                "",
                0, 0,
                false,
                false,
                CardLoyalty.None,
                0,
                false,
                1,
                null,
                Color.black);
        }

        /// <summary>
        /// Maps one card to its full display form. When no path set is passed a private one is
        /// created, so images are still resolved but the caller never sees them. Every block that
        /// appends to description first adds a centred rule if text already exists, so sections are
        /// separated only between each other.
        /// </summary>
        public CardView GetCardView(Card card, GameState gameState, HashSet<string> imageFilePaths = null)
        {
            if (imageFilePaths == null)
            {
                imageFilePaths = new HashSet<string>();
            }

            // Starts as null rather than empty; C# string concatenation treats null as empty, so
            // the first += yields just the appended text.
            string description = null;

            // Any card type not matched by the checks below, such as Action, keeps the Action
            // style.
            var type = CardView.Type.Action;
            if (card.CardType == CardType.Location)
                type = CardView.Type.Location;
            if (card.CardType == CardType.Unit)
                type = CardView.Type.Unit;
            if (card.CardType == CardType.Character)
                type = CardView.Type.Character;
            if (card.CardType == CardType.LocalCondition)
                type = CardView.Type.ConditionLocal;
            if (card.CardType == CardType.GlobalCondition)
                type = CardView.Type.ConditionGlobal;

            var connectorStateLeft = GetConnectorState(card, gameState, AccessDirectionFlags.Left);
            var connectorStateRight = GetConnectorState(card, gameState, AccessDirectionFlags.Right);
            var connectorStateUp = GetConnectorState(card, gameState, AccessDirectionFlags.Up);
            var connectorStateDown = GetConnectorState(card, gameState, AccessDirectionFlags.Down);
            var nameAreaColor = Color.black;

            // Free cards show nothing. Otherwise each '>' that is followed by another character on
            // the same line gets a line break after it, so a resource string shaped like
            // "<x>2<y>1" becomes "<x>\n2<y>\n1" and stacks vertically, while a '>' at the very end
            // is left alone.
            var topRightText = card.Cost == ResourceAmount.Free ? "" :
                (Regex.Replace(TextEmbed.Resource(card.Cost), ">(?=.)", @">" + '\n'));

            // Falls back to a per-type default resource when the card's image is missing from the
            // cache; only the fallback path is added here because GetSpriteFilePath already
            // records the paths it finds.
            var imagePath = GetSpriteFilePath(card.ImageID, imageFilePaths);
            if (imagePath == null)
            {
                if (card.CardType == CardType.Location)
                {
                    imagePath = "resource:UI/default_location";
                }
                else if (card.CardType == CardType.Unit)
                {
                    imagePath = "resource:UI/default_unit";
                }
                else if (card.CardType == CardType.Character)
                {
                    imagePath = "resource:UI/default_character";
                }
                else if (card.CardType == CardType.LocalCondition)
                {
                    imagePath = "resource:UI/default_local_condition";
                }
                else if (card.CardType == CardType.GlobalCondition)
                {
                    imagePath = "resource:UI/default_global_condition";
                }
                else
                {
                    imagePath = "resource:UI/default_action";
                }

                imageFilePaths.Add(imagePath);
            }

            // Exerted rules text is shown for any exerted card, whoever owns it.
            if (card.IsExerted)
            {
                if (!string.IsNullOrEmpty(description)) description += "\n<align=\"center\">________</align>\n\n";
                description += "<size=125%>Exerted</size>\n\nUnits and characters enter play exerted. Cards become exerted when moved their full distance, or when using an <exert> ability. Exerted cards cannot move or use <exert> abilities. Cards unexert at the end of the turn.";
            }

            // Type explanations are only added for player-owned cards; a type outside the listed
            // ones adds an empty string, though the separator line has already been appended.
            if (card.IsOwnedByPlayer)
            {
                if (!string.IsNullOrEmpty(description)) description += "\n<align=\"center\">________</align>\n\n";

                description += card.CardType switch
                {
                    CardType.Action =>
                        "<size=125%>Action</size>\n\nActions are one-time use cards that are played from your hand. They are immediately discarded after use.",
                    CardType.Character =>
                        "<size=125%>Character</size>\n\nCharacter cards represent characters in your inner circle. You need characters to play cards away from your throne.\n- <loyalty> Loyalty: At 0, the character will abandon your cause. At 4, the character gains a bonus effect.\n- <move> Move: How far the character can move per turn.",
                    CardType.GlobalCondition =>
                        "<size=125%>Global Condition</size>\n\nGlobal conditions are cards with ongoing effects that impact the entire game.",
                    CardType.LocalCondition =>
                        "<size=125%>Local Condition</size>\n\nLocal conditions are cards that can upgrade a location. Each location can support up to one local condition.",
                    CardType.Location =>
                        "<size=125%>Location</size>\n\nLocations provide resources. You can only place a location if it has a complementary link to an existing location.\n- <defense> Defense: At 0, a location's effects are disabled.\n- <control> Control: Additional damage needed for threats to take over.",
                    CardType.Unit =>
                        "<size=125%>Unit</size>\n\nUnits defend your domain.\n- <strength> Strength: How much damage the unit will deal in combat, and how much damage it can take. At 0, the unit is destroyed.\n- <move> Move: How far the unit can move per turn.",
                    _ =>
                        ""
                };
            }

            string dependencyImagePath = null;
            var dependencyColor = Color.black;
            // A negative DependencyID means the card has no dependency; a dependency that GetCard
            // cannot find is skipped without adding any note.
            if (card.DependencyID >= 0)
            {
                var dependentCard = CardService.GetCard(gameState, card.DependencyID);
                if (dependentCard != null)
                {
                    dependencyImagePath = GetSpriteFilePath(dependentCard.ImageID, imageFilePaths);
                    if (dependencyImagePath == null)
                    {
                        dependencyImagePath = "resource:UI/default_character";
                    }

                    imageFilePaths.Add(dependencyImagePath);

                    // The dependency badge is grey once the depended-on card is out of play;
                    // otherwise one hex colour marks player-owned cards and another marks the
                    // rest, each parsed into dependencyColor.
                    if (dependentCard.Zone == CardZone.OutOfPlay)
                    {
                        dependencyColor = Color.gray;
                    }
                    else if (dependentCard.IsOwnedByPlayer)
                    {
                        ColorUtility.TryParseHtmlString("#D2B88F", out dependencyColor);
                    }
                    else
                    {
                        ColorUtility.TryParseHtmlString("#991B1B", out dependencyColor);
                    }

                    // Set only for dependencies whose type and ownership carry no rule, so the
                    // "already played" note below is not added to text that already says it has no
                    // effect.
                    bool isUnrelated = false;
                    if (!string.IsNullOrEmpty(description)) description += "\n<align=\"center\">________</align>\n\n";
                    if (dependentCard.CardType == CardType.Action)
                    {
                        description += $"<size=125%>Dependent on <i>{dependentCard.Name}</i></size> - This card will be discarded from your hand (if it has not already been played), if that action is played first.";
                    }
                    else if (dependentCard.CardType == CardType.Character)
                    {
                        description += $"<size=125%>Dependent on <i>{dependentCard.Name}</i></size> - This card will be discarded from your hand (if it has not already been played), if that character is destroyed.";
                    }
                    else if (dependentCard.CardType == CardType.Unit)
                    {
                        description += $"<size=125%>Dependent on <i>{dependentCard.Name}</i></size> - This card will be discarded from your hand (if it has not already been played), if that unit is destroyed.";
                    }
                    else if (dependentCard.CardType == CardType.Location)
                    {
                        // Location dependencies differ by origin: a location from an act discards
                        // this card when conquered or when the act ends, while any other location
                        // only blocks play while it is pillaged or out of the player's control.
                        if (dependentCard.CardSource == CardSource.Act)
                        {
                            description += $"<size=125%>Dependent on <i>{dependentCard.Name}</i></size> - This card will be discarded from your hand (if it has not already been played) when the location is conquered or the act is complete.";
                        }
                        else
                        {
                            description += $"<size=125%>Dependent on <i>{dependentCard.Name}</i></size> - This card cannot be played while that location is pillaged or not under your control.";
                        }
                    }
                    else if (dependentCard.CardType == CardType.LocalCondition)
                    {
                        if (dependentCard.IsOwnedByPlayer)
                        {
                            description += $"<size=125%>Dependent on <i>{dependentCard.Name}</i></size> - This card cannot be played while that local condition is on a location that is pillaged or not under your control.";
                        }
                        else
                        {
                            description += $"<size=125%>Dependent on <i>{dependentCard.Name}</i></size> - This card will be discarded from your hand (if it has not already been played)when that local condition is destroyed.";
                        }
                    }
                    else if (!dependentCard.IsOwnedByPlayer && dependentCard.CardType == CardType.GlobalCondition)
                    {
                        description += $"<size=125%>Dependent on <i>{dependentCard.Name}</i></size> - This card will be discarded from your hand (if it has not already been played) when that global condition is destroyed.";
                    }
                    else
                    {
                        description += $"<size=125%>Related to <i>{dependentCard.Name}</i></size> - This has no effect.";
                        isUnrelated = true;
                    }

                    // Once the card has left the deck and hand the discard warning no longer
                    // applies, so the parenthetical is cut from the whole description text and a
                    // closing sentence is appended.
                    if (card.Zone != CardZone.Deck && card.Zone != CardZone.Hand)
                    {
                        description = description.Replace(" (if it has not already been played)", "");
                        if (!isUnrelated)
                        {
                            description += " As this card has already been played, this has no further effect.";
                        }
                    }
                }
            }

            (string effectText, string outcomePathText) = EffectService.WriteEffects(gameState, card, card.Effects);
            // The outcome path text from WriteEffects becomes the last section of the description,
            // while the effect text becomes the card's main rules text.
            if (!string.IsNullOrEmpty(outcomePathText))
            {
                if (!string.IsNullOrEmpty(description)) description += "\n<align=\"center\">________</align>\n\n";
                description += outcomePathText;
            }

            if (string.IsNullOrEmpty(effectText))
            {
                effectText = "<color=#00000000>-</color>"; //This is to maintain the size of the empty bottom text box.
            }

            var topLeftText = "";
            // Units with zero or less strength show no strength line. Otherwise the remaining
            // strength is shown over the full strength: strength 3 with damage 1 reads "<strength>
            // 2/3".
            if (card.CardType == CardType.Unit && card.Strength > 0)
            {
                if (card.Damage == 0)
                {
                    topLeftText += $"<strength> {card.Strength}/{card.Strength}";
                }
                else
                {
                    topLeftText += $"<strength> {card.Strength - card.Damage}/{card.Strength}";
                }
            }
            else if (card.CardType == CardType.Character)
            {
                // Characters show current loyalty over the configured maximum from GameParameters.
                topLeftText += $"<loyalty> {card.Loyalty}/{GameParameters.MaxCharacterLoyalty}";
            }

            // Any card with a positive Move, whatever its type, gets a move line with the moves
            // left this turn over the total.
            if (card.Move > 0)
            {
                topLeftText += $"\n<move> {card.MoveLeft}/{card.Move}";
            }

            // Splits a location's strength into a control band and a defense band above it.
            // Example: strength 5, damage 1, minimum structure 3 gives a band size of 2, control
            // min(2, 4) = 2, defense max(0, 5 - 1 - 2) = 2 over 5 - 2 = 3, shown as "<defense>
            // 2/3\n<control> 2/2".
            if (card.CardType == CardType.Location)
            {
                var locationStructureMin = LocationPillagedDeterminer.GetMinimumStructure(card) - 1;
                var effectiveControl = Math.Min(locationStructureMin, card.Strength - card.Damage);
                var controlThreshold = (card.Strength - locationStructureMin);
                var currentDefense = Math.Max(0, card.Strength - card.Damage - locationStructureMin);

                topLeftText += $"<defense> {currentDefense}/{controlThreshold}\n<control> {effectiveControl}/{locationStructureMin}";
            }

            var strengthBottomRight = 0;
            var bonusBottomRight = 0;
            // Bonus combat damage is only looked up for units on the board; units in other zones
            // show 0.
            if (card.CardType == CardType.Unit)
            {
                strengthBottomRight = UnitService.CalculateEffectiveStrength(card);
                bonusBottomRight = card.Zone == CardZone.Board ? BonusDamageCalculator.GetCombatDamageModifier(gameState, card) : 0;
            }
            else if (card.CardType == CardType.Location)
            {
                // Remaining strength above the minimum structure: with strength 5, damage 1 and
                // minimum 3 this is 2, the same as the defense figure, but unlike that figure it
                // is not clamped, so damage 4 gives -1.
                strengthBottomRight = card.Strength - card.Damage - LocationPillagedDeterminer.GetMinimumStructure(card) + 1;
            }

            var loyalty = CardLoyalty.None;
            // Loyalty 1 or lower counts as disloyal, exactly 4 as loyal, and every other value,
            // including anything above 4, as intermediate.
            if (card.CardType == CardType.Character)
            {
                if (card.Loyalty <= 1) loyalty = CardLoyalty.Disloyal;
                else if (card.Loyalty == 4) loyalty = CardLoyalty.Loyal;
                else loyalty = CardLoyalty.Intermediate;
            }

            // The first of the two flags marks any damaged card; the second marks only locations
            // whose damage equals their strength.
            return new CardView(
                card.ID,
                card.Version,
                type,
                card.IsOwnedByPlayer,
                connectorStateUp,
                connectorStateDown,
                connectorStateLeft,
                connectorStateRight,
                nameAreaColor,
                card.Name,
                effectText, 
                topLeftText,
                card.FlavourText,
                description,
                imagePath,
                topRightText,
                strengthBottomRight,
                bonusBottomRight,
                card.Damage > 0,
                card.CardType == CardType.Location && card.Strength == card.Damage,
                loyalty,
                card.Loyalty,
                card.IsExerted,
                card.NumThreatCopiesCreated,
                dependencyImagePath,
                dependencyColor
            );
        }

        /// <summary>
        /// Returns None when the card has no access in this direction. With access, a card that is
        /// not on the board shows Open; on the board it is Open unless a location occupies the
        /// neighbouring cell without access back towards this card, which makes it Blocked.
        /// </summary>
        private CardView.ConnectorState GetConnectorState(Card card, GameState gameState, AccessDirectionFlags direction)
        {
            var checkPos = BoardPos.Undefined;

            // Each direction pairs with its opposite, because a link needs access on both sides:
            // Up on this card matches Down on the cell above. The final else covers Left.
            AccessDirectionFlags opposite;
            if (direction == AccessDirectionFlags.Up)
            {
                opposite = AccessDirectionFlags.Down;
                if (card.Zone == CardZone.Board)
                {
                    // Rows grow downwards, so Up checks the row above: a card at row 2, column 3
                    // checks row 1, column 3.
                    checkPos = new BoardPos(card.BoardPosition.Row - 1, card.BoardPosition.Column);
                }
            }
            else if (direction == AccessDirectionFlags.Down)
            {
                opposite = AccessDirectionFlags.Up;
                if (card.Zone == CardZone.Board)
                {
                    checkPos = new BoardPos(card.BoardPosition.Row + 1, card.BoardPosition.Column);
                }
            }
            else if (direction == AccessDirectionFlags.Right)
            {
                opposite = AccessDirectionFlags.Left;
                if (card.Zone == CardZone.Board)
                {
                    checkPos = new BoardPos(card.BoardPosition.Row, card.BoardPosition.Column + 1);
                }
            }
            else
            {
                opposite = AccessDirectionFlags.Right;
                if (card.Zone == CardZone.Board)
                {
                    checkPos = new BoardPos(card.BoardPosition.Row, card.BoardPosition.Column - 1);
                }
            }

            // Requires every bit of direction to be set in the card's access flags, not just any
            // overlapping bit.
            if ((card.AccessDirection & direction) == direction)
            {
                if (checkPos == BoardPos.Undefined)
                    return CardView.ConnectorState.Open;

                var checkCard = BoardService.GetLocationCard(gameState, checkPos);
                if (checkCard == null || (checkCard.AccessDirection & opposite) == opposite)
                {
                    return CardView.ConnectorState.Open;
                }
                else
                {
                    return CardView.ConnectorState.Blocked;
                }
            }
            else
            {
                return CardView.ConnectorState.None;
            }
        }

        /// <summary>
        /// Sorts characters by descending saliency before mapping, so when two share a name
        /// GetViews keeps the more salient one; the images found are collected into a throwaway
        /// set.
        /// </summary>
        public IReadOnlyList<VisibleStoryElementView> GetStoryCharacters(GameState state)
        {
            var sortedCharacters = state.StoryCharacters.OrderByDescending(c => c.Saliency).ToList();

            return GetViews(
                state,
                sortedCharacters,
                new HashSet<string>());
        }

        /// <summary>
        /// Runs the generation calculation once per resource and reads only the matching field of
        /// each result; the per-card breakdown becomes one "- name: effect" line per contributing
        /// card, joined by newlines, so two contributing cards give two lines.
        /// </summary>
        private MetricsView GetMetricsView(GameState gameState)
        {
            var (goldGeneratedInfo, goldGeneratedEffectsInfo) = ResourceService.CalculateResourceGeneration(gameState, Resource.Gold);
            var goldGenerated = goldGeneratedInfo;
            var goldGeneratedMessage = string.Join("\n", goldGeneratedEffectsInfo.Select(c => "- " + c.Card.Name + ": " + c.EffectText));

            var (suppliesGeneratedInfo, suppliesGeneratedEffectsInfo) = ResourceService.CalculateResourceGeneration(gameState, Resource.Supplies);
            var suppliesGenerated = suppliesGeneratedInfo;
            var suppliesGeneratedMessage = string.Join("\n", suppliesGeneratedEffectsInfo.Select(c => "- " + c.Card.Name + ": " + c.EffectText));

            var (influenceGeneratedInfo, influenceGeneratedEffectsInfo) = ResourceService.CalculateResourceGeneration(gameState, Resource.Influence);
            var influenceGenerated = influenceGeneratedInfo;
            var influenceGeneratedMessage = string.Join("\n", influenceGeneratedEffectsInfo.Select(c => "- " + c.Card.Name + ": " + c.EffectText));


            return new MetricsView(
                gameState.Resources.Gold,
                goldGenerated.Gold,
                goldGeneratedMessage,
                gameState.Resources.Supplies,
                suppliesGenerated.Supplies,
                suppliesGeneratedMessage,
                gameState.Resources.Influence,
                influenceGenerated.Influence,
                influenceGeneratedMessage);
        }

        /// <summary>
        /// The player character's portrait is null when it is missing from the cache; no default
        /// image is substituted here.
        /// </summary>
        private StaticViewData GetStaticViewData(GameState gameState, HashSet<string> imageFilePaths)
        {
            var data = new StaticViewData(
                GetSpriteFilePath(gameState.PCImageID, imageFilePaths),
                gameState.PCName,
                gameState.PCDescription,
                gameState.NarrativeLevel);

            return data;
        }

        /// <summary>
        /// Cells with neither a location nor any resident card are left null in the array.
        /// </summary>
        private Immutable2DArray<CellView> GetBoardView(GameState gameState, HashSet<string> imageFilePaths)
        {
            var cellViews = new CellView[gameState.Board.Rows,gameState.Board.Columns];
            for (var row = 0; row < gameState.Board.Rows; row++)
            {
                for (var col = 0; col < gameState.Board.Columns; col++)
                {
                    var cellView = GetCellView(gameState, imageFilePaths, new BoardPos(row, col));
                    if (cellView != null)
                    {
                        cellViews[row, col] = cellView;
                    }
                }    
            }

            return new Immutable2DArray<CellView>(cellViews);
        }

        /// <summary>
        /// Splits the resident cards at a position: the first player-owned local condition goes
        /// onto the location view, and every card that is not a player-owned local condition is
        /// listed as a threat card. Returns null when the cell has neither.
        /// </summary>
        public CellView GetCellView(GameState gameState, HashSet<string> imageFilePaths, BoardPos boardPos)
        {
            var locationCard = BoardService.GetLocationCard(gameState, boardPos);
            LocationView locationView = null;
            if (locationCard != null)
            {

                var residentCardsAtPosition = BoardService.GetResidentCards(gameState, boardPos);
                // Only the first player-owned local condition is shown with the location; any
                // further ones are also left out of the resident list below.
                var condition = residentCardsAtPosition.FirstOrDefault(card => card.IsOwnedByPlayer && card.CardType == CardType.LocalCondition);
                locationView = GetLocationView(gameState, locationCard, condition, imageFilePaths, residentCardsAtPosition);

            }

            var residentCards = BoardService.GetResidentCards(gameState, boardPos)
                .Where(card => !card.IsOwnedByPlayer || card.CardType != CardType.LocalCondition).ToList();

            var threatCardViews = ImmutableList<CardView>.Empty;
            if (residentCards.Count > 0)
            {
                threatCardViews = residentCards.Select(c => GetCardView(c, gameState, imageFilePaths)).ToImmutableList();
            }

            if (locationView != null || threatCardViews.Count > 0) {
                return new CellView(
                    locationView,
                    threatCardViews,
                    Color.clear,
                    Color.clear);
            } 

            return null;

        }

        /// <summary>
        /// The location effects are computed from every resident card at the position, including
        /// the condition and any threats, not only from the location itself.
        /// </summary>
        private LocationView GetLocationView(GameState state, Card location, Card condition, HashSet<string> imageFilePaths, IReadOnlyList<Card> allResidentCardsAtPosition)
        {
            var locationView = GetCardView(location, state, imageFilePaths);
            var conditionView = condition == null ? null : GetCardView(condition, state, imageFilePaths);
            var locationEffects = LocationEffectService.GetLocationEffects(state, location, allResidentCardsAtPosition);
            return new LocationView(locationView, conditionView, locationEffects);
        }


        /// <summary>
        /// Returns null when there is no event. An event with no outcomes is shown as a closing
        /// text page, otherwise its first two outcomes are laid out side by side.
        /// </summary>
        private EventView GetEventView(GameState state, HashSet<string> imageFilePaths)
        {
            if (state.Event == null) return null;

            // Both images start from the default location resource; an event image sets only the
            // top one, while outcome images set both.
            var topImageID = "resource:UI/default_location";
            var bottomImageID = "resource:UI/default_location";

            if (!string.IsNullOrEmpty(state.Event.ImageID))
            {
                topImageID = GetSpriteFilePath(state.Event.ImageID, imageFilePaths);
            }
            else if (state.Event.Outcomes.Length > 0 && state.Event.Outcomes[0].ImageURL != null)
            {
                topImageID = GetSpriteFilePath(state.Event.Outcomes[0].ImageURL, imageFilePaths);
                bottomImageID = GetSpriteFilePath(state.Event.Outcomes[1].ImageURL, imageFilePaths);
            }

            // GetSpriteFilePath returns null for an image that is not cached, so both slots are
            // reset to the default here.
            if (topImageID == null)
            {
                topImageID = "resource:UI/default_location";
            }

            if (bottomImageID == null)
            {
                bottomImageID = "resource:UI/default_location";
            }

            if (state.Event.Outcomes.Length == 0)
            {
                // Text is split on "||" with empty pieces dropped: "Fall||Rise" gives a top text
                // of "Fall" and a bottom text of "Rise". With fewer than two pieces a fixed
                // heading is used and any markers are removed from the bottom text.
                var elements = state.Event.Text.Split("||", StringSplitOptions.RemoveEmptyEntries);
                string topText, bottomText;
                if (elements.Length > 1)
                {
                    topText = elements[0];
                    bottomText = elements[1];
                }
                else
                {
                    topText = "A chapter closes...";
                    bottomText = state.Event.Text.Replace("||", "");
                }
                
                // The final game status adds a small grey label line under the top text; while the
                // game is still running the text is unchanged.
                topText = state.Status switch
                {
                    GameStatus.Victory => topText + "\n<color=grey><size=75%>VICTORY</size></color>",
                    GameStatus.PartialVictory => topText + "\n<color=grey><size=75%>MINOR VICTORY</size></color>",
                    GameStatus.GameOver => topText + "\n<color=grey><size=75%>DEFEAT</size></color>",
                    _ => topText
                };

                return new EventView(
                    topText,
                    topImageID,
                    bottomText,
                    "",
                    "",
                    ImmutableArray<VisibleStoryElementView>.Empty,
                    ImmutableArray<VisibleStoryElementView>.Empty,
                    null,
                    null,
                    null,
                    null,
                    ImmutableArray<VisibleStoryElementView>.Empty,
                    ImmutableArray<VisibleStoryElementView>.Empty);
            }
            else
            {
                // Only the first two outcomes are shown; any further outcomes do not appear in
                // this view.
                var firstOutcome = state.Event.Outcomes[0];
                var secondOutcome = state.Event.Outcomes[1];

                var effectsRow1 = EffectService.WriteEffects(state, null, firstOutcome.Effects.CastArray<IEffect>()).effectText;
                // Effect segments become bullet lines, so "<e>A</e><e>B</e>" becomes "• A\n• B",
                // then each line is indented one level with four spaces.
                effectsRow1 = effectsRow1.Replace("</e><e>", "\n• ").Replace("<e>", "• ").Replace("</e>", "");
                effectsRow1 = TextHelper.Indent(effectsRow1, 1, "    ");

                var effectsRow2 = EffectService.WriteEffects(state, null, secondOutcome.Effects.CastArray<IEffect>()).effectText;
                effectsRow2 = effectsRow2.Replace("</e><e>", "\n• ").Replace("<e>", "• ").Replace("</e>", "");
                effectsRow2 = TextHelper.Indent(effectsRow2, 1, "    ");

                return new EventView(
                    null,
                    topImageID,
                    String.IsNullOrEmpty(firstOutcome.SecondSentence) ? firstOutcome.FirstSentence : firstOutcome.FirstSentence + "..",
                    effectsRow1,
                    firstOutcome.SecondSentence,
                    GetViews(state, firstOutcome.RelatedCharacters, imageFilePaths),
                    GetViews(state, firstOutcome.RelatedNonCharacterCards, imageFilePaths),
                    bottomImageID,
                    String.IsNullOrEmpty(secondOutcome.SecondSentence) ? secondOutcome.FirstSentence : secondOutcome.FirstSentence + "..",
                    effectsRow2,
                    secondOutcome.SecondSentence,
                    GetViews(state, secondOutcome.RelatedCharacters, imageFilePaths),
                    GetViews(state, secondOutcome.RelatedNonCharacterCards, imageFilePaths));
            }
        }

        /// <summary>
        /// Keeps the first element for each name and skips later duplicates. The image comes from
        /// the element's cached image, then from the linked card's type default, then the character
        /// default, so every view gets an image path.
        /// </summary>
        public ImmutableArray<VisibleStoryElementView> GetViews(
            GameState gameState,
            IReadOnlyList<IVisibleStoryElement> elements,
            HashSet<string> imageFilePaths)
        {
            var elementViews = new List<VisibleStoryElementView>();
            foreach (var element in elements)
            {
                if (elementViews.Any(c => c.Name == element.Name)) continue;

                string imagePath = element.ImageID == null
                    ? null
                    : GetSpriteFilePath(element.ImageID, imageFilePaths);

                CardView cardView = null;
                // A CardID of -1 means the element has no card; otherwise the card's full view is
                // built as well, adding its images to the shared set.
                if (element.CardID != -1)
                {
                    var card = CardService.GetCard(gameState, element.CardID);
                    cardView = GetCardView(card, gameState, imageFilePaths);
                    if (imagePath == null)
                    {
                        imagePath = card.CardType switch
                        {
                            CardType.Location => "resource:UI/default_location",
                            CardType.Unit => "resource:UI/default_unit",
                            CardType.Character => "resource:UI/default_character",
                            CardType.LocalCondition => "resource:UI/default_local_condition",
                            CardType.GlobalCondition => "resource:UI/default_global_condition",
                            CardType.Action => "resource:UI/default_action",
                            _ => "resource:UI/default_character"
                        };
                    }
                }

                if (imagePath == null)
                {
                    imagePath = "resource:UI/default_character";
                }

                elementViews.Add(new VisibleStoryElementView(element.Name, element.Description, imagePath, cardView));
            }

            return elementViews.ToImmutableArray();
        }

        /// <summary>
        /// Combines the id with the user's image cache folder and returns the path only if that
        /// file exists, recording it in allFilePaths when a set is given. A null id or a missing
        /// file returns null, and the caller chooses a default.
        /// </summary>
        private string GetSpriteFilePath(string imageID, HashSet<string> allFilePaths)
        {
            if (imageID == null) return null;

            var imagePath = Path.Combine(UserDataParameters.ImageCacheFolder, imageID);
            if (File.Exists(imagePath))
            {
                allFilePaths?.Add(imagePath);

                return imagePath;
            }

            return null;
        }

        /// <summary>
        /// Returns null outside combat. Damage entries are split by the owner of each card, and
        /// each side sums the most damage its cards can absorb.
        /// </summary>
        private CombatDamageView GetCombatDamageView(GameState gameState, HashSet<string> imageFilePaths)
        {
            var combat = gameState.Combat;
            if (combat == null) return null;

            var enemies = ImmutableArray.CreateBuilder<DamageToCardView>();
            var friendlies = ImmutableArray.CreateBuilder<DamageToCardView>();
            int maxDamageToEnemies = 0;
            int maxDamageToPlayer = 0;
            foreach (var damageToCard in combat.DamageDistribution)
            {
                var damageToCardView = GetDamageToCardView(gameState, damageToCard, imageFilePaths);
                if (CardService.GetCard(gameState, damageToCard.CardID).IsOwnedByPlayer)
                {
                    friendlies.Add(damageToCardView);
                    maxDamageToPlayer += damageToCardView.MaxDamage;
                }
                else
                {
                    enemies.Add(damageToCardView);
                    maxDamageToEnemies += damageToCardView.MaxDamage;
                }
            }

            var effectsFromCards = combat.EffectsFromCards
                .Select(e => new CardEffectView(
                    GetCardView(CardService.GetCard(gameState, e.CardID), gameState, imageFilePaths),
                    e.EffectDescription,
                    e.EffectPlayerExplanation,
                    e.IsPlayerAdvantagingEffect))
                .ToImmutableArray();

            // The usable damage is capped by what the receiving side can absorb: the player
            // dealing 7 against enemies with effective strengths 3 and 2 shows 5.
            return new CombatDamageView(
                combat.BoardPosition,
                combat.DamageDealtByPlayer,
                combat.DamageDistributedToEnemy,
                Math.Min(combat.DamageDealtByPlayer, maxDamageToEnemies),
                combat.DamageDealtByEnemy,
                combat.DamageDistributedToPlayer,
                Math.Min(combat.DamageDealtByEnemy, maxDamageToPlayer),
                enemies.ToImmutable(),
                friendlies.ToImmutable(),
                GameQueryService.CanModifyDamageDistribution(gameState, false) || GameQueryService.CanModifyDamageDistribution(gameState, true),
                combat.CanConclude,
                effectsFromCards);
        }

        /// <summary>
        /// The most damage a card can take is its effective strength, and it is marked full when
        /// its assigned damage equals that amount; the -1 and +1 checks tell whether one point can
        /// be removed from or added to this card.
        /// </summary>
        private DamageToCardView GetDamageToCardView(GameState gameState, DamageToCard damageToCard,
            HashSet<string> imageFilePaths)
        {
            Card card = CardService.GetCard(gameState, damageToCard.CardID);

            int maxDamage = UnitService.CalculateEffectiveStrength(card);

            bool canModify = GameQueryService.CanModifyDamageDistribution(gameState, card.IsOwnedByPlayer);

            return new DamageToCardView(
                GetCardView(card, gameState, imageFilePaths),
                damageToCard.Damage,
                maxDamage,
                canModify,
                GameQueryService.CanModifyDamageDistribution(gameState, card, -1),
                GameQueryService.CanModifyDamageDistribution(gameState, card, +1),
                damageToCard.Damage == maxDamage);
        }

        /// <summary>
        /// Returns null when there is no small event; its characters are de-duplicated by name
        /// through GetViews.
        /// </summary>
        private SmallEventView GetSmallEventView(GameState state, HashSet<string> imageFilePaths)
        {
            if (state.SmallEvent == null) return null;

            return new SmallEventView(
                state.SmallEvent.Text,
                GetViews(state, state.SmallEvent.Characters, imageFilePaths));
        }

        /// <summary>
        /// Appends views only for story entries at or past the current count, so the list must stay
        /// index-aligned with state.Story. When the state is not enriched the list comes back
        /// unchanged.
        /// </summary>
        private ImmutableList<StoryElementView> AddElements(ImmutableList<StoryElementView> elements, GameState state)
        {
            if (state.IsEnriched)
            {
                for (int i = elements.Count; i < state.Story.Count; i++)
                {
                    var storyElement = state.Story[i];

                    var (type, lowerNarrative, title) = storyElement.GetDetails(state, ServiceProvider);

                    VisibleStoryElementType visibleType;
                    // Maps each story type to its visible counterpart; an unknown type throws
                    // instead of producing an entry.
                    switch (type)
                    {
                        case StoryElementType.Intro: visibleType = VisibleStoryElementType.Intro; break;
                        case StoryElementType.Event: visibleType = VisibleStoryElementType.Event; break;
                        case StoryElementType.PlayerCard: visibleType = VisibleStoryElementType.PlayerCard; break;
                        case StoryElementType.Threat: visibleType = VisibleStoryElementType.Threat; break;
                        case StoryElementType.Combat: visibleType = VisibleStoryElementType.Combat; break;
                        case StoryElementType.BoardChange: visibleType = VisibleStoryElementType.BoardChange; break;
                        case StoryElementType.Effect: visibleType = VisibleStoryElementType.Effect; break;
                        default: throw new NotImplementedException($"Unknown story element type: {type}");
                    }

                    CardView primaryCard = null;
                    if (storyElement.PrimaryCardID != -1)
                    {
                        var card = CardService.GetCard(state, storyElement.PrimaryCardID);
                        // Story cards are mapped with fresh path sets, so their images are
                        // resolved but not added to the set collected by GetViewState.
                        primaryCard = GetCardView(card, state, new HashSet<string>());
                    }

                    var secondaryCards = ImmutableArray<CardView>.Empty;
                    if (storyElement.SecondaryCards.Count > 0)
                    {
                        secondaryCards = storyElement.SecondaryCards.Select(c => CardService.GetCard(state, c)).Select(c => GetCardView(c, state, new HashSet<string>())).ToImmutableArray();
                    }

                    // Story characters are stored as indices into state.StoryCharacters and
                    // resolved here before mapping.
                    var relatedCharacters = storyElement.StoryCharacters.Select(c => state.StoryCharacters[c]).ToArray();
                    var charViews = GetViews(state, relatedCharacters, new HashSet<string>());

                    elements = elements.Add(new StoryElementView(storyElement.DivClass, storyElement.TurnNumber, lowerNarrative, title, visibleType, primaryCard, secondaryCards, charViews));
                }
            }

            return elements;
        }

        /// <summary>
        /// Returns null when no act is active. A transition image that is missing from the cache
        /// falls back to the default location resource.
        /// </summary>
        private ActView GetActView(GameState state, HashSet<string> imageFilePaths)
        {
            if (state.Act == null) return null;

            var imageID = "resource:UI/default_location";
            if (state.Act.TransitionImageID != null)
            {
                imageID = GetSpriteFilePath(state.Act.TransitionImageID, imageFilePaths);
                if (imageID == null)
                {
                    imageID = "resource:UI/default_location";
                }
            }

            CardView card = null;
            if (state.Act.RewardCardID != -1)
            {
                var rewardCard = CardService.GetCard(state, state.Act.RewardCardID);
                card = GetCardView(rewardCard, state, imageFilePaths);
            }

            // The turns-left figure is the act's end turn minus the current turn: end turn 10 on
            // turn 7 gives 3. A null goal condition yields null goal text.
            return new ActView(
                state.Act.NumAct,
                state.Act.TransitionTitle,
                state.Act.TransitionText,
                imageID,
                state.Act.NarrativeGoal,
                state.Act.GoalCondition?.GetText(ServiceProvider, state),
                state.Act.NumEndTurn - state.NumTurn,
                card,
                state.Step == GameStep.ActDetailsGeneration,
                state.NumTurn); //We don't show the victory condition during the act attack so it doesn't spoil the story
        }
    }
}
