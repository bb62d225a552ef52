/*
 * Base for every view change. It carries a pause flag and three lists of image paths, cells and
 * tokens that the view must add or update. Each constructor except the full one chains through the
 * parameterless constructor, so any list it does not receive is empty rather than null, and pause
 * defaults to off.
 */
using Telmetra.Thronedream.ViewModel.State;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Telmetra.Thronedream.ViewModel.StateChanges
{
    public abstract class ViewStateChange : IViewStateChange
    {
        public bool PauseAfterShowingChange { get; private set; }
        public IReadOnlyList<string> AddedImageFilePaths { get; private set; }
        public IReadOnlyList<(CardView pre, CardView post)> AddedOrUpdatedCells { get; private set; }
        public IReadOnlyList<CardView> AddedOrUpdatedTokens { get; private set; }

        public ViewStateChange()
        {
            PauseAfterShowingChange = false;
            AddedImageFilePaths = ImmutableArray<string>.Empty;
            AddedOrUpdatedCells = ImmutableArray<(CardView pre, CardView post)>.Empty;
            AddedOrUpdatedTokens = ImmutableArray<CardView>.Empty;
        }

        /// <summary>
        /// Sets all four values directly without chaining, so null arguments stay null.
        /// </summary>
        public ViewStateChange(IReadOnlyList<string> addedImageFilePaths, IReadOnlyList<(CardView pre, CardView post)> addedOrUpdatedCells, IReadOnlyList<CardView> addedOrUpdatedTokens, bool pauseAfterShowingChange = false)
        {
            AddedImageFilePaths = addedImageFilePaths;
            AddedOrUpdatedCells = addedOrUpdatedCells;
            AddedOrUpdatedTokens = addedOrUpdatedTokens;
            PauseAfterShowingChange = pauseAfterShowingChange;
        }

        /// <summary>
        /// Runs the parameterless constructor first so all lists are empty, then overrides only the
        /// pause flag.
        /// </summary>
        public ViewStateChange(bool pauseAfterShowingChange): this()
        {
            PauseAfterShowingChange = pauseAfterShowingChange;
        }

        /// <summary>
        /// This constructor and the two below chain through the pause constructor, so they set one
        /// list while the other two stay empty.
        /// </summary>
        public ViewStateChange(IReadOnlyList<string> addedImageFilePaths, bool pauseAfterShowingChange = false) : this(pauseAfterShowingChange)
        {
            AddedImageFilePaths = addedImageFilePaths;
        }

        public ViewStateChange(IReadOnlyList<(CardView pre, CardView post)> addedOrUpdatedCells, bool pauseAfterShowingChange = false) : this(pauseAfterShowingChange)
        {
            AddedOrUpdatedCells = addedOrUpdatedCells;
        }

        public ViewStateChange(IReadOnlyList<CardView> addedOrUpdatedTokens, bool pauseAfterShowingChange = false) : this(pauseAfterShowingChange)
        {
            AddedOrUpdatedTokens = addedOrUpdatedTokens;
        }
    }
}
