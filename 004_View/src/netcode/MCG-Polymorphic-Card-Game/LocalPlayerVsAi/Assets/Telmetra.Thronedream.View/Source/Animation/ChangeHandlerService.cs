/*
 * Routes each view state change to the one handler registered for its exact runtime type, after
 * warming two caches. The constructor builds the type-to-handler map from every injected handler's
 * HandledTypes and throws if two handlers claim the same type. Handle awaits image caching, then
 * board texture caching, and only then the handler, so a handler starts after the images, cells
 * and tokens its change added are cached.
 */
namespace Telmetra.Thronedream.View.Animation;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Telmetra.Thronedream.View.Services;
using Telmetra.Thronedream.ViewModel.StateChanges;

internal class ChangeHandlerService : IChangeHandlerService
{
    private readonly IImageCache ImageCache;
    private readonly IBoardTextureCache BoardTextureCache;

    private readonly Dictionary<Type, IChangeHandler> ChangeHandlers = new();

    public ChangeHandlerService(IImageCache imageCache, IBoardTextureCache boardTextureCache, IEnumerable<IChangeHandler> changeHandlers)
    {
        ImageCache = imageCache;
        BoardTextureCache = boardTextureCache;

        foreach (var changeHandler in changeHandlers)
        {
            foreach (var handledType in changeHandler.HandledTypes)
            {
                if (ChangeHandlers.ContainsKey(handledType))
                {
                    throw new InvalidOperationException($"Change handler for type {handledType} already exists.");
                }

                ChangeHandlers[handledType] = changeHandler;
            }
        }
    }

    public async Task Handle(IViewStateChange change)
    {
        if (change.AddedImageFilePaths.Count > 0)
        {
            await this.ImageCache.CacheAll(change.AddedImageFilePaths);
        }

        if (change.AddedOrUpdatedCells.Count > 0 || change.AddedOrUpdatedTokens.Count > 0)
        {
            await this.BoardTextureCache.AddToCacheAsync(change.AddedOrUpdatedCells, change.AddedOrUpdatedTokens);
        }

        // The lookup uses the exact runtime type, so a subclass of a handled type finds no
        // handler, and an unregistered change gets only the caching steps.
        if (ChangeHandlers.TryGetValue(change.GetType(), out var handler))
        {
            await handler.Handle(change);
        }
    }
}
