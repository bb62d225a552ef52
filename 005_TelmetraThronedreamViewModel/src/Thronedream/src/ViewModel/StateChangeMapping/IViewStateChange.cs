/*
 * What the view receives for one change: whether to pause after showing it, any new image paths,
 * and the added or updated cells, given as pre/post pairs, and tokens.
 */
using Telmetra.Thronedream.ViewModel.State;
using System.Collections.Generic;

namespace Telmetra.Thronedream.ViewModel.StateChanges
{
    public interface IViewStateChange
    {
        bool PauseAfterShowingChange { get; }

        IReadOnlyList<string> AddedImageFilePaths { get; }

		IReadOnlyList<(CardView pre, CardView post)> AddedOrUpdatedCells { get; }

		IReadOnlyList<CardView> AddedOrUpdatedTokens { get; }
	}
}
