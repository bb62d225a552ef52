/*
 * Runs the combat phase step by step, reporting whether it is finished. It checks and applies
 * changes to how combat damage is distributed, and concludes combat; each change returns a
 * GameState.
 */
using Telmetra.Thronedream.Model.Cards;

namespace Telmetra.Thronedream.Model.Units
{
    interface ICombatService
    {
        (bool, GameState) StartOrContinueCombatPhase(GameState state);
        bool CanModifyDistribution(GameState state, CombatData combat, bool onPlayerSide);
        /// <summary>
        /// This overload checks one card and one damage change, while the other checks a whole side
        /// of the combat.
        /// </summary>
        bool CanModifyDistribution(CombatData combat, Card card, int damageDelta);
        GameState ModifyDistribution(GameState state, Card card, int damageDelta);
        GameState ConcludeCombat(GameState state);
    }
}
