/*
 * Snapshot of damage assignment for a combat at one board position, split into a player side and
 * an enemy side. Each side has damage dealt, damage assigned and an assignment cap. It also holds
 * per-card rows in Enemies and Friendlies, modify and confirm flags, and the card effects that
 * influenced the fight.
 */
using Telmetra.Thronedream.Core;
using System.Collections.Immutable;

namespace Telmetra.Thronedream.ViewModel.State
{
    public class CombatDamageView
    {
        public readonly BoardPos BoardPosition;
        /// <summary>
        /// DamageDealtByPlayer, DamageAssignedToEnemies and MaxDamageThatCanBeAssignedToEnemies
        /// cover damage flowing onto enemy cards; the next three fields mirror them for damage onto
        /// player cards.
        /// </summary>
        public readonly int DamageDealtByPlayer;
        public readonly int DamageAssignedToEnemies;
        public readonly int MaxDamageThatCanBeAssignedToEnemies;
        public readonly int DamageDealtByEnemy;
        public readonly int DamageAssignedToPlayer;
        public readonly int MaxDamageThatCanBeAssignedToPlayer;
        public readonly ImmutableArray<DamageToCardView> Enemies;
        public readonly ImmutableArray<DamageToCardView> Friendlies;
        public readonly bool CanModify;
        public readonly bool CanConfirm;
        public readonly ImmutableArray<CardEffectView> EffectsFromCards;

        /// <summary>
        /// Every value is stored as given, with no check that assigned damage stays within its
        /// maximum.
        /// </summary>
        public CombatDamageView(BoardPos boardPosition, int damageDealtByPlayer, int damageAssignedToEnemies, int maxDamageThatCanBeAssignedToEnemies, int damageDealtByEnemy, int damageAssignedToPlayer, int maxDamageThatCanBeAssignedToPlayer, ImmutableArray<DamageToCardView> enemies, ImmutableArray<DamageToCardView> friendlies, bool canModify, bool canConfirm, ImmutableArray<CardEffectView> effectsFromCards)
        {
            BoardPosition = boardPosition;
            DamageDealtByPlayer = damageDealtByPlayer;
            DamageAssignedToEnemies = damageAssignedToEnemies;
            MaxDamageThatCanBeAssignedToEnemies = maxDamageThatCanBeAssignedToEnemies;
            DamageDealtByEnemy = damageDealtByEnemy;
            DamageAssignedToPlayer = damageAssignedToPlayer;
            MaxDamageThatCanBeAssignedToPlayer = maxDamageThatCanBeAssignedToPlayer;
            Enemies = enemies;
            Friendlies = friendlies;
            CanModify = canModify;
            CanConfirm = canConfirm;
            EffectsFromCards = effectsFromCards;
        }
    }
}
