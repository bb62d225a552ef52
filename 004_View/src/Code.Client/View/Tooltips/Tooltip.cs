/*
 * Base for tooltips shown through a control of type T. Subclasses call OnUpdate after changing
 * their content, so the manager given at construction can re-show them.
 */
namespace Telmetra.Thronedream.View.Tooltips
{
    public abstract class Tooltip<T> : ITooltip
        where T : TooltipControl
    {
        protected readonly T TooltipControl;

        private readonly ITooltipManager TooltipManager;

        public abstract void ShowTooltip();

        protected Tooltip(
            T tooltipControl,
            ITooltipManager tooltipManager)
        {
            TooltipControl = tooltipControl;
            TooltipManager = tooltipManager;
        }

        protected void OnUpdate()
        {
            TooltipManager.OnTooltipModified();
        }
    }
}
