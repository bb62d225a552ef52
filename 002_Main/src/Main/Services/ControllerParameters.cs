/*
 * Supplies a fixed 750 ms delay between view state changes.
 */
namespace Telmetra.Thronedream.Main
{
    internal class ControllerParameters : IControllerParameters
    {
        public int DelayBetweenViewStateChangesMs => 750;
    }
}
