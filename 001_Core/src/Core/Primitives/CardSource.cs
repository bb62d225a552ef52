namespace Telmetra.Thronedream.Core {
    // Player names the planning cards; Enemy and Unknown name threat cards.
    public enum CardSource {
        Planning = 0,
        Player = Planning,
        Threat = 1,
        Enemy = Threat,
        Unknown = Threat,
        Act = 2,
        Reward = 3,
        StartingHand = 4
    }
}
