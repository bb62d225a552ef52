namespace Telmetra.Thronedream.ViewModel.StateChanges.Views
{
    public enum FloatingMarkerConcept
	{
		None,
		Turns,
		PercentageRoll,
    }
}
