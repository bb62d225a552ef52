/*
 * Character trajectory kinds numbered 0 to 4; the default is NoTrajectory.
 */
namespace Telmetra.Thronedream.Core {
    public enum CharacterTrajectory {
        NoTrajectory,
        Maintaining,
        Stubborn,
        Corruptible,
        Devoted
    }
}
