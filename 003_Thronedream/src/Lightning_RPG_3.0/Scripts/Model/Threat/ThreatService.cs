/*
 * Computes the opposing side's threat value per turn, turns it into a range of card values, places
 * threat cards on the board and runs enemy unit movement. The constructor reads nine turn-value
 * console variables once and spreads them over turns 1 to 50 with an Akima spline.
 * StartOfTurnThreatValueIncrease then reads that table each turn, and GetThreatValueRange reads
 * the resulting value. Casting a threat card takes two calls: StartCastingThreatCard stores a
 * SmallEvent on the state, and FinishCastingThreatCard takes that event and plays the card's
 * copies. Methods take a GameState and return a new one built with With... calls, and the movement
 * phase resumes across calls through the state's step iteration.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using MathNet.Numerics.Interpolation;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Characters;
using Telmetra.Thronedream.Model.Events;
using Telmetra.Thronedream.Model.Locations;
using Telmetra.Thronedream.Model.Units;
using Telmetra.Thronedream.Model.Zones;
using Telmetra.Thronedream.Model.Zones.Board;
using Telmetra.Thronedream.Utility.ConsoleStats;
using Telmetra.Thronedream.Utility.ConsoleVariables;
using Telmetra.Utility;

namespace Telmetra.Thronedream.Model.Threat
{
  internal partial class ThreatService : IThreatService
  {
    #region Dependencies

    private readonly IProbabilityService ProbabilityService;
    private readonly IGameParameters GameParameters;
    private readonly IBoardService BoardService;
    private readonly IZoneService ZoneService;
    private readonly IZoneChangingService ZoneChangingService;
    private readonly IPlayService PlayService;
    private readonly IMovementService MovementService;
    private readonly ILocationService LocationService;
    private readonly IStoryCharacterService StoryCharacterService;
    private readonly IUnitService UnitService;
    private readonly IConsoleVariables ConsoleVariables;
    private readonly IThreatLocalConditionPositioner ThreatLocalConditionPositioner;
    private readonly PivotalTurnsIdentifier PivotalTurnsIdentifier;
    private readonly ProximityToPivotalThreatsWeighter ProximityToPivotalThreatsWeighter;
    private readonly ThreatValueTableDifficultyMultiplierFactorConsoleVar ThreatValueTableDifficultyMultiplierFactor;
    private readonly ThreatValuePivotalRelativeValueConsoleVar ThreatValuePivotalRelativeValue;

    #endregion

    /// <summary>
    /// Expert-level threat values for turns 1 to 50, where index i holds turn i + 1. The entries
    /// are positive, and StartOfTurnThreatValueIncrease negates them before storing them on the
    /// state.
    /// </summary>
    private readonly ImmutableArray<double> ThreatValueTable;

    #region Console Vars

    [Telemetry("Threat_Value", "The median threat value when the last threat card was played. Not the actual threat value of the card itself. Threat_ValueAdditionalForAct is added to this, and then the value is adjusted to take into account whether the threat card is pivotal or non-pivotal.")]
    public class ThreatValueStat : ConsoleStat
    {
      public ThreatValueStat() : base(null, null) { }
    }

    [Telemetry("Threat_ValueAdditionalForAct", "The additional threat value when the last threat card was played that is specifically for this act (this is reset to 0 on act end).")]
    public class ThreatValueAdditionalForActStat : ConsoleStat
    {
      public ThreatValueAdditionalForActStat() : base(null, null) { }
    }

    [Telemetry("Threat_LastCardValue", "The value of a single copy of the last threat card generated (may not be played yet).")]
    public class LastThreatCardValueStat : ConsoleStat
    {
      public LastThreatCardValueStat() : base(null, null) { }
    }

    /// <summary>
    /// Each of these variables sets one knot of the spline built in the constructor, which reads
    /// them only there. The description's note that a restart is needed follows from that.
    /// </summary>
    [ConsoleVar("Threat_ValueTable_Turn01", 1.5f, "The threat value for turn 1 (Expert), used in the lookup table approach. Requires a restart after setting.")]
    public class ThreatValueTableTurn1 : ConsoleVariableFloat
    {
      public ThreatValueTableTurn1() : base() { }
    }

    [ConsoleVar("Threat_ValueTable_Turn05", 3.3f, "The threat value for turn 5 (Expert), used in the lookup table approach. Requires a restart after setting.")]
    public class ThreatValueTableTurn5 : ConsoleVariableFloat
    {
      public ThreatValueTableTurn5() : base() { }
    }

    [ConsoleVar("Threat_ValueTable_Turn10", 5.5f, "The threat value for turn 10 (Expert), used in the lookup table approach. Requires a restart after setting.")]
    public class ThreatValueTableTurn10 : ConsoleVariableFloat
    {
      public ThreatValueTableTurn10() : base() { }
    }

    [ConsoleVar("Threat_ValueTable_Turn15", 7.7f, "The threat value for turn 15 (Expert), used in the lookup table approach. Requires a restart after setting.")]
    public class ThreatValueTableTurn15 : ConsoleVariableFloat
    {
      public ThreatValueTableTurn15() : base() { }
    }

    [ConsoleVar("Threat_ValueTable_Turn20", 10.5f, "The threat value for turn 20 (Expert), used in the lookup table approach. Requires a restart after setting.")]
    public class ThreatValueTableTurn20 : ConsoleVariableFloat
    {
      public ThreatValueTableTurn20() : base() { }
    }

    [ConsoleVar("Threat_ValueTable_Turn25", 15.7f, "The threat value for turn 25 (Expert), used in the lookup table approach. Requires a restart after setting.")]
    public class ThreatValueTableTurn25 : ConsoleVariableFloat
    {
      public ThreatValueTableTurn25() : base() { }
    }

    [ConsoleVar("Threat_ValueTable_Turn30", 22f, "The threat value for turn 30 (Expert), used in the lookup table approach. Requires a restart after setting.")]
    public class ThreatValueTableTurn30 : ConsoleVariableFloat
    {
      public ThreatValueTableTurn30() : base() { }
    }

    [ConsoleVar("Threat_ValueTable_Turn40", 33.6f, "The threat value for turn 40 (Expert), used in the lookup table approach. Requires a restart after setting.")]
    public class ThreatValueTableTurn40 : ConsoleVariableFloat
    {
      public ThreatValueTableTurn40() : base() { }
    }

    [ConsoleVar("Threat_ValueTable_Turn50", 52.5f, "The threat value for turn 50 (Expert), used in the lookup table approach. Requires a restart after setting.")]
    public class ThreatValueTableTurn50 : ConsoleVariableFloat
    {
      public ThreatValueTableTurn50() : base() { }
    }

    /// <summary>
    /// StartOfTurnThreatValueIncrease applies this as 1 + factor * (state.Difficulty - 3). A
    /// Difficulty of 3 gives a multiplier of 1, and with the default 0.2 a Difficulty of 1 gives
    /// 0.6.
    /// </summary>
    [ConsoleVar("Threat_ValueTable_DifficultyMultiplierFactor", 0.2f, "The threat value from the lookup table is multiplied by [1 + (this value) x (Initiate = -3, Apprentice = -2, Adept = -1, Expert = 0, Master = 1)].")]
    public class ThreatValueTableDifficultyMultiplierFactorConsoleVar : ConsoleVariableFloat
    {
      public ThreatValueTableDifficultyMultiplierFactorConsoleVar() : base() { }
    }

    /// <summary>
    /// GetThreatValueRange uses this ratio R with N = NumTurnsBetweenPivotalMoments. Pivotal turns
    /// scale by N*R/(N+R-1) and other turns by N/(N+R-1). With N = 5 and R = 1.25 that gives 1.190
    /// and 0.952, and one pivotal plus four non-pivotal turns average exactly 1.0.
    /// </summary>
    [ConsoleVar("Threat_RelativeValueOfPivotaltoNonPivotal", 1.25f, "The value of threat cards is adjusted such that non-pivotal cards are very slightly less, and pivotal cards are slightly more, but overall maintaining the same average value as defined in the treat value table. This variable defines the relative value of a pivotal card compared to non-pivotal card.")]
    public class ThreatValuePivotalRelativeValueConsoleVar : ConsoleVariableFloat
    {
      public ThreatValuePivotalRelativeValueConsoleVar() : base() { }
    }

    #endregion

    /// <summary>
    /// Stores the injected services and precomputes ThreatValueTable. Nothing later reassigns these
    /// readonly fields.
    /// </summary>
    public ThreatService(IProbabilityService probabilityService, IGameParameters gameParameters,
    IBoardService boardService, IZoneService zoneService, IZoneChangingService zoneChangingService,
    IPlayService playService, IMovementService movementService, ILocationService locationService,
    IStoryCharacterService storyCharacterService, IUnitService unitService, IConsoleVariables consoleVariables,
    IThreatLocalConditionPositioner threatLocalConditionPositioner, PivotalTurnsIdentifier pivotalTurnsIdentifier,
    ProximityToPivotalThreatsWeighter proximityToPivotalThreatsWeighter, ThreatValueTableDifficultyMultiplierFactorConsoleVar threatValueTableDifficultyMultiplier, ThreatValuePivotalRelativeValueConsoleVar threatValuePivotalRelativeValue)
    {
      ProbabilityService = probabilityService;
      GameParameters = gameParameters;
      BoardService = boardService;
      ZoneService = zoneService;
      ZoneChangingService = zoneChangingService;
      PlayService = playService;
      MovementService = movementService;
      LocationService = locationService;
      StoryCharacterService = storyCharacterService;
      UnitService = unitService;
      ConsoleVariables = consoleVariables;
      ThreatLocalConditionPositioner = threatLocalConditionPositioner;
      PivotalTurnsIdentifier = pivotalTurnsIdentifier;
      ProximityToPivotalThreatsWeighter = proximityToPivotalThreatsWeighter;
      ThreatValueTableDifficultyMultiplierFactor = threatValueTableDifficultyMultiplier;
      ThreatValuePivotalRelativeValue = threatValuePivotalRelativeValue;

      // The capacity matches the 50 entries the loop below adds.
      var values = new List<double>(50);
      var x = new List<double>();
      var y = new List<double>();
      x.Add(1);
      y.Add(ConsoleVariables.GetVar<ThreatValueTableTurn1>().Value);
      x.Add(5);
      y.Add(ConsoleVariables.GetVar<ThreatValueTableTurn5>().Value);
      x.Add(10);
      y.Add(ConsoleVariables.GetVar<ThreatValueTableTurn10>().Value);
      x.Add(15);
      y.Add(ConsoleVariables.GetVar<ThreatValueTableTurn15>().Value);
      x.Add(20);
      y.Add(ConsoleVariables.GetVar<ThreatValueTableTurn20>().Value);
      x.Add(25);
      y.Add(ConsoleVariables.GetVar<ThreatValueTableTurn25>().Value);
      x.Add(30);
      y.Add(ConsoleVariables.GetVar<ThreatValueTableTurn30>().Value);
      x.Add(40);
      y.Add(ConsoleVariables.GetVar<ThreatValueTableTurn40>().Value);
      x.Add(50);
      y.Add(ConsoleVariables.GetVar<ThreatValueTableTurn50>().Value);
      // The Akima spline passes through every knot, so turn 10 gets exactly the Turn10 variable
      // (5.5 by default). Turns between knots, such as 31 to 39, are smoothly interpolated.
      var cs = CubicSpline.InterpolateAkima(x, y);
      // Evaluates only integer turns 1..50, so the table has exactly 50 entries.
      for (var i = 1; i <= 50; i++)
      {
        var value = cs.Interpolate(i);
        values.Add(value);
      }
      ThreatValueTable = values.ToImmutableArray();
    }

    public GameState StartOfTurnThreatValueIncrease(GameState state)
    {
      // The threat turn advances before the lookup, so the first call on a state with ThreatTurn 0
      // reads the turn-1 entry.
      var threatTurn = state.ThreatTurn + 1;
      var difficultyMultiplier = 1 + ThreatValueTableDifficultyMultiplierFactor.Value * (state.Difficulty - 3);
      // Turns past 50 are clamped to the last entry, so turn 60 reuses the turn-50 value. With
      // defaults, turn 10 at Difficulty 3 yields -5.5.
      var threatValue = -ThreatValueTable[Math.Min(threatTurn, ThreatValueTable.Length) - 1] * difficultyMultiplier;
      var actMultiplier = state.Act?.GoalCondition?.ThreatValueIncreaseMultiplier ?? 1;
      // Only the change in base value is scaled by (actMultiplier - 1) and accumulated. Example:
      // the value moves from -5.0 to -5.5 with a multiplier of 1.5, so the extra changes by -0.5 *
      // 0.5 = -0.25. A multiplier of 1, or no act or goal condition, adds nothing.
      var additionalForAct = state.ThreatValueAdditionalForAct + (threatValue - state.ThreatValue) * (actMultiplier - 1);
      return state.WithThreatTurn(threatTurn).WithThreatValue(threatValue).WithThreatValueAdditionalForAct(additionalForAct);
    }

    public GameState EndOfActThreatValueChange(GameState state)
    {
      // Advances the threat turn CompletionThreatTurnsDelta times, as if that many turns had
      // started. A zero, negative or missing delta skips the loop.
      var numTurns = state.Act?.GoalCondition?.CompletionThreatTurnsDelta ?? 0;
      for (var i = 0; i < numTurns; i++)
      {
        state = StartOfTurnThreatValueIncrease(state);
      }
      // Reset after the loop, so whatever the loop added to the act extra is discarded along with
      // the earlier total.
      state = state.WithThreatValueAdditionalForAct(0);
      return state;
    }

    public (double min, double max) GetThreatValueRange(GameState state)
    {
      // The base value and the act extra are combined before the pivotal scaling. Both are
      // normally negative, so the median is too.
      var medianValue = state.ThreatValue + state.ThreatValueAdditionalForAct;
      if (PivotalTurnsIdentifier.IsPivotalThreatTurn(state.ThreatTurn))
      {
        // Pivotal turns get the larger factor, non-pivotal turns the smaller one. See the example
        // on the pivotal ratio console variable.
        var increaseFactor = GameParameters.NumTurnsBetweenPivotalMoments * ThreatValuePivotalRelativeValue.Value / (GameParameters.NumTurnsBetweenPivotalMoments + ThreatValuePivotalRelativeValue.Value - 1);
        medianValue *= increaseFactor;
      }
      else
      {
        var decreaseFactor = GameParameters.NumTurnsBetweenPivotalMoments / (GameParameters.NumTurnsBetweenPivotalMoments + ThreatValuePivotalRelativeValue.Value - 1);
        medianValue *= decreaseFactor;
      }

      // The starting half-width is a fraction of the median, not an absolute amount.
      var relativeRange = GameParameters.ThreatValue_HalfRangeMultiplier;
      double minValue, maxValue;
      do
      {
        // For a negative median, min = median*(1+r) and max = median*(1-r), so min is the
        // larger-magnitude end. Example: median -10 and r 0.2 give min -12 and max -8. Math.Min
        // keeps min at or below zero.
        minValue = Math.Min(0, medianValue + (medianValue * relativeRange));
        maxValue = medianValue - (medianValue * relativeRange);
        // Widens the relative range by 10% per pass until the span is at least the value of one
        // unit, as computed by UnitService.
        relativeRange *= 1.1;
      } while (Math.Abs(maxValue - minValue) < UnitService.CalculateValue(1));
      return (minValue, maxValue);
    }

    public (BoardPos[] initialUnitPositions, ImmutableRandom random) CalculateInitialPositionsOfThreatCardWhenPlayed(GameState state, Card card, ImmutableRandom random)
    {
      // Unit cards are placed here, local conditions by the injected positioner, and every other
      // card type gets no positions and the unchanged random. NumThreatCopiesCreated sets how many
      // positions are chosen, and non-pivotal cards request the proximity bias.
      if (card.CardType == CardType.Unit)
      {
        return GetInitialUnitPositions(state, random, card.NumThreatCopiesCreated, !card.IsPivotal);
      }
      else if (card.CardType == CardType.LocalCondition)
      {
        return ThreatLocalConditionPositioner.GetInitialConditionLocalPositions(state, random, card.NumThreatCopiesCreated, !card.IsPivotal);
      }
      else
      {
        return (new BoardPos[0], random);
      }
    }

    public bool CanPlayThreatCard(GameState state, ThreatCard threatCard)
    {
      // The card is moved to casting only on local copies of state and threatCard, so the caller's
      // state is unchanged. The check still sees the card as it would be during casting.
      if (threatCard.Card.Zone != CardZone.Casting)
      {
        (state, threatCard) = StartCastingThreatCard(state, threatCard);
      }
      return PlayService.CanPlayCard(state, threatCard.Card);
    }

    public (GameState state, ThreatCard threatCard) StartCastingThreatCard(GameState state, ThreatCard threatCard)
    {
      var card = threatCard.Card;
      // Characters are incorporated and their saliency updated before the event is built, so the
      // visibility lookup below runs on the updated state.
      state = StoryCharacterService.IncorporateNewCharacters(state, threatCard.RelatedCharacters);
      state = StoryCharacterService.UpdateSaliency(state, threatCard.RelatedCharacters);
      (state, card) = ZoneChangingService.MoveCardToCasting(state, card);
      threatCard = threatCard.WithCard(card);
      // Related characters with no visible story character (null lookup) are dropped from the
      // event. The event is kept on the state for FinishCastingThreatCard.
      var smallEvent = new SmallEvent(card.PrecipitatingEvent,
        threatCard.RelatedCharacters.Select(c => c.Name).
            Select(n => StoryCharacterService.GetVisibleStoryCharacter(state, n, ImmutableArray<StoryCharacter>.Empty)).
            Where(c => c != null).ToImmutableArray());
      state = state.WithSmallEvent(smallEvent);
      return (state, threatCard);
    }

    public GameState FinishCastingThreatCard(GameState state)
    {
      // The pending event is taken and cleared first, so it is gone from the state even when no
      // card is in casting.
      var smallEvent = state.SmallEvent;
      state = state.WithSmallEvent(null);
      var card = ZoneService.GetCardInCasting(state);
      if (card == null)
      {
        return state;
      }

      // A card that leaves play when played is played once with no board position, whatever its
      // copy count.
      if (PlayService.IsCardMovedOutOfPlayOnPlay(card))
      {
        (state, _) = PlayService.PlayCard(state, card, null, smallEvent);
      }
      else
      {
        if (card.CardType == CardType.Unit)
        {
          // Unit positions were chosen when the card was cast and may no longer be free. They are
          // rechecked against the current board before any copy is placed.
          var initialPositions = ConfirmInitialUnitPositions(state, card.InitialThreatPositions);
          card = card.WithInitialThreatPositions(initialPositions);
        }
        // Plays NumThreatCopiesCreated copies. After each copy the card's ID is set to -1, so only
        // the first play carries the original ID. Copies beyond the stored positions get a null
        // position.
        for (var i = 0; i < card.NumThreatCopiesCreated; i++, card = card.WithID(-1))
        {
          BoardPos? initialPosition = null;
          if (card.InitialThreatPositions.Length > i)
          {
            initialPosition = card.InitialThreatPositions[i];
          }
          (state, _) = PlayService.PlayCard(state, card, initialPosition, smallEvent);
        }
      }
      return state;
    }

    /// <summary>
    /// An enemy unit not standing on a player-owned location first tries to move, at most once per
    /// call. If it then stands on a player-owned location with no player unit present, that
    /// location is damaged by the unit's effective strength.
    /// </summary>
    public (GameState state, Card unit) UnitActs(GameState state, Card unit)
    {
      var pos = unit.BoardPosition;
      var locationCard = BoardService.GetLocationCard(state, pos);
      if (locationCard == null || !locationCard.IsOwnedByPlayer)
      {
        (unit, state) = MoveUnit(state, unit);
        // Position and location are re-read because MoveUnit returns the moved unit. They are
        // unchanged if no move happened.
        pos = unit.BoardPosition;
        locationCard = BoardService.GetLocationCard(state, pos);
      }
      if (locationCard != null && locationCard.IsOwnedByPlayer)
      {
        var hasLivingPlayerToDefendLocation = BoardService.GetResidentCards(state, pos).Any(c =>
          c.CardType == CardType.Unit && c.IsOwnedByPlayer);
        if (!hasLivingPlayerToDefendLocation)
        {
          var strength = UnitService.CalculateEffectiveStrength(unit);
          state = LocationService.DamageLocation(state, locationCard, strength).State;
        }
      }
      return (state, unit);
    }

    /// <summary>
    /// Lets one enemy unit act per call. The first unit whose action changes the state ends the
    /// call with StepIteration set past it, so the caller must call again until complete is true.
    /// Units that change nothing are passed over within the same call.
    /// </summary>
    public (bool complete, GameState state) StartOrContinueThreatMovementPhase(GameState state)
    {
      var cards = ZoneService.GetCardsInPlay(state);
      for (var index = state.StepIteration; index < cards.Length; index++)
      {
        var card = cards[index];
        if (!card.IsOwnedByPlayer && card.CardType == CardType.Unit)
        {
          var prevState = state;
          state = UnitActs(state, card).state;
          if (state != prevState)
          {
            return (false, state.WithStepIteration(index + 1));
          }
        }
      }
      // After a full pass with no change, the iteration resets to 0, so the next phase starts from
      // the first card.
      state = state.WithStepIteration(0);
      return (true, state);
    }

    #region Private

    /// <summary>
    /// Picks numPositions distinct cells without replacement. The weights list runs parallel to
    /// availablePositions, and removing the same index from both keeps them aligned. Fewer possible
    /// cells than numPositions makes GetPossibleInitialPositions throw. The advanced random is
    /// returned for the caller to keep.
    /// </summary>
    private (BoardPos[] initialUnitPositions, ImmutableRandom random) GetInitialUnitPositions(GameState state, ImmutableRandom random, int numPositions, bool biasTowardsPivotalAdjacency)
    {
      var availablePositions = GetPossibleInitialPositions(state, numPositions).ToList();
      var weights = biasTowardsPivotalAdjacency ? ProximityToPivotalThreatsWeighter.GetWeights(state, availablePositions, false).ToList() : null;
      var initialUnitPositions = new List<BoardPos>();
      for (int i = 0; i < numPositions; i++)
      {
        int index;
        if (biasTowardsPivotalAdjacency)
        {
          index = ProbabilityService.WeightedOutcomeDefaultFirst(weights, random.NextDouble(ref random));
          weights.RemoveAt(index);
        }
        else
        {
          index = random.Next(availablePositions.Count, ref random);
        }
        initialUnitPositions.Add(availablePositions[index]);
        availablePositions.RemoveAt(index);
      }
      return (initialUnitPositions.ToArray(), random);
    }

    /// <summary>
    /// Keeps each requested cell if it is still possible and not already used. Otherwise it picks a
    /// replacement from the unused possible cells: most shared non-empty neighbours with the
    /// original first, then the smallest Manhattan distance, then board order. Since at least Count
    /// cells are possible and at most i are used, a candidate always remains for First.
    /// </summary>
    private ImmutableArray<BoardPos> ConfirmInitialUnitPositions(GameState state, IReadOnlyList<BoardPos> initialPositions)
    {
      var availablePositions = GetPossibleInitialPositions(state, initialPositions.Count);
      var confirmedPositions = new BoardPos[initialPositions.Count];
      for (var i = 0; i < initialPositions.Count; i++)
      {
        var initialPosition = initialPositions[i];
        if (availablePositions.Contains(initialPosition) && !confirmedPositions.Take(i).Contains(initialPosition))
        {
          confirmedPositions[i] = initialPosition;
        }
        else
        {
          // Example: original (2,3), and candidates (2,4) and (1,1) both share two neighbours.
          // Distances 1 and 3 make (2,4) the choice.
          var referenceAdjacentPositions = GetAdjacentNonEmptyPositions(state, initialPosition);
          var bestPosition = availablePositions.
              Except(confirmedPositions.Take(i)).
              Select(p => (p, adjacentPositions: GetAdjacentNonEmptyPositions(state, p),
                  adjacencyMatchCount: GetAdjacentNonEmptyPositions(state, p).Intersect(referenceAdjacentPositions).Count(),
                  manhattanDistance: Math.Abs(initialPosition.Row - p.Row) + Math.Abs(initialPosition.Column - p.Column)))
              .OrderByDescending(x => x.adjacencyMatchCount)
              .ThenBy(x => x.manhattanDistance)
              .First().p;
          confirmedPositions[i] = bestPosition;
        }
      }
      return confirmedPositions.ToImmutableArray();
    }

    /// <summary>
    /// Only neighbours holding a location card count, so empty cells never add to the adjacency
    /// match.
    /// </summary>
    private ImmutableArray<BoardPos> GetAdjacentNonEmptyPositions(GameState state, BoardPos position)
    {
      return BoardService.GetAdjacentPositions(state, position).Where(p => BoardService.GetLocationCard(state, p) != null).ToImmutableArray();
    }

    /// <summary>
    /// Prefers empty cells next to player-owned locations and falls back to cells next to any
    /// location. It throws if even that gives fewer than minPositions. A minPositions of 0 never
    /// throws.
    /// </summary>
    private ImmutableArray<BoardPos> GetPossibleInitialPositions(GameState state, int minPositions)
    {
      var onlyAdjacentToPlayerOwnedPositions = GetPossibleInitialPositions(state, true);
      if (onlyAdjacentToPlayerOwnedPositions.Length < minPositions)
      {
        onlyAdjacentToPlayerOwnedPositions = GetPossibleInitialPositions(state, false);
      }
      if (onlyAdjacentToPlayerOwnedPositions.Length < minPositions)
      {
        throw new ArgumentOutOfRangeException(nameof(minPositions), "The number of positions requested is greater than the number of possible positions.");
      }
      return onlyAdjacentToPlayerOwnedPositions;
    }

    /// <summary>
    /// Scans row by row. A cell qualifies when it has no location card and one of its neighbours
    /// above, right, below or left does, owned by the player when onlyNextToPlayerOwned is set.
    /// Example: an empty (0,0) qualifies through a player location at (0,1).
    /// </summary>
    private ImmutableArray<BoardPos> GetPossibleInitialPositions(GameState state, bool onlyNextToPlayerOwned)
    {
      var positions = new List<BoardPos>();
      var cells = state.Board;
      for (var r = 0; r < cells.Rows; r++)
      {
        for (var c = 0; c < cells.Columns; c++)
        {

          var pos = new BoardPos(r, c);
          if (BoardService.GetLocationCard(state, pos) == null)
          {
            if (r > 0)
            {
              var adjacentCard = BoardService.GetLocationCard(state, new BoardPos(r - 1, c));
              if (adjacentCard != null && (!onlyNextToPlayerOwned || adjacentCard.IsOwnedByPlayer))
              {
                positions.Add(pos);
                // continue stops the remaining neighbour checks, so a cell is added at most once.
                continue;
              }
            }
            if (c < cells.Columns - 1)
            {
              var adjacentCard = BoardService.GetLocationCard(state, new BoardPos(r, c + 1));
              if (adjacentCard != null && (!onlyNextToPlayerOwned || adjacentCard.IsOwnedByPlayer))
              {
                positions.Add(pos);
                continue;
              }
            }
            if (r < cells.Rows - 1)
            {
              var adjacentCard = BoardService.GetLocationCard(state, new BoardPos(r + 1, c));
              if (adjacentCard != null && (!onlyNextToPlayerOwned || adjacentCard.IsOwnedByPlayer))
              {
                positions.Add(pos);
                continue;
              }
            }
            if (c > 0)
            {
              var adjacentCard = BoardService.GetLocationCard(state, new BoardPos(r, c - 1));
              if (adjacentCard != null && (!onlyNextToPlayerOwned || adjacentCard.IsOwnedByPlayer))
              {
                positions.Add(pos);
                continue;
              }
            }
          }
        }
      }
      return positions.ToImmutableArray();
    }

    /// <summary>
    /// Returns (unit, state), the reverse of the other tuples here. When more than one cell is
    /// reachable, player-owned locations are preferred if any exist. The choice among the remaining
    /// cells is uniform.
    /// </summary>
    private (Card unit, GameState state) MoveUnit(GameState state, Card unit)
    {
      if (MovementService.CanBeMoved(state, unit))
      {
        var movablePositions = MovementService.GetPositionsMovableTo(state, unit);
        if (movablePositions.Length > 0)
        {
          if (movablePositions.Length > 1)
          {
            var playerOwnedPositions = movablePositions.Where(p =>
            {
              var locationCard = BoardService.GetLocationCard(state, p);
              return locationCard != null && locationCard.IsOwnedByPlayer;
            }).ToImmutableArray();
            if (playerOwnedPositions.Length > 0)
            {
              movablePositions = playerOwnedPositions;
            }
          }
          var random = state.Random;
          var index = random.Next(movablePositions.Length, ref random);
          // The advanced random is written back before Move, so the move sees the updated random
          // and the same draw is not reused.
          state = state.WithRandom(random);
          var pos = movablePositions[index];
          (state, unit) = MovementService.Move(state, unit, pos);
        }
      }
      return (unit, state);
    }

    #endregion
  }
}
