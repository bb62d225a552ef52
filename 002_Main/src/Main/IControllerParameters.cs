/*
 * Supplies the pause, in milliseconds, to leave between view state changes.
 */
namespace Telmetra.Thronedream.Main
{
    internal interface IControllerParameters
    {
        int DelayBetweenViewStateChangesMs { get; }
    }
}
