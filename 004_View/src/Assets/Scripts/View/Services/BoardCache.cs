/*
 * Keeps board textures rendered from UI Toolkit controls. There is one texture per board cell,
 * keyed by the location card ID and the condition card ID (-1 when the cell has no condition), and
 * one per token, keyed by card ID. RefreshCacheAsync drops entries whose key is no longer on the
 * board, then re-renders only entries whose card versions changed. All renders run together, and
 * the refresh completes when every one has finished. Replaced or dropped textures are collected
 * rather than destroyed, and the next RefreshCacheAsync call destroys them first. Initialize must
 * be called before any render.
 */
using DG.Tweening;
using Telmetra.Thronedream.View.Controls;
using Telmetra.Thronedream.View.Mouse;
using Telmetra.Thronedream.ViewModel.State;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UIElements;

namespace Telmetra.Thronedream.View.Services
{
    internal class BoardTextureCache : MonoBehaviour, IBoardTextureCache
    {
        private readonly ConcurrentDictionary<(int, int), CellTexture> CellTextures = new ConcurrentDictionary<(int, int), CellTexture>();
        private readonly ConcurrentDictionary<int, TokenTexture> TokenTextures = new ConcurrentDictionary<int, TokenTexture>();

        /// <summary>
        /// Textures taken out of the cache that are still alive. The next RefreshCacheAsync
        /// destroys them; ClearCache does not.
        /// </summary>
        private readonly List<Texture2D> TexturesToRelease = new List<Texture2D>();

        private IImageCache ImageCache;
        private IVisualElementToTextureRenderer VisualElementToTextureRenderer;

        public void Initialize(
            IImageCache imageCache,
            IVisualElementToTextureRenderer visualElementToTextureRenderer
        )
        {
            ImageCache = imageCache;
            VisualElementToTextureRenderer = visualElementToTextureRenderer;
        }

        public void ClearCache()
        {
            // ClearCache destroys every cached texture immediately.
            foreach (var cellTexture in CellTextures.Values)
            {
                Destroy(cellTexture.Texture);
            }
            CellTextures.Clear();

            foreach (var tokenTexture in TokenTextures.Values)
            {
                Destroy(tokenTexture.Texture);
            }
            TokenTextures.Clear();
        }

        public Task RefreshCacheAsync(
            IReadOnlyList<(CardView, CardView)> cellViews,
            IReadOnlyList<CardView> tokenViews
        )
        {
            // Remove from the cache cards that no longer exist
            for(int i = 0; i < TexturesToRelease.Count; i++)
            {
                Destroy(TexturesToRelease[i]);
            }
            TexturesToRelease.Clear();

            // Builds the set of keys still on the board in the same form as the cache keys; for
            // example, location 7 with no condition becomes (7, -1).
            var locationViewSet = new HashSet<(int, int)>(cellViews.Select(cellView => (cellView.Item1.CardID, cellView.Item2?.CardID ?? -1)));
            // ToList takes a snapshot of the stale keys before entries are removed from the
            // dictionary.
            foreach ((int, int) key in CellTextures.Keys.Where(key => !locationViewSet.Contains(key)).ToList())
            {
                TexturesToRelease.Add(CellTextures[key].Texture);
                CellTextures.TryRemove(key, out var _);
            }

            var tokenViewSet = new HashSet<int>(tokenViews.Select(cardView => cardView.CardID));
            foreach (int key in TokenTextures.Keys.Where(cardID => !tokenViewSet.Contains(cardID)).ToList())
            {
                TexturesToRelease.Add(TokenTextures[key].Texture);
                TokenTextures.TryRemove(key, out var _);
            }

            // After pruning, every remaining and new view goes through the version check in
            // AddToCacheAsync.
            return AddToCacheAsync(cellViews, tokenViews);
        }

        public Task AddToCacheAsync(
                IReadOnlyList<(CardView, CardView)> cellViews,
                IReadOnlyList<CardView> tokenViews
        )
        {
            List<Task> tasks = new List<Task>();

            // Each render starts at once. WhenAll completes when all have finished and faults if
            // any of them throws.
            tasks.AddRange(cellViews.Select(cellView => RefreshCellCacheAsync(cellView.Item1, cellView.Item2)));
            tasks.AddRange(tokenViews.Select(RefreshTokenCacheAsync));

            return Task.WhenAll(tasks);
        }

        public Texture2D GetCachedCellTexture(CardView locationView, CardView conditionView)
        {
            // Returns null when the pair has not been rendered yet, for example while a refresh is
            // still running.
            if (CellTextures.TryGetValue((locationView.CardID, conditionView?.CardID ?? -1), out var cellTexture) == true)
            {
                return cellTexture.Texture;
            }
            return null;
        }

        public Texture2D GetCachedTokenTexture(CardView tokenView)
        {
            if (TokenTextures.TryGetValue(tokenView.CardID, out var tokenTexture) == true)
            {
                return tokenTexture.Texture;
            }
            return null;
        }

        private async Task RefreshCellCacheAsync(CardView location, CardView condition)
        {
            (int, int) key = (location.CardID, condition?.CardID ?? -1);
            // The cached texture is reused only when the location version matches and the
            // condition is either absent on both sides or present with the same version.
            if (CellTextures.TryGetValue(key, out var cellTexture) == true)
            {
                if (cellTexture.Location.Version == location.Version)
                {
                    if(
                        (cellTexture.Condition == null && condition == null) ||
                        (cellTexture.Condition != null && condition != null && cellTexture.Condition.Version == condition.Version)    
                    )
                    {
                        return;
                    }
                }
            }

            // cellTexture is non-null only when an outdated entry exists; a new key has nothing to
            // release.
            if(cellTexture != null)
            {
                TexturesToRelease.Add(cellTexture.Texture);
            }
             
            LocationOnBoardControl locationControl = new LocationOnBoardControl(ImageCache);
            locationControl.Update(location, condition);
            // Cells render at 1024 x 1024 with trilinear filtering and mipmaps. The -0.5f and 4
            // arguments are passed to the renderer as they stand.
            Texture2D texture = await VisualElementToTextureRenderer.ToMipmappedTextureAsync(locationControl.Root, new Vector2Int(1024, 1024), FilterMode.Trilinear, -0.5f, 4);

            // The entry stores the exact views it was built from, so the next refresh can compare
            // versions.
            CellTextures[key] = new CellTexture(location, condition, texture);
        }

        private async Task RefreshTokenCacheAsync(CardView card)
        {
            if (TokenTextures.TryGetValue(card.CardID, out var tokenTexture) == true)
            {
                if (tokenTexture.Card.Version == card.Version)
                {
                    return;
                }
            }
            
            if(tokenTexture != null)
            {
                TexturesToRelease.Add(tokenTexture.Texture);
            }

            TokenOnBoardControl tokenControl = new TokenOnBoardControl(ImageCache);
            tokenControl.Update(card);
            // Tokens render at 512 x 512, half the cell size in each direction, with the same
            // filtering settings.
            Texture2D texture = await VisualElementToTextureRenderer.ToMipmappedTextureAsync(tokenControl.Root, new Vector2Int(512, 512), FilterMode.Trilinear, -0.5f, 4);

            TokenTextures[card.CardID] = new TokenTexture(card, texture);
        }

        /// <summary>
        /// Pairs the rendered texture with the card views it was drawn from.
        /// </summary>
        private record CellTexture(
            CardView Location,
            CardView Condition,
            Texture2D Texture);

        private record TokenTexture(
            CardView Card,
            Texture2D Texture);
    }
}
