namespace Telmetra.Thronedream.View.Tooltips
{
    /// <summary>
    /// Shows and hides a tooltip as the mouse enters and leaves its target.
    /// </summary>
    public interface ITooltipManager
    {
        void OnTooltipModified();
    }
}
