/*
 * Something that shows its own tooltip when asked.
 */
namespace Telmetra.Thronedream.View.Tooltips
{
    public interface ITooltip
    {
        void ShowTooltip();
    }
}
