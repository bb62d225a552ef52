/*
 * Shows a scrollable story log and a strip of characters in a window. The player can filter log
 * entries by type, switch per-row card tooltips and turn display, and export the shown entries to
 * HTML. Callers push data through Update, which stores the full lists, builds the filtered list
 * and rebinds the story ListView; each type toggle reruns Update with the stored title and lists.
 * FilteredStoryElements is the list that both row binding and export read, so it is replaced
 * before the ListView refreshes. VisibleIndices tracks bound rows so that a refilter can keep the
 * reader near the same entry.
 */
namespace Telmetra.Thronedream.View.Controls;

using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.View.Mouse;
using Telmetra.Thronedream.View.Services;
using Telmetra.Thronedream.View.Tooltips.Tooltips;
using Telmetra.Thronedream.ViewModel.State;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;

public class StoryWindowControl
    : WindowControl
{
    private readonly ListView StoryListView;
    private readonly ListView CharactersListView;
    private readonly Toggle IntroToggle;
    private readonly Toggle EventsToggle;
    private readonly Toggle ThreatsToggle;
    private readonly Toggle EffectsToggle;
    private readonly Toggle PlayerCardsPlayedToggle;
    private readonly Toggle CombatToggle;
    private readonly Toggle BoardChangesToggle;
    private readonly Toggle CardTooltipsToggle;
    private readonly Toggle TurnsToggle;
    /// <summary>
    /// Indices of story rows currently bound by the ListView, added in bindItem and removed in
    /// unbindItem; Update reads the minimum to find the topmost bound entry.
    /// </summary>
    private readonly HashSet<int> VisibleIndices = new ();
    /// <summary>
    /// Every row control the story ListView has created, kept so the tooltip and turn toggles can
    /// redraw all of them without refiltering; entries are added in makeItem and never removed.
    /// </summary>
    private readonly HashSet<StoryRowControl> StoryRowControls = new ();
    /// <summary>
    /// Unfiltered list from the last Update, kept so a type toggle can rerun Update without the
    /// caller supplying the data again.
    /// </summary>
    private IReadOnlyList<StoryElementView> StoryElements;
    /// <summary>
    /// Entries that pass the type toggles, in their original order; rows bind to this list by index
    /// and the export writes it.
    /// </summary>
    private IReadOnlyList<StoryElementView> FilteredStoryElements;
    private IReadOnlyList<VisibleStoryElementView> Characters;
    private readonly IStoryHtmlExporter StoryHtmlExporter;

    public StoryWindowControl(
        IImageCache imageCache,
        IAudioHelper audioHelper,
        IMouseHandlerService mouseHandlerService,
        UIMouseService uiMouseService,
        [FromKeyedServices("Root UI Document")] UIDocument uiDocument,
        TextTooltipControl textTooltipControl,
        CardTooltipControl cardTooltipControl,
        IStoryHtmlExporter storyHtmlExporter)
        : base(audioHelper, mouseHandlerService, uiMouseService, "StoryWindowControl", "story-window-control", "window-panel", null, uiDocument)
    {
        this.StoryHtmlExporter = storyHtmlExporter;

        this.StoryListView = this.Root.Q<ListView>("story-listview");
        this.CharactersListView = this.Root.Q<ListView>("characters-listview");

        this.IntroToggle = this.Root.Q<Toggle>("intro-toggle");
        audioHelper.AddClickSound(this.IntroToggle);
        // Each type toggle rebuilds the filtered list by rerunning Update with the stored title
        // and lists.
        this.IntroToggle.RegisterValueChangedCallback(
            evt => this.Update(this.WindowTitleLabel.text, this.StoryElements, this.Characters));

        this.EventsToggle = this.Root.Q<Toggle>("events-toggle");
        audioHelper.AddClickSound(this.EventsToggle);
        this.EventsToggle.RegisterValueChangedCallback(
            evt => this.Update(this.WindowTitleLabel.text, this.StoryElements, this.Characters));

        this.ThreatsToggle = this.Root.Q<Toggle>("threats-toggle");
        audioHelper.AddClickSound(this.ThreatsToggle);
        this.ThreatsToggle.RegisterValueChangedCallback(
            evt => this.Update(this.WindowTitleLabel.text, this.StoryElements, this.Characters));

        this.EffectsToggle = this.Root.Q<Toggle>("effects-toggle");
        audioHelper.AddClickSound(this.EffectsToggle);
        this.EffectsToggle.RegisterValueChangedCallback(
            evt => this.Update(this.WindowTitleLabel.text, this.StoryElements, this.Characters));

        this.PlayerCardsPlayedToggle = this.Root.Q<Toggle>("player-cards-toggle");
        audioHelper.AddClickSound(this.PlayerCardsPlayedToggle);
        this.PlayerCardsPlayedToggle.RegisterValueChangedCallback(
            evt => this.Update(this.WindowTitleLabel.text, this.StoryElements, this.Characters));

        this.CombatToggle = this.Root.Q<Toggle>("combat-toggle");
        audioHelper.AddClickSound(this.CombatToggle);
        this.CombatToggle.RegisterValueChangedCallback(
            evt => this.Update(this.WindowTitleLabel.text, this.StoryElements, this.Characters));

        this.BoardChangesToggle = this.Root.Q<Toggle>("board-changes-toggle");
        audioHelper.AddClickSound(this.BoardChangesToggle);
        this.BoardChangesToggle.RegisterValueChangedCallback(
            evt => this.Update(this.WindowTitleLabel.text, this.StoryElements, this.Characters));

        this.CardTooltipsToggle = this.Root.Q<Toggle>("card-tooltips-toggle");
        audioHelper.AddClickSound(this.CardTooltipsToggle);
        // This toggle and the turns toggle change only how rows draw, not which entries are shown,
        // so each existing row is redrawn with its own current element instead of refiltering.
        this.CardTooltipsToggle.RegisterValueChangedCallback(
            evt =>
            {
                foreach (var storyRowControl in this.StoryRowControls)
                {
                    storyRowControl.Update(storyRowControl.StoryElementView, this.CardTooltipsToggle.value, this.TurnsToggle.value);
                }
            });

        this.TurnsToggle = this.Root.Q<Toggle>("turns-toggle");
        audioHelper.AddClickSound(this.TurnsToggle);
        // Same in-place redraw of every created row as the card tooltip toggle.
        this.TurnsToggle.RegisterValueChangedCallback(
            evt =>
            {
                foreach (var storyRowControl in this.StoryRowControls)
                {
                    storyRowControl.Update(storyRowControl.StoryElementView, this.CardTooltipsToggle.value, this.TurnsToggle.value);
                }
            });

        var closeButton = this.Root.Q<Button>("close-button");
        audioHelper.AddClickSound(closeButton);
        closeButton.clicked += () => this.Hide();

        var exportButton = this.Root.Q<Button>("export-button");
        audioHelper.AddClickSound(exportButton);
        // Exports exactly what the filter currently shows; with nothing shown it only logs a
        // warning.
        exportButton.clicked += async () =>
        {
            if (this.FilteredStoryElements == null || this.FilteredStoryElements.Count == 0)
            {
                UnityEngine.Debug.LogWarning("No story elements to export.");
                return;
            }

            try
            {
                // Naming by local time to the second gives each export its own file in the system
                // temp folder unless two exports fall in the same second.
                var tempFileName = $"story_export_{System.DateTime.Now:yyyyMMdd_HHmmss}.html";
                var tempPath = Path.Combine(Path.GetTempPath(), tempFileName);
                await this.StoryHtmlExporter.ExportToHtml(tempPath, this.FilteredStoryElements);
                
                // Open the file in the browser
                Process.Start(new ProcessStartInfo
                {
                    FileName = tempPath,
                    UseShellExecute = true
                });
            }
            catch (System.Exception ex)
            {
                UnityEngine.Debug.LogError($"Failed to export story: {ex.Message}");
            }
        };

        // Each new row is remembered in StoryRowControls; the ListView reuses these roots for
        // different indices as the user scrolls.
        this.StoryListView.makeItem = () =>
        {
            var storyRowControl = new StoryRowControl(
                imageCache,
                textTooltipControl,
                cardTooltipControl);

            StoryRowControls.Add(storyRowControl);
            return storyRowControl.Root;
        };

        this.StoryListView.bindItem = (element, i) =>
        {
            // Recording the index lets Update find the topmost bound entry before the list is
            // rebuilt.
            this.VisibleIndices.Add(i);
            // The cast requires the row's root element to carry its StoryRowControl in userData.
            var storyRowControl = (StoryRowControl)element.userData;
            storyRowControl.Update(
                this.FilteredStoryElements[i],
                this.CardTooltipsToggle.value,
                this.TurnsToggle.value);
        };

        this.StoryListView.unbindItem = (element, i) =>
        {
            this.VisibleIndices.Remove(i);
        };

        this.CharactersListView.makeItem = () =>
        {
            var storyElementControl = new StoryElementControl(
                imageCache,
                null!,
                textTooltipControl,
                cardTooltipControl);

            // Character tiles reuse StoryElementControl with the top and side margins of the image
            // zeroed so the tiles sit flush.
            storyElementControl.ImageContainer.style.marginLeft = 0;
            storyElementControl.ImageContainer.style.marginRight = 0;
            storyElementControl.ImageContainer.style.marginTop = 0;

            return storyElementControl.Root;
        };

        this.CharactersListView.bindItem = (element, i) =>
        {
            var storyElementControl = (StoryElementControl)element.userData;
            // Reads the stored characters list, which holds the same entries in the same order as
            // the copy given to itemsSource.
            storyElementControl.Update(this.Characters[i]);
        };

        // The window starts hidden.
        this.Hide();
    }

    public void Update(string title, IReadOnlyList<StoryElementView> storyElements, IReadOnlyList<VisibleStoryElementView> characters)
    {
        this.StoryElements = storyElements;
        this.Characters = characters;

        // Lowest bound index, or -1 when no row is bound, as on the first Update.
        var firstVisibleIndex = this.VisibleIndices.Count > 0
            ? this.VisibleIndices.Min()
            : -1;

        // The entry is taken from the old filtered list before that list is replaced below, and it
        // is later matched by reference so the same object can be found in the new list.
        var firstVisibleItem = (firstVisibleIndex >= 0 && this.FilteredStoryElements != null && firstVisibleIndex < this.FilteredStoryElements.Count)
            ? this.FilteredStoryElements[firstVisibleIndex]
            : null;

        var indexToScroll = 0;

        this.WindowTitleLabel.text = title;

        var filteredStoryElementViews = new List<StoryElementView>();

        // Example: entries A (Intro), B (Event), C (Threat) with B at the top. Turning off Events
        // reaches B when one entry (A) is kept, so indexToScroll becomes 1. B is then dropped and
        // C lands at index 1, so the view scrolls to C, the next kept entry. If the remembered
        // entry is not in the new input, the view scrolls to the top.
        for (int i = 0; i < storyElements.Count; i++)
        {
            var storyElement = storyElements[i];
            if (ReferenceEquals(storyElement, firstVisibleItem))
            {
                // Set before the filter test so the position holds even when this entry itself is
                // filtered out.
                indexToScroll = filteredStoryElementViews.Count;
            }

            // An entry is kept only when the toggle for its own type is on; the card tooltip and
            // turns toggles take no part in filtering.
            if (this.IntroToggle.value && storyElement.ElementType == VisibleStoryElementType.Intro ||
                this.EventsToggle.value && storyElement.ElementType == VisibleStoryElementType.Event ||
                this.ThreatsToggle.value && storyElement.ElementType == VisibleStoryElementType.Threat ||
                this.EffectsToggle.value && storyElement.ElementType == VisibleStoryElementType.Effect ||
                this.PlayerCardsPlayedToggle.value && storyElement.ElementType == VisibleStoryElementType.PlayerCard ||
                this.CombatToggle.value && storyElement.ElementType == VisibleStoryElementType.Combat ||
                this.BoardChangesToggle.value && storyElement.ElementType == VisibleStoryElementType.BoardChange)
            {
                filteredStoryElementViews.Add(storyElement);
            }
        }

        this.FilteredStoryElements = filteredStoryElementViews;

        this.StoryListView.itemsSource = filteredStoryElementViews;
        // Cleared before RefreshItems so that no indices from the old list remain once rows rebind
        // to the new one.
        this.VisibleIndices.Clear();
        this.StoryListView.RefreshItems();
        this.StoryListView.ScrollToItem(indexToScroll);

        // An empty character list hides the strip entirely instead of showing an empty ListView.
        if (characters.Count == 0)
        {
            this.CharactersListView.style.display = DisplayStyle.None;
        }
        else
        {
            this.CharactersListView.style.display = DisplayStyle.Flex;
            // itemsSource receives a copy, while bindItem indexes the stored characters list.
            this.CharactersListView.itemsSource = characters.ToList();
            this.CharactersListView.RefreshItems();
        }
    }
}
