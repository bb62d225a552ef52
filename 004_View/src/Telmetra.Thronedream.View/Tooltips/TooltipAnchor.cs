namespace Telmetra.Thronedream.View.Tooltips
{
    /// <summary>
    /// Which point of the tooltip panel follows the mouse.
    /// </summary>
    public enum TooltipAnchor
    {
        BottomLeft,
        CenterLeft
    }
}
