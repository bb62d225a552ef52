using System;
using System.Threading.Tasks;

namespace Telmetra.Thronedream.Main.Controller
{
    internal partial class ControllerService
    {
        /// <summary>Passes a view event to the current interaction state, if that state handles it.</summary>
        private async void HandleEvent<T>(Func<T, Task> handle) where T : class
        {
            if (CurrentState is not T handler)
                return;

            try
            {
                await handle(handler);
            }
            catch (OperationCanceledException)
            {
                // Ignore
            }
            catch (Exception e)
            {
                Logger.Error($"Error handling {typeof(T).Name}", e);
            }
        }
    }
}
