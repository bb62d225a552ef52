/*
 * Ends play by showing the event window from the controller's view state with a "Game Over"
 * caption. Entering plays a sound effect and shows the window. Clicking the primary action shows
 * the window and caption again without the sound. Minimizing the window sets the primary action's
 * button text to "EPILOGUE" and keeps the same caption, so the player has a way to bring the
 * window back. No handler here pops the state, so it stays active until some other code replaces
 * it.
 */
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Main.Controller.EventHandlers;
using Telmetra.Thronedream.View.Services;

namespace Telmetra.Thronedream.Main.Controller.States
{
    internal class EndGameEventState : InteractionState,
                                       IOnPrimaryActionClickedHandler,
                                       IOnEventWindowMinimizedHandler
    {
        private readonly IAudioService AudioService;

        public EndGameEventState(System.IServiceProvider serviceProvider)
            : base(serviceProvider)
        {
            AudioService = serviceProvider.GetRequiredService<IAudioService>();
        }

        public override Task OnEnterAsync()
        {
            AudioService.PlayEffect("Audio/Effects/pick_card");
            ViewService.ShowEventWindow(this.Controller.ViewState.EventView, false);
            // Last, show the primary action (to reopen the window again)
            ViewService.ShowPrimaryAction(
                buttonText: null,
                captionText: "Game Over",
                secondaryButtonText: null);

            return Task.CompletedTask;
        }

        public Task OnPrimaryActionClicked()
        {
            ViewService.ShowEventWindow(this.Controller.ViewState.EventView, false);
            // Last, show the primary action (to reopen the window again)
            ViewService.ShowPrimaryAction(
                buttonText: null,
                captionText: "Game Over",
                secondaryButtonText: null);

            return Task.CompletedTask;
        }

        /// <summary>
        /// This is the only place that gives the primary action a button label. Entry and reopen
        /// pass null for the button text.
        /// </summary>
        public Task OnEventWindowMinimized()
        {
            // Last, show the primary action (to reopen the window again)
            ViewService.ShowPrimaryAction(
                buttonText: "EPILOGUE",
                captionText: "Game Over",
                secondaryButtonText: null);

            return Task.CompletedTask;
        }
    }
}
