using System;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Model;
using Telmetra.Thronedream.View;

namespace Telmetra.Thronedream.Main.Controller
{
    /// <summary>
    /// Base for controller states. The controller, game and view services are resolved in the
    /// constructor, so a missing registration throws when the state is created, not on its first
    /// event.
    /// </summary>
    internal abstract class InteractionState
    {
        public InteractionState(IServiceProvider serviceProvider)
        {
            // A null provider throws before any service is resolved.
            ServiceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
            this.Controller = serviceProvider.GetRequiredService<IControllerService>();
            this.GameService = serviceProvider.GetRequiredService<IGameService>();
            this.ViewService = serviceProvider.GetRequiredService<IViewService>();
        }
        protected readonly IServiceProvider ServiceProvider;
        protected readonly IControllerService Controller;
        protected readonly IGameService GameService;
        protected readonly IViewService ViewService;

        /// <summary>
        /// By default entering does nothing; states override this to show their windows and primary
        /// action.
        /// </summary>
        public virtual Task OnEnterAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Depending on implementation, OnReEnter might need run if we are effectively clearing "result" back into ViewService.
        /// Since by default, OnEnter will not do this at all (since it will want to start a new "state" or modal window), we don't
        /// want to break the viewService by not being able to interact with the game board.
        /// </summary>
        public virtual Task OnReEnter(object result)
        {
            return Task.CompletedTask;
        }
    }
}
