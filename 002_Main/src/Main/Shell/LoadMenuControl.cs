/*
 * Lists saved games in a ListView, with a Load and a Delete button on each row. makeItem builds
 * the rows once and the list reuses them; bindItem stores each row's index in both buttons'
 * userData, and the click handlers look up SavedGames by that index when clicked. Load disables
 * the menu and raises OnLoadFilePathChosen with the store's file path. Delete asks for
 * confirmation, deletes the file and reloads the list. Show re-enables the menu and reloads from
 * the store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.Thronedream.View;
using Telmetra.Thronedream.View.Controls;
using Telmetra.Thronedream.View.Services;
using Telmetra.Thronedream.Utility;
using UnityEngine;
using UnityEngine.UIElements;

namespace Telmetra.Thronedream.Main.Shell;

internal class LoadMenuControl : UIControl, IShellControl
{
    /// <summary>
    /// Receives the full save-file path from the store; the menu stays disabled after raising it
    /// until Show runs again.
    /// </summary>
    public event Action<string> OnLoadFilePathChosen; 
    
    private readonly ISavedGameStore SavedGameStore;
    private readonly ListView SavedFilesListView;
    /// <summary>
    /// Also serves as the ListView's itemsSource, so the row indexes in userData point into this
    /// list.
    /// </summary>
    private List<(string Name, string LastPlayed)> SavedGames;

    public LoadMenuControl(IAudioHelper audioHelper, IShellService shellService, IMessageBox messageBox, ISavedGameStore savedGameStore)
        : base("LoadMenu", "load-menu-control")
    {
        SavedGameStore = savedGameStore;
        shellService.RegisterControl("LoadMenu", this);

        SavedFilesListView = Root.Q<ListView>("saved-files-listview");

        var cancelButton = Root.Q<Button>("cancel-button");
        cancelButton.clicked += () =>
        {
            audioHelper.PlayClickSound();
            shellService.Back();
        };

        // The handlers read userData at click time instead of capturing an index, because the
        // ListView reuses a row for different items.
        SavedFilesListView.makeItem = () =>
        {
            var saveFileRow = new VisualElement {
                name = "saved-file-row", style = { flexDirection = FlexDirection.Row, alignItems = Align.Center, borderBottomColor = new StyleColor(Color.gray), borderBottomWidth = 1f } };
            
            var labelContainer = new VisualElement
            {
                name = "label-container"
            };
            saveFileRow.Add(labelContainer);
            labelContainer.style.flexGrow = 1f;
            
            var label = new Label
            {
                name = "label",
            };
            labelContainer.Add(label);
            label.AddToClassList("primary-text");
            label.style.width = new StyleLength(new Length(95, LengthUnit.Percent));
            label.style.overflow = Overflow.Hidden;
            label.style.unityTextAlign = TextAnchor.MiddleLeft;
            
            var loadButton = new Button
            {
                name = "load-button",
            };
            saveFileRow.Add(loadButton);
            loadButton.text = "Load";
            loadButton.style.marginRight = 8f;
            loadButton.style.flexGrow = 0f;
            
            loadButton.clicked += () =>
            {
                audioHelper.PlayClickSound();
                // Disabling the root stops further clicks in this menu until Show re-enables it.
                Root.SetEnabled(false);
                var path = this.SavedGameStore.GetSaveFilePath(SavedGames[(int)loadButton.userData].Name);
                OnLoadFilePathChosen?.Invoke(path);
            };
            var deleteButton = new Button
            {
                name = "delete-button"
            };
            saveFileRow.Add(deleteButton);
            audioHelper.AddClickSound(deleteButton);
            deleteButton.text = "Delete";
            deleteButton.style.flexGrow = 0f;
            deleteButton.clicked += async () =>
            {
                if (await messageBox.ShowAsync("Are you sure you want to delete this save file?"))
                {
                    this.SavedGameStore.DeleteSaveFile(SavedGames[(int)deleteButton.userData].Name);
                    // Reloading replaces the list and rebinds the rows, so every row's userData
                    // matches the shortened list again.
                    ReloadSavedGames();
                }
            };

            return saveFileRow;
        };
        
        SavedFilesListView.bindItem = (element, i) =>
        {
            var label = element.Q<Label>("label");
            var loadButton = element.Q<Button>("load-button");
            var deleteButton = element.Q<Button>("delete-button");
            // The first line shows the save name and the second shows the last-played text in the
            // tertiary text color through a rich-text color tag.
            label.text = $"{SavedGames[i].Name}\n<color={StyleConstants.TertiaryTextColor.ToHexString()}>{SavedGames[i].LastPlayed}</color>";
            loadButton.userData = i;
            deleteButton.userData = i;
        };
        
        SavedFilesListView.reorderable = false;
        SavedFilesListView.selectionType = SelectionType.None;
        // With fixed-height rows, the ListView can size its virtualized rows without measuring
        // each one.
        SavedFilesListView.fixedItemHeight = 48f;
    }
    
    public void Show(object args)
    {
        Root.SetEnabled(true);
        
        ReloadSavedGames();

        Show();
    }
    
    private void ReloadSavedGames()
    {
        // A new list is assigned to itemsSource, and RefreshItems runs bindItem again for the
        // visible rows.
        SavedGames = this.SavedGameStore.GetSavedGames().ToList();
        
        SavedFilesListView.itemsSource = SavedGames;
        SavedFilesListView.RefreshItems();
    }

    VisualElement IShellControl.Root => Root;
}
