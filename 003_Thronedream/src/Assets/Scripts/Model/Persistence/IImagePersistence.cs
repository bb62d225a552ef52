/*
 * Copies image data from a cache into a GameState, fills the cache from a state, or strips the
 * image data out of a state.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Telmetra.Thronedream.Model.Persistence
{
    interface IImagePersistence
    {
        Task<GameState> AddImageDataFromCacheAsync(GameState state, CancellationToken token = default);
        Task PopulateCacheWithImageDataAsync(GameState state, CancellationToken token = default);
        GameState StripImageData(GameState state);
    }
}
