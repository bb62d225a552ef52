/*
 * Immutable display record for one story entry: the constructor copies its eight values into
 * readonly fields, and nothing changes them afterwards. It ties a turn number, text and an image
 * source to a primary card view, further card views and a list of VisibleStoryElementView entries,
 * with DivClass kept as a plain string.
 */
using System.Collections.Immutable;
using Telmetra.Utility;

namespace Telmetra.Thronedream.ViewModel.State;

public class StoryElementView
{
    public readonly string DivClass;
    public readonly int TurnNumber;
    public readonly string Text;
    public readonly string ImageSrc;
    public readonly VisibleStoryElementType ElementType;
    public readonly CardView PrimaryCard;
    public readonly ImmutableArray<CardView> SecondaryCards;
    public readonly ImmutableArray<VisibleStoryElementView> StoryCharacters;

    public StoryElementView(string divClass, int turnNumber, string text, string imageSrc,
        VisibleStoryElementType elementType, CardView primaryCard, ImmutableArray<CardView> secondaryCards,
        ImmutableArray<VisibleStoryElementView> storyCharacters)
    {
        DivClass = divClass;
        TurnNumber = turnNumber;
        Text = text;
        ImageSrc = imageSrc;
        ElementType = elementType;
        PrimaryCard = primaryCard;
        SecondaryCards = secondaryCards;
        StoryCharacters = storyCharacters;
    }
}
