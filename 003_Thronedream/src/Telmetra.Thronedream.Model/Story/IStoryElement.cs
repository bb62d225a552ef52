/*
 * A story entry tied to a turn, a primary card ID, secondary card and character ID lists and a div
 * class string; its type, text and image path are computed from a state.
 */
using System;
using System.Collections.Generic;

namespace Telmetra.Thronedream.Model.Story
{
    public interface IStoryElement
    {
        int TurnNumber { get; }
        string DivClass { get; }
        int PrimaryCardID { get; }
        IReadOnlyList<int> SecondaryCards { get; }
        IReadOnlyList<int> StoryCharacters { get; }

        (StoryElementType type, string text, string imagePath) GetDetails(GameState state, IServiceProvider serviceProvider);
    }
}
