/*
 * Duration and Randomness are aliases that share the values of Turns and PercentageRoll.
 */
namespace Telmetra.Thronedream.ViewModel.StateChanges.Views
{
    public enum FloatingMarkerConcept
	{
		None,
		Turns,
		PercentageRoll,
		Duration = Turns,
		Randomness = PercentageRoll,
    }
}
