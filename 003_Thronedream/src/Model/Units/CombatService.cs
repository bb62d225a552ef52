/*
 * Runs the combat phase: board positions are scanned in row-major order, and a combat opens
 * wherever a player unit and an enemy unit both reside. The player can then adjust the proposed
 * damage split before the combat is concluded. GameState carries everything between calls:
 * StepIteration holds the scan position and Combat holds the open CombatData. The expected order
 * of calls is StartOrContinueCombatPhase, then any number of ModifyDistribution calls, then
 * ConcludeCombat, repeated until the phase returns true. StartCombat totals each side's effective
 * strength plus bonuses and builds a default distribution, which CanConcludeCombat checks.
 * ConcludeCombat applies the damage, classifies the result, updates location ownership and records
 * history and story entries.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.History;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Locations;
using Telmetra.Thronedream.Model.Story;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Units.Effects;
using Telmetra.Thronedream.Model.Zones;
using Telmetra.Thronedream.Model.Zones.Board;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Telmetra.Utility;
#nullable disable
namespace Telmetra.Thronedream.Model.Units;

internal class CombatService(
    IServiceProvider serviceProvider,
    IGameParameters gameParameters,
    ICardService cardService,
    IBoardService boardService,
    IUnitService unitService,
    ILocationService locationService,
    IEffectService effectService,
    IModifiedCombatDamageCalculator modifiedCombatDamageCalculator) : ICombatService {
    private readonly IServiceProvider ServiceProvider = serviceProvider;
    /// <summary>
    /// Only the game parameters are null-checked here; their board size drives the scan in
    /// StartOrContinueCombatPhase.
    /// </summary>
    private readonly IGameParameters GameParameters = gameParameters ?? throw new ArgumentNullException(nameof(gameParameters));
    private readonly ICardService CardService = cardService;
    private readonly IBoardService BoardService = boardService;
    private readonly IUnitService UnitService = unitService;
    private readonly ILocationService LocationService = locationService;
    private readonly IEffectService EffectService = effectService;
    private readonly IModifiedCombatDamageCalculator ModifiedCombatDamageCalculator = modifiedCombatDamageCalculator;

    /// <summary>
    /// Returns true once every position has been checked, and false while a combat is open at the
    /// current one. A step iteration i maps to row i / Column and column i % Column. For example,
    /// with 4 columns iteration 5 is (1,1), and the scan ends at (Row, 0), which is iteration
    /// Row*Column.
    /// </summary>
    public (bool, GameState) StartOrContinueCombatPhase(GameState state)
    {
        int currentIteration = state.StepIteration;

        var boardPos = new BoardPos((currentIteration / GameParameters.BoardSize.Column), (currentIteration % GameParameters.BoardSize.Column));

        while (boardPos != new BoardPos(GameParameters.BoardSize.Row, 0))
        {
            // A combat opens only when none is held. On the call after a combat, Combat is still
            // set, so the same position is not checked again and the scan moves on, even if both
            // sides survived.
            if (state.Combat == null && CombatCheck(state, boardPos))
            {
                state = StartCombat(state, boardPos);
                // Storing the unchanged iteration makes the next call resume at this same
                // position, where the non-null Combat makes it step past.
                state = state.WithStepIteration(currentIteration);
                // Don't proceed to next position.
                return (false, state);
            }

            currentIteration++;
            boardPos = new BoardPos((currentIteration / GameParameters.BoardSize.Column), (currentIteration % GameParameters.BoardSize.Column));

            // The finished combat is dropped only after the scan leaves its position, so
            // ConcludeCombat's result stays in state until the next call.
            if (state.Combat != null)
            {
                // Clear earlier combat
                state = state.WithCombat(null);
            }
        }

        // Reset so the next combat phase starts again at (0,0).
        state = state.WithStepIteration(0);

        // Combat step done when BoardSize combat checks have been made.
        return (true, state);
    }

    /// <summary>
    /// Tells whether the side chosen by onPlayerSide has a real choice in splitting the damage it
    /// receives, which comes from the other side's total. Example: 5 damage against units of
    /// effective strength 2 and 3 gives false, since every unit must take full damage.
    /// </summary>
    public bool CanModifyDistribution(GameState state, CombatData combat, bool onPlayerSide)
    {
        int damageToDistribute = onPlayerSide ? combat.DamageDealtByEnemy : combat.DamageDealtByPlayer;
        if (damageToDistribute <= 0)
            return false;

        int numUnits = 0;
        int totalStrength = 0;
        for (int i = 0; i < combat.DamageDistribution.Count; i++)
        {
            var ddc = combat.DamageDistribution[i];
            var unit = CardService.GetCard(state, ddc.CardID);
            if (unit.IsOwnedByPlayer == onPlayerSide)
            {
                numUnits++;
                totalStrength += UnitService.CalculateEffectiveStrength(unit);
            }
        }

        // Fewer steps if only a single unit is defending
        if (numUnits <= 1)
            return false;

        // All damage can be assigned to a single unit only
        if (damageToDistribute >= totalStrength)
            return false;

        return true;
    }

    /// <summary>
    /// Checks one step of ModifyDistribution. A card not in the distribution is refused, and a
    /// negative delta may not lower its damage below zero. A positive delta may not push damage
    /// above the card's effective strength, nor exceed what its side still has undistributed.
    /// Example: enemy dealt 6 with 4 already assigned to player units, so delta 3 is refused and
    /// delta 2 is accepted if strength allows.
    /// </summary>
    public bool CanModifyDistribution(CombatData combat, Card card, int damageDelta)
    {
        var distribution = combat.DamageDistribution;
        int idx = distribution.IndexOfFirst(d => d.CardID == card.ID);
        if (idx < 0)
            return false;
        var unit = distribution[idx];

        if (damageDelta < 0)
        {
            return unit.Damage >= Math.Abs(damageDelta);
        }
        else
        {
            if (UnitService.CalculateEffectiveStrength(card) < unit.Damage + damageDelta)
                return false;

            int damageDistributed = card.IsOwnedByPlayer ? combat.DamageDistributedToPlayer : combat.DamageDistributedToEnemy;
            int totalDamage = card.IsOwnedByPlayer ? combat.DamageDealtByEnemy : combat.DamageDealtByPlayer;
            if (totalDamage - damageDistributed < damageDelta)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Throws when no combat is open or the change is refused, so the three-argument
    /// CanModifyDistribution is the test to call first. The card's entry and its side's distributed
    /// total move by the same delta, and CanConclude is recomputed on the new totals.
    /// </summary>
    public GameState ModifyDistribution(GameState state, Telmetra.Thronedream.Model.Cards.Card card, int damageDelta)
    {
        if (state.Combat == null)
            throw new InvalidOperationException("Combat is not in progress");

        var combat = state.Combat;

        if (!CanModifyDistribution(combat, card, damageDelta))
            throw new InvalidOperationException("The distribution cannot be modified as requested");

        var distribution = combat.DamageDistribution;
        int idx = distribution.IndexOfFirst(d => d.CardID == card.ID);
        var unit = distribution[idx];
        unit = unit.WithDamage(unit.Damage + damageDelta);
        distribution = distribution.SetItem(idx, unit);
        // Damage on an enemy card counts as distributed by the player, and the reverse, matching
        // the fields CanConcludeCombat compares.
        int damageDistributedToEnemy = combat.DamageDistributedToEnemy + (card.IsOwnedByPlayer ? 0 : damageDelta);
        int damageDistributedToPlayer = combat.DamageDistributedToPlayer + (card.IsOwnedByPlayer ? damageDelta : 0);

        bool canConclude = CanConcludeCombat(state, distribution, combat.DamageDealtByPlayer, damageDistributedToEnemy, combat.DamageDealtByEnemy, damageDistributedToPlayer);

        combat = combat.WithDamageDistribution(distribution).WithDamageDistributedToEnemy(damageDistributedToEnemy).WithDamageDistributedToPlayer(damageDistributedToPlayer).WithCanConclude(canConclude);

        return state.WithCombat(combat);
    }

    /// <summary>
    /// Requires an open combat whose CanConclude flag is set. The whole distribution is applied in
    /// one DamageUnits call, then each card is looked up again to see where it ended up.
    /// </summary>
    public GameState ConcludeCombat(GameState state)
    {
        if (state.Combat == null)
            throw new InvalidOperationException("Combat is not in progress");

        if (!state.Combat.CanConclude)
            throw new InvalidOperationException("Combat cannot be concluded as requested");

        var distribution = state.Combat.DamageDistribution;

        List<int> playerUnits = new();
        List<int> enemyUnits = new();
        List<int> unitsLostByPlayer = new();
        List<int> unitsLostByEnemy = new();
        bool playerStillInCombat = false, enemyStillInCombat = false;

        var distributionCards = new List<Card>();
        var damageDistr = new List<int>();
        for (int i = 0; i < distribution.Count; i++)
        {
            var ddc = distribution[i];
            var unit = CardService.GetCard(state, ddc.CardID);
            if (unit.IsOwnedByPlayer)
                playerUnits.Add(ddc.CardID);
            else
                enemyUnits.Add(ddc.CardID);

            distributionCards.Add(unit);
            damageDistr.Add(ddc.Damage);
        }
        // Cards are re-read after this call because the returned state holds their new zones.
        state = UnitService.DamageUnits(state, distributionCards, damageDistr, null);

        for (int i = 0; i < distribution.Count; i++)
        {
            var ddc = distribution[i];
            var unit = CardService.GetCard(state, ddc.CardID);
            // A card now in CardZone.OtherPlayerDiscard is counted as lost for its owner's side;
            // any other zone means that side still has a unit in the fight.
            if (unit.Zone == CardZone.OtherPlayerDiscard && unit.IsOwnedByPlayer)
                unitsLostByPlayer.Add(ddc.CardID);
            else if (unit.Zone == CardZone.OtherPlayerDiscard)
                unitsLostByEnemy.Add(ddc.CardID);

            if (unit.Zone != CardZone.OtherPlayerDiscard)
            {
                if (unit.IsOwnedByPlayer)
                    playerStillInCombat = true;
                else
                    enemyStillInCombat = true;
            }
        }

        // Example: if only enemy units remain outside the discard zone, the result is
        // NoBattleEnemyStillInPlay; survivors on both sides leave it UnresolvedWithBattle.
        var result = (playerStillInCombat, enemyStillInCombat) switch
        {
            (true, true) => CombatResult.UnresolvedWithBattle,
            (true, false) => CombatResult.NoBattleUnitsStillInPlay,
            (false, true) => CombatResult.NoBattleEnemyStillInPlay,
            (false, false) => CombatResult.NoBattleNoUnitsInPlay,
        };

        // The combat stays in state with its result; StartOrContinueCombatPhase clears it on its
        // next call.
        var combat = state.Combat.WithResult(result);

        var resolutionCard = BoardService.GetLocationCard(state, state.Combat.BoardPosition);
        // Location ownership has to be checked first, so that the new location is gained if combat was concluded.
        state = LocationService.LocationOwnershipCheck(state, resolutionCard).Item1;

        var playerArr = ImmutableArray.ToImmutableArray(playerUnits);
        var enemyArr = ImmutableArray.ToImmutableArray(enemyUnits);
        var lostPlArr = ImmutableArray.ToImmutableArray(unitsLostByPlayer);
        var lostEnArr = ImmutableArray.ToImmutableArray(unitsLostByEnemy);
        // History keeps losses per side, while the story element gets both loss lists joined,
        // player losses first.
        var historicalElement = new CombatHistoricalElement(state.NumTurn, resolutionCard.ID, playerArr, enemyArr, lostPlArr, lostEnArr, result);

        var storyElement = new CombatStoryElement(resolutionCard.ID, playerArr, enemyArr, lostPlArr.AddRange(lostEnArr), result, state.NumTurn);
        state = state.WithHistory(state.History.Add(historicalElement))
                    .WithStory(state.Story.Add(storyElement))
                    .WithCombat(combat);

        return state;
    }

    /// <summary>
    /// True only when the position holds at least one player-owned unit and one enemy unit; other
    /// card types there do not count.
    /// </summary>
    private bool CombatCheck(GameState state, BoardPos boardPosition)
    {
        // This also checks for location cards. Located cards will be ignored.
        var residents = BoardService.GetResidentCards(state, boardPosition);

        bool playerResident = residents.Any(c => c.CardType == CardType.Unit && c.IsOwnedByPlayer);
        bool enemyResident = residents.Any(c => c.CardType == CardType.Unit && !c.IsOwnedByPlayer);

        return playerResident && enemyResident;
    }

    /// <summary>
    /// A side can conclude when all damage the opposing side dealt to it has been assigned, or when
    /// each of its units carries damage equal to its effective strength. A side with no units in
    /// the distribution counts as all dead, because All is true on an empty sequence. Example: the
    /// player deals 7 to enemy units of strength 2 and 3; assigning 2 and 3 allows concluding even
    /// though only 5 of 7 is distributed.
    /// </summary>
    private bool CanConcludeCombat(GameState state,
        ImmutableList<DamageToCard> distribution,
        int damageDealtByPlayer,
        int damageDistributedToEnemy,
        int damageDealtByEnemy,
        int damageDistributedToPlayer)
    {
        // Generic damage distribution checks.
        // If all units are dead, we should be able to always conclude combat. This will cause some leftover damage on cards though.
        bool allPlayerUnitsDead = distribution
            .Where(d => CardService.GetCard(state, d.CardID).IsOwnedByPlayer)
            .All(d => d.Damage == UnitService.CalculateEffectiveStrength(CardService.GetCard(state, d.CardID)));
        bool allEnemyUnitsDead = distribution
            .Where(d => !CardService.GetCard(state, d.CardID).IsOwnedByPlayer)
            .All(d => d.Damage == UnitService.CalculateEffectiveStrength(CardService.GetCard(state, d.CardID)));

        return (damageDealtByPlayer == damageDistributedToEnemy || allEnemyUnitsDead)
            && (damageDealtByEnemy == damageDistributedToPlayer || allPlayerUnitsDead);
    }

    /// <summary>
    /// Throws when a combat is already open or the position fails CombatCheck. The player's damage
    /// is split over enemy units automatically, and the enemy's damage is spread over player units
    /// as a starting point the player can adjust.
    /// </summary>
    private GameState StartCombat(GameState state, BoardPos boardPosition)
    {
        if (state.Combat != null)
            throw new InvalidOperationException("Combat is already in progress");

        if (!CombatCheck(state, boardPosition))
            throw new InvalidOperationException("Combat cannot be started at the specified location");

        // This also checks for location cards. Located cards will be ignored.
        var residents = BoardService.GetResidentCards(state, boardPosition);
        var enemyUnitsStrengthOrdered = ImmutableArray.ToImmutableArray(residents
            .Where(c => c.CardType == CardType.Unit && !c.IsOwnedByPlayer)
            .OrderBy(UnitService.CalculateEffectiveStrength));

        var playerUnits = ImmutableArray.ToImmutableArray(residents
            .Where(c => c.CardType == CardType.Unit && c.IsOwnedByPlayer));

        List<DamageToCard> distribution = new();

        var ctx = CalculateBonusDamage(state, boardPosition);

        int enemyUnitDamage = 0;
        foreach (var enemyUnit in enemyUnitsStrengthOrdered)
            enemyUnitDamage += UnitService.CalculateEffectiveStrength(enemyUnit);

        int playerUnitDamage = 0;
        foreach (var playerUnit in playerUnits)
            playerUnitDamage += UnitService.CalculateEffectiveStrength(playerUnit);

        // Bonuses can be negative, so the totals are clamped at zero; for example, strength 3 with
        // bonus -5 deals 0.
        int damageDealtByEnemy = Math.Max(0, enemyUnitDamage + ctx.EnemyUnitBonusDamage);
        int damageDealtByPlayer = Math.Max(0, playerUnitDamage + ctx.PlayerUnitBonusDamage);
        // These copies exist because damageDealtByEnemy and enemyDamageReceived are used up by the
        // loops below, while CombatData needs the original totals.
        int actualDamageDealtByEnemy = damageDealtByEnemy;
        int enemyDamageReceived = damageDealtByPlayer;

        int playerDamageDone = 0;

        // Weakest units are instructed to take damage first, so they get removed early (and remove cards early-play effects)
        var enemyUnitsWeakestFirst = ImmutableArray.ToImmutableArray(enemyUnitsStrengthOrdered
            .OrderBy(UnitService.CalculateEffectiveStrength)
            .ThenByDescending(u => u.Effects.Length));

        // Each enemy unit takes as much as it can hold until the player's damage runs out.
        // Example: 6 damage against strengths 2 and 5 assigns 2, then 4; damage beyond the total
        // strength is never assigned.
        for (int i = 0; i < enemyUnitsWeakestFirst.Length; i++)
        {
            var enemyUnit = enemyUnitsWeakestFirst[i];
            int unitStrength = UnitService.CalculateEffectiveStrength(enemyUnit);
            int damage = Math.Min(enemyDamageReceived, unitStrength);
            var distr = new DamageToCard(damage, enemyUnit.ID);
            distribution.Add(distr);
            enemyDamageReceived -= damage;
            playerDamageDone += damage;
        }

        // Player units start at zero so the lookups by card ID below find them.
        for (int i = 0; i < playerUnits.Length; i++)
            distribution.Add(new DamageToCard(0, playerUnits[i].ID));

        int enemyDamageDone = 0;

        // Strongest units are instructed to take damage first, so they get removed early (and remove cards early-play effects)
        var playerUnitsStrongestFirst = ImmutableArray.ToImmutableArray(playerUnits.OrderByDescending(UnitService.CalculateEffectiveStrength).ThenBy(u => u.Effects.Length));

        // Allocate minimum player damage distribution to dead or near-dead units first.
        while (damageDealtByEnemy > 0)
        {
            // Each pass adds one point to every unit with more than one point of strength left, so
            // this phase never brings a unit to lethal damage. Another pass runs only if some unit
            // still had more than two left. Example: strengths 4 and 2 with 5 damage: pass one
            // gives 1 and 1, pass two raises the strength-4 unit to 2, and pass three raises it to
            // 3 and stops with 1 point left.
            bool addedPass = false;

            for (int i = 0; i < playerUnitsStrongestFirst.Length; i++)
            {
                var playerUnit = playerUnitsStrongestFirst[i];
                int idx = distribution.IndexOfFirst(d => d.CardID == playerUnit.ID);
                var distr = distribution[idx];

                int strength = UnitService.CalculateEffectiveStrength(playerUnit);
                int diff = strength - distr.Damage;

                // If a unit will survive, but almost be destroyed by the enemy, give the player some freedom to avoid death.
                // Especially noticable when comparing the first enemy unit and the start of the second player unit.
                // If it already considered to be dead, or will survive anyway, don't do anything.
                if (diff > 1)
                {
                    distr = distr.WithDamage(distr.Damage + 1);
                    distribution[idx] = distr;
                    damageDealtByEnemy--;
                    enemyDamageDone++;

                    // This break leaves only the inner loop; the outer while then ends on its own
                    // condition.
                    if (damageDealtByEnemy == 0)
                        break;

                    // We have done enough, but we guaranteed that the previous unit will survive.
                    // Only halt the process if this unit will not recieve more damage.
                    // This mechanic might make holding units weaker.
                    if (diff > 2)
                        addedPass = true;
                }
            }

            if (!addedPass)
                break;
        }

        // Give the remaining damage to the player in a weakest player unit order.
        if (damageDealtByEnemy > 0)
        {
            // Orders by the Strength property rather than effective strength, then by fewer
            // effects. Each unit gets at most one more point. Continuing the example, the
            // strength-2 unit ends at 2, giving 3 and 2. Damage beyond one point per unit stays
            // undistributed, which canConclude reflects.
            var playerUnitOrdered = ImmutableArray.ToImmutableArray(playerUnits.OrderBy(u => u.Strength).ThenBy(u => u.Effects.Length));

            for (int i = 0; i < playerUnitOrdered.Length; i++)
            {
                if (damageDealtByEnemy == 0)
                    break;

                var playerUnit = playerUnitOrdered[i];

                int idx = distribution.IndexOfFirst(d => d.CardID == playerUnit.ID);
                var distr = distribution[idx];
                distr = distr.WithDamage(distr.Damage + 1);
                distribution[idx] = distr;
                enemyDamageDone++;
                damageDealtByEnemy--;
            }
        }

        var distributionImm = distribution.ToImmutableList();

        // We should always have a valid conclusion here, because all damage should be distributed. Double-check for sanity though.
        bool canConclude = CanConcludeCombat(state, distributionImm, damageDealtByPlayer, playerDamageDone, actualDamageDealtByEnemy, enemyDamageDone);

        // The opening result is Unresolved, and ConcludeCombat replaces it. The effect list from
        // CalculateBonusDamage is stored with the combat.
        var combat = new CombatData(boardPosition,
                                    actualDamageDealtByEnemy,
                                    damageDealtByPlayer,
                                    distributionImm,
                                    playerDamageDone,
                                    enemyDamageDone,
                                    canConclude,
                                    CombatResult.Unresolved,
                                    ImmutableArray.ToImmutableArray(ctx.Effects));

        return state.WithCombat(combat);
    }


    // Calculate damage bonus added from location, various card modifications
    private (ImmutableArray<CombatCardEffect> Effects, int EnemyUnitBonusDamage, int PlayerUnitBonusDamage) CalculateBonusDamage(GameState state, BoardPos boardPosition)
    {
        // Only unit cards count as residents, both for the calculator and for the near-card test
        // below.
        var residents = BoardService.GetResidentCards(state, boardPosition).Where(c => c.CardType == CardType.Unit).ToList();

        var locationCtx = ModifiedCombatDamageCalculator.CalculateCombatDamageModifiers(state, residents);
        var effects = locationCtx.Effects.ToList();

        int enemyUnitBonusDamage = locationCtx.EnemyUnitDamageBonus;
        int playerUnitBonusDamage = locationCtx.PlayerUnitDamageBonus;

        var locationCard = BoardService.GetLocationCard(state, boardPosition);

        // Every card at the position is scanned for ColocatedUnitsDealLessDamageEffect, not only
        // resident units.
        var allResidents = BoardService.GetCardsAt(state, boardPosition);

        for (int i = 0; i < allResidents.Length; i++)
        {
            var unitCard = allResidents[i];
            var gpCards = EffectService.GetEffects<ColocatedUnitsDealLessDamageEffect>(state, unitCard, false);

            for (int j = 0; j < gpCards.Length; j++)
            {
                var effect = gpCards[j];
                // An effect bound to a specific card (ID other than -1) applies only when that
                // card is the location card or a resident unit here.
                if (effect.NearSpecificCardID != -1
                    && (locationCard == null || effect.NearSpecificCardID != locationCard.ID)
                    && !residents.Any(u => u.ID == effect.NearSpecificCardID))
                    continue;

                effects.Add(new CombatCardEffect(state, unitCard, effect, unitCard.IsOwnedByPlayer != effect.EffectsSameSide, ServiceProvider));

                // The effect lowers the player's bonus when the card's ownership matches
                // EffectsSameSide, and the enemy's otherwise. For example, an enemy card with
                // EffectsSameSide false and Amount 2 takes 2 from the player's damage.
                if (unitCard.IsOwnedByPlayer == effect.EffectsSameSide)
                    playerUnitBonusDamage -= effect.Amount;
                else
                    enemyUnitBonusDamage -= effect.Amount;
            }
        }

        return (ImmutableArray.ToImmutableArray(effects), enemyUnitBonusDamage, playerUnitBonusDamage);
    }
}
