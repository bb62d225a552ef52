using System.Collections.Generic;
using System.Threading.Tasks;
using Telmetra.Thronedream.ViewModel.State;
using UnityEngine;

namespace Telmetra.Thronedream.View.Services
{
    /// <summary>
    /// Keeps the rendered textures of the board's cells (location and condition) and tokens.
    /// </summary>
    public interface IBoardTextureCache
    {
        void ClearCache();

        Task RefreshCacheAsync(IReadOnlyList<(CardView, CardView)> cellViews, IReadOnlyList<CardView> tokenViews);

        Task AddToCacheAsync(IReadOnlyList<(CardView, CardView)> cellViews, IReadOnlyList<CardView> tokenViews);

        Texture2D GetCachedCellTexture(CardView locationView, CardView conditionView);

        Texture2D GetCachedTokenTexture(CardView tokenView);
    }
}
