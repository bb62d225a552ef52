namespace Telmetra.Thronedream.Core {
    public enum CardSource {
        Planning,
        Threat,
        Act,
        Player,
        Enemy,
        Reward,
        StartingHand,
        Unknown
    }
}
