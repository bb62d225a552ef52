using System.Collections.Generic;
using System.Threading.Tasks;
using Telmetra.Thronedream.Main.Controller.EventHandlers;
using Telmetra.Thronedream.View.Controls;
using Telmetra.Thronedream.ViewModel;

namespace Telmetra.Thronedream.Main.Controller.States
{
    /// <summary>
    /// This state is entered when we are in the middle of a decision,
    /// and we need to "pop up" some info so the player can make a choice between multiple options.
    ///
    /// This state will also handle the action of "re-dismissing" the popup back into UI. In general
    /// any of these states can get popped "back into" the game if a game action needs to be pushed.
    ///
    /// Instructions None of the options here are required to be localized, but can be.
    /// </summary>
    internal class ChooseFromContextOptionsState : InteractionState,
                                                   IOnContextOptionClickedHandler,
                                                   IOnContextOptionsClosedHandler
    {
        /// <summary>
        /// The options are shown as given and identified only by their position in the list.
        /// </summary>
        private readonly string Instruction;
        private readonly IReadOnlyList<string> ContextOptions;

        public ChooseFromContextOptionsState(System.IServiceProvider serviceProvider,
                                             string instruction,
                                             IReadOnlyList<string> contextOptions)
            : base(serviceProvider)
        {
            Instruction = instruction;
            ContextOptions = contextOptions;
        }

        public override Task OnEnterAsync()
        {
            ViewService.ShowContextOptions(ContextOptions);
            // Button texts are null, so the instruction appears only as the caption.
            ViewService.ShowPrimaryAction(
                buttonText: null,
                captionText: Instruction,
                secondaryButtonText: null);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Clicked an option. Send the idx back with the resulting ReEnterStateAsync.
        /// </summary>
        public Task OnContextOptionClicked(int idx)
        {
            // The clicked index is the result handed back when the state below is re-entered. It
            // arrives boxed as object.
            return this.Controller.PopStateAsync(this, idx);
        }

        /// <summary>
        /// Got closed without an option selected. The result is a null index.
        /// </summary>
        public Task OnContextOptionsClosed()
        {
            // Closing returns null, not an index, so the receiving state must tell "no choice"
            // apart from index 0.
            return this.Controller.PopStateAsync(this, null);
        }
    }
}
