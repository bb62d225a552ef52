/*
 * Shows the save-game screen, with a list of existing saves and a file name field, and writes the
 * current game state to disk on request. Show(args) reloads the list from the saved-game store,
 * proposes a free file name built from the player character's name and turn number, and clears the
 * packaging toggle. Picking a row copies its id into the name field, and a row's Delete button
 * removes that file and reloads the list. Saving checks the name, asks before overwriting an
 * existing file, saves through the game service and then goes back one shell step. The SavedGames
 * snapshot is shared by the list callbacks, and ReloadSavedGames must fill it before rows are
 * bound.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Telmetra.Thronedream.Main.Controller;
using Telmetra.Thronedream.Model;
using Telmetra.Thronedream.Utility;
using Telmetra.Thronedream.View;
using Telmetra.Thronedream.View.Controls;
using Telmetra.Thronedream.View.Services;
using Telmetra.Thronedream.View.Tooltips.Tooltips;
using UnityEngine;
using UnityEngine.UIElements;

namespace Telmetra.Thronedream.Main.Shell
{
    internal class SaveMenuControl : UIControl, IShellControl
    {
        private readonly ISavedGameStore SavedGameStore;
        private readonly IControllerService ControllerService;
        private readonly ListView SavedFilesListView;
        private readonly TextField SaveFilenameTextfield;
        private readonly Toggle PackageForSharingToggle;
        /// <summary>
        /// Holds the store's saves as (id, label) pairs. Rows and Delete buttons index into it by
        /// position, so ReloadSavedGames replaces it together with the list's items source.
        /// </summary>
        private IReadOnlyList<(string id, string label)> SavedGames;

        VisualElement IShellControl.Root
        {
            get { return base.Root; }
        }

        public SaveMenuControl(
            IAudioHelper audioHelper,
            IShellService shellService,
            ISavedGameStore savedGameStore,
            IGameService gameService,
            IControllerService controllerService,
            IMessageBox messageBox,
            TextTooltipControl textTooltipControl
        ) : base("SaveMenu", "save-menu-control")
        {
            SavedGameStore = savedGameStore;
            ControllerService = controllerService;

            shellService.RegisterControl("SaveMenu", this);

            SavedFilesListView = Root.Q<ListView>("saved-files-listview");
            SaveFilenameTextfield = Root.Q<TextField>("save-filename-textfield");
            PackageForSharingToggle = Root.Q<Toggle>("package-for-sharing-toggle");
            audioHelper.AddClickSound(PackageForSharingToggle);

            textTooltipControl.AddTooltipTo(PackageForSharingToggle).SetText(
                "Your regular saves work fine on your own computer because they access images kept on your system.\n\nThis option embeds those images directly into the save file, making it significantly larger but ensuring other players can see everything when you share your game with them.\n\n<b>Only needed when sharing with others, or if you are transferring a save to another computer.</b>"
            );

            var saveButton = Root.Q<Button>("save-button");
            saveButton.clicked += async () =>
            {
                audioHelper.PlayClickSound();

                // A name is rejected when it is blank or when sanitizing would change it. Only
                // names the store accepts unchanged become file names, so a name with any
                // character the sanitizer alters fails here.
                if (string.IsNullOrWhiteSpace(SaveFilenameTextfield.value)
                    || SavedGameStore.SanitizeFileName(SaveFilenameTextfield.value)
                    != SaveFilenameTextfield.value)
                {
                    messageBox.Show("Invalid characters in file name. Please try again.", "OK", null, "Cancel", null);
                    return;
                }

                // The whole menu is disabled during the overwrite prompt and the save, so a second
                // save or navigation cannot start meanwhile. It is re-enabled afterwards,
                // including when the player declines to overwrite.
                Root.SetEnabled(false);
                string path = SavedGameStore.GetSaveFilePath(SaveFilenameTextfield.value);
                bool proceed = true;
                // The check uses the full path resolved by the store, so the overwrite prompt
                // appears only when that exact file exists.
                if (File.Exists(path))
                {
                    proceed = await messageBox.ShowAsync(
                        "A save file with that name already exists. Do you want to overwrite the previous save?"
                    );
                }

                if (proceed)
                {
                    await gameService.Save(
                        controllerService.GameState, path, PackageForSharingToggle.value
                    );
                    // After saving, the shell returns to whichever menu opened this one instead of
                    // going to a fixed menu.
                    shellService.Back();
                }

                Root.SetEnabled(true);
            };

            var cancelButton = Root.Q<Button>("cancel-button");
            cancelButton.clicked += () =>
            {
                audioHelper.PlayClickSound();
                shellService.Back();
            };

            // makeItem builds a reusable row: a growing label container and a non-growing Delete
            // button. The ListView recycles rows, so nothing item-specific is set here.
            SavedFilesListView.makeItem = () =>
            {
                var row = new VisualElement()
                {
                    name = "saved-file-row",
                    style =
                    {
                        flexDirection = FlexDirection.Row,
                        alignItems = Align.Center,
                        borderBottomColor = new StyleColor(Color.gray),
                        borderBottomWidth = 1,
                    }
                };
                var labelContainer = new VisualElement()
                {
                    name = "label-container"
                };
                row.Add(labelContainer);
                labelContainer.style.flexGrow = 1;
                var label = new Label()
                {
                    name = "label",
                };
                labelContainer.Add(label);
                label.AddToClassList("primary-text");

                // The 95% width and hidden overflow keep a long save name from pushing the Delete
                // button out of the row.
                label.style.width = new StyleLength(new Length(95, LengthUnit.Percent));
                label.style.overflow = Overflow.Hidden;
                label.style.unityTextAlign = TextAnchor.MiddleLeft;

                var deleteButton = new Button()
                {
                    name = "delete-button",
                };
                row.Add(deleteButton);
                audioHelper.AddClickSound(deleteButton);
                deleteButton.text = "Delete";
                deleteButton.style.flexGrow = 0f;
                // This handler is attached once per created row, but recycled rows show different
                // saves. It therefore reads the current index from userData, which bindItem
                // rewrites on every bind.
                deleteButton.clicked += async () =>
                {
                    bool deleteGame = await messageBox.ShowAsync(
                        "Are you sure you want to delete this save file?"
                    );
                    if (deleteGame)
                    {
                        // The list is reloaded afterwards so that row indices match the new
                        // snapshot.
                        this.SavedGameStore.DeleteSaveFile(
                            SavedGames[(int)deleteButton.userData].id
                        );
                        ReloadSavedGames();
                    }
                };

                return row;
            };
            // Puts the save id on the first line and its label, in the tertiary text colour, on a
            // second line. It also stores the row index on the Delete button for that button's
            // click handler.
            SavedFilesListView.bindItem = (VisualElement element, int i) =>
            {
                var label = element.Q<Label>("label");
                label.text =
                    SavedGames[i].id +
                    "\n<color=" + UnityHelper.ToHexString(StyleConstants.TertiaryTextColor) +
                    ">" + SavedGames[i].label + "</color>";
                var deleteButton = element.Q<Button>("delete-button");
                deleteButton.userData = i;
            };
            SavedFilesListView.reorderable = false;
            SavedFilesListView.selectionType = SelectionType.Single;
            // A fixed item height lets the ListView lay out and recycle rows without measuring
            // each one.
            SavedFilesListView.fixedItemHeight = 48;
            // Selection acts only as a pick: the chosen save's id is copied into the name field
            // and the selection is cleared at once, so the same row can be picked again. Clearing
            // raises this event again with no index or -1, and the two checks ignore that case.
            SavedFilesListView.selectedIndicesChanged += indices =>
            {
                if (indices.Any())
                {
                    var index = indices.First();
                    if (index != -1)
                    {
                        SaveFilenameTextfield.value = SavedGames[index].id;
                        SavedFilesListView.SetSelection(-1);
                    }
                }
            };
        }

        public void Show(object? args)
        {
            ReloadSavedGames();
            GameState gameState = ControllerService.GameState;
            // For example, PCName "Knight" at NumTurn 7 gives "Knight (turn 7)", and a null name
            // gives "PC (turn 7)". The store then returns a name that is not yet taken.
            string baseFilename = $"{gameState.PCName ?? "PC"} (turn {gameState.NumTurn})";
            SaveFilenameTextfield.value = SavedGameStore.GetNextAvailableFilename(
                baseFilename
            );
            PackageForSharingToggle.value = false;

            Show();
        }

        private void ReloadSavedGames()
        {
            SavedGames = SavedGameStore.GetSavedGames();
            // The ListView receives a list built from the snapshot, while bindItem keeps reading
            // SavedGames, which holds the same items in the same order.
            SavedFilesListView.itemsSource = SavedGames.ToList();
            SavedFilesListView.RefreshItems();
        }
    }
}
