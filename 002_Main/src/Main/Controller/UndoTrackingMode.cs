namespace Telmetra.Thronedream.Main.Controller
{
    /// <summary>What a game action does to the undo list.</summary>
    public enum UndoTrackingMode
    {
        TrackUndoBeforeAction,
        TrackUndoAfterAction,
        DoNotTrackUndoBeforeAction,
        ClearUndo
    }
}
