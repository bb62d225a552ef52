namespace Telmetra.Thronedream.Core {
    public enum ActTimeLeft {
        Plenty = 0,
        // ActService answers Low when more than seven turns are left.
        Low = Plenty,
        Moderate = 1,
        Critical = 2
    }
}
