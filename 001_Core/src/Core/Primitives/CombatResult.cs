namespace Telmetra.Thronedream.Core {
    // The conclusion names are the story's other names for them: Win, Loss, Draw and Mutual.
    public enum CombatResult {
        Unresolved = 0,

        UnresolvedWithBattle = 1,
        Draw = UnresolvedWithBattle,

        NoBattleUnitsStillInPlay = 2,
        Win = NoBattleUnitsStillInPlay,

        NoBattleEnemyStillInPlay = 3,
        Loss = NoBattleEnemyStillInPlay,

        NoBattleNoUnitsInPlay = 4,
        Mutual = NoBattleNoUnitsInPlay
    }
}
