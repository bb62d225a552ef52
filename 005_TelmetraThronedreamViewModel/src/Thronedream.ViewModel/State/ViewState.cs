/*
 * An immutable snapshot of everything the view layer shows at once. Every property has a private
 * setter, so values change only through copies. A private copy constructor duplicates all fourteen
 * values, and the With methods then overwrite a subset in an object initializer and return the new
 * instance. With replaces the twelve display values but carries LastPickedCard and CanUndo over
 * unchanged, while the two single-value methods update just those.
 */
using System.Collections.Immutable;
using Telmetra.Utility;

namespace Telmetra.Thronedream.ViewModel.State;

public class ViewState
{
    /// <summary>
    /// Private setters let the copy constructor and the object initializers inside this class
    /// assign values, while code outside can only read them.
    /// </summary>
    public StaticViewData StaticData { get; private set; }
    public Immutable2DArray<CellView> BoardView { get; private set; }
    public ImmutableArray<CardView> DraftView { get; private set; }
    public ImmutableArray<CardView> HandView { get; private set; }
    public ImmutableArray<CardView> ActiveConditionsView { get; private set; }
    public MetricsView MetricsView { get; private set; }
    public EventView EventView { get; private set; }
    public SmallEventView SmallEventView { get; private set; }
    public CombatDamageView CombatDamageView { get; private set; }
    public ImmutableArray<string> UsedImageFilePaths { get; private set; }
    public ImmutableList<StoryElementView> StoryElements { get; private set; }
    public ActView ActView { get; private set; }
    public int LastPickedCard { get; private set; }
    public bool CanUndo { get; private set; }

    public ViewState(StaticViewData staticData, Immutable2DArray<CellView> boardView,
        ImmutableArray<CardView> draftView, ImmutableArray<CardView> handView,
        ImmutableArray<CardView> activeConditionsView, MetricsView metricsView, EventView eventView,
        SmallEventView smallEventView, CombatDamageView combatDamageView,
        ImmutableArray<string> usedImageFilePaths, ImmutableList<StoryElementView> storyElements, ActView actView,
        int lastPickedCard, bool canUndo)
    {
        StaticData = staticData;
        BoardView = boardView;
        DraftView = draftView;
        HandView = handView;
        ActiveConditionsView = activeConditionsView;
        MetricsView = metricsView;
        EventView = eventView;
        SmallEventView = smallEventView;
        CombatDamageView = combatDamageView;
        UsedImageFilePaths = usedImageFilePaths;
        StoryElements = storyElements;
        ActView = actView;
        LastPickedCard = lastPickedCard;
        CanUndo = canUndo;
    }

    /// <summary>
    /// Copies every property so that the initializers in the With methods only need to name what
    /// changes; a property added to the class must also be copied here or copies will lose it.
    /// </summary>
    private ViewState(ViewState viewState)
    {
        StaticData = viewState.StaticData;
        BoardView = viewState.BoardView;
        DraftView = viewState.DraftView;
        HandView = viewState.HandView;
        ActiveConditionsView = viewState.ActiveConditionsView;
        MetricsView = viewState.MetricsView;
        EventView = viewState.EventView;
        SmallEventView = viewState.SmallEventView;
        CombatDamageView = viewState.CombatDamageView;
        UsedImageFilePaths = viewState.UsedImageFilePaths;
        StoryElements = viewState.StoryElements;
        ActView = viewState.ActView;
        LastPickedCard = viewState.LastPickedCard;
        CanUndo = viewState.CanUndo;
    }
    /// <summary>
    /// LastPickedCard and CanUndo are not parameters, so a refresh of the display data keeps this
    /// instance's pick index and undo flag.
    /// </summary>
    public ViewState With(StaticViewData staticData, Immutable2DArray<CellView> boardView,
        ImmutableArray<CardView> draftView, ImmutableArray<CardView> handView,
        ImmutableArray<CardView> activeConditionsView, MetricsView metricsView, EventView eventView,
        SmallEventView smallEventView, CombatDamageView combatDamageView,
        ImmutableArray<string> usedImageFilePaths, ImmutableList<StoryElementView> storyElements, ActView actView)
    {
        return new ViewState(this)
        {
            StaticData = staticData,
            BoardView = boardView,
            DraftView = draftView,
            HandView = handView,
            ActiveConditionsView = activeConditionsView,
            MetricsView = metricsView,
            EventView = eventView,
            SmallEventView = smallEventView,
            CombatDamageView = combatDamageView,
            UsedImageFilePaths = usedImageFilePaths,
            StoryElements = storyElements,
            ActView = actView
        };
    }
    public ViewState WithLastPickedCardIndex(int lastPickedCard)
    {
        // Returns the same instance when the value is unchanged, so a caller comparing references
        // sees no new state; calling with the current index allocates nothing.
        if (LastPickedCard == lastPickedCard)
            return this;
        return new ViewState(this) { LastPickedCard = lastPickedCard };
    }
    public ViewState WithCanUndo(bool canUndo)
    {
        // Same shortcut as for the pick index: an unchanged flag returns this instance.
        if (CanUndo == canUndo)
            return this;
        return new ViewState(this) { CanUndo = canUndo };
    }
}
