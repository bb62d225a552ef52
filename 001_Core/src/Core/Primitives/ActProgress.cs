/*
 * Three-step progress scale; each step has other names that share its value.
 */
namespace Telmetra.Thronedream.Core {
    public enum ActProgress {
        Early = 0,
        Far = Early,
        InBeginning = Early,
        NotStarted = Early,

        Medium = 1,
        InProgress = Medium,
        Started = Medium,

        Close = 2,
        InDanger = Close,
        Complete = Close
    }
}
