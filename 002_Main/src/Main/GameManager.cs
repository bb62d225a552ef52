/*
 * Boots the game from a Unity behaviour. Start builds the service provider, applies saved
 * settings, creates the user-data folders and checks the screen resolution. It then wires the menu
 * controls' events to the game service, which creates or loads a GameState, and to the controller
 * service, which runs it, while the shell container is hidden and shown around those steps.
 * Pregenerated games load behind a task-progress screen before the front menu appears, and status
 * alerts and bug reports are hooked to the view service. Update polls the console and keyboard
 * shortcut services each frame, and OnApplicationFocus trades frame rate for background load.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Main.Console;
using Telmetra.Thronedream.Main.Controller;
using Telmetra.Thronedream.Main.Shell;
using Telmetra.Thronedream.Model;
using Telmetra.Thronedream.Model.Enrichment;
using Telmetra.Thronedream.Model.Enrichment.Status;
using Telmetra.Thronedream.Utility;
using Telmetra.Thronedream.View;
using Telmetra.Thronedream.View.Controls;
using Telmetra.Thronedream.View.Services;
using Telmetra.Thronedream.ViewModel;
using Telmetra.Thronedream.ViewModel.State;
using UnityEngine;
using Logger = Telmetra.Thronedream.Utility.Logger;

namespace Telmetra.Thronedream.Main
{
    public class GameManager : MonoBehaviour
    {
        /// <summary>
        /// Static so the static StartPregeneratedGame can log through the same logger as the
        /// instance methods.
        /// </summary>
        private static readonly Logger Logger = Logger<GameManager>.Instance;
        /// <summary>
        /// Set once in Start and read by Update each frame; Unity runs Start before an enabled
        /// behaviour's first Update, so Update sees it assigned.
        /// </summary>
        private static IServiceProvider ServiceProvider;

        private void Awake()
        {
            // Keeps the player loop running when the window loses focus; OnApplicationFocus lowers
            // the frame rate instead of letting the game pause.
            Application.runInBackground = true;
        }

        private void Start()
        {
            // Perspective camera placed 6 units above the origin and pitched 80 degrees about X,
            // so it looks almost straight down.
            Camera.main.orthographic = false;
            Camera.main.transform.SetPositionAndRotation(new Vector3(0, 6f, 0f), Quaternion.Euler(80, 0, 0));
            // Every later lookup in this method, in the handlers and in Update goes through this
            // provider, so it has to be built first.
            ServiceProvider = MainHelper.GenerateServiceProvider();
            UserSettings userSettings = ServiceProvider.GetRequiredService<UserSettings>();
            var audioService = ServiceProvider.GetRequiredService<IAudioService>();
            // Copies the saved effects volume into the audio service before any effect, such as
            // the status notification below, can play.
            audioService.EffectsVolume = userSettings.EffectsVolume;
            var userDataService = ServiceProvider.GetRequiredService<IUserDataParameters>();
            // Each of the four folders is checked on its own, because one folder existing says
            // nothing about the others.
            if (!Directory.Exists(userDataService.UserDataFolder))
            {
                Directory.CreateDirectory(userDataService.UserDataFolder);
            }

            if (!Directory.Exists(userDataService.CacheFolder))
            {
                Directory.CreateDirectory(userDataService.CacheFolder);
            }

            if (!Directory.Exists(userDataService.ImageCacheFolder))
            {
                Directory.CreateDirectory(userDataService.ImageCacheFolder);
            }

            if (!Directory.Exists(userDataService.SavesFolder))
            {
                Directory.CreateDirectory(userDataService.SavesFolder);
            }

            // Runs before the scaling service, message box and view controls below are resolved.
            ViewServices.InitializeServices(ServiceProvider);
            var scalingService = ServiceProvider.GetRequiredService<IScalingService>();

            var messageBox = ServiceProvider.GetRequiredService<IMessageBox>();
            // On a failed check, the only path forward is the message box, whose OK callback
            // quits. The return means no menu is wired and the shell is never shown.
            if (!scalingService.IsMinimumResolutionMet())
            {
                messageBox.Show("Your screen resolution does not meet the minimum requirement of 1920x1080. The application will now close.", "OK", () =>
                {
                    Application.Quit();
                }, null, null);
                return;
            }

            ShellContainerControl shellContainer = ServiceProvider.GetRequiredService<ShellContainerControl>();
            var controllerService = ServiceProvider.GetRequiredService<IControllerService>();
            var gameService = ServiceProvider.GetRequiredService<IGameService>();
            var viewService = ServiceProvider.GetRequiredService<IViewService>();
            IViewMappingService viewMappingService = ServiceProvider.GetRequiredService<IViewMappingService>();

            var userService = ServiceProvider.GetRequiredService<IUserService>();

            var newGameControl = ServiceProvider.GetRequiredService<NewGameControl>();
            // The tuple carries the new-game choices. The narrative index maps 0, 1 and 2 to
            // Simple, Normal and Complicated, so 1 gives Normal. Any other index throws and ends
            // in the catch below, like a generation failure.
            newGameControl.StartGameClicked += async t =>
                               {
                                   (int writerLevel, bool usePotentials, int seed, string theme, int narrativeLevel) = t;
                                   try
                                   {
                                       NarrativeLevel narrative = narrativeLevel switch
                                       {
                                           0 => NarrativeLevel.Simple,
                                           1 => NarrativeLevel.Normal,
                                           2 => NarrativeLevel.Complicated,
                                           _ => throw new ArgumentOutOfRangeException("NarrativeLevel")
                                       };
                                    GameState game = await gameService.StartNewGameAsync(seed, writerLevel, usePotentials, theme, narrative);
                                       // The shell leaves the new-game screen and is hidden only
                                       // after generation returns a state, so a failure leaves the
                                       // player on the menus.
                                       shellContainer.Back();
                                       shellContainer.Hide();
                                       await controllerService.StartGame(game);
                                   }
                                   catch (Exception e)
                                   {
                                       // Catches failures from the index mapping, generation or
                                       // controller start alike, and shows the new-game control's
                                       // generation-error view with the shell brought back.
                                       Logger.Error("Error starting new game", e);
                                       newGameControl.Show("generation-error");
                                       shellContainer.Show();
                                   }
                               };

            newGameControl.StartPregeneratedGameClicked += async n =>
            {
                await StartPregeneratedGame(n, shellContainer, controllerService, gameService);
            };

            var loadMenuControl = ServiceProvider.GetRequiredService<LoadMenuControl>();
            // Steps back out of the load menu and shows the loading screen while LoadAsync runs. A
            // null result counts as a failed load, and Back then removes the loading screen.
            loadMenuControl.OnLoadFilePathChosen += async f =>
                             {
                                 shellContainer.Back();
                                 shellContainer.NavigateTo("GameLoadingMenu");
                                 GameState game = await gameService.LoadAsync(f, true);
                                 if (game == null)
                                 {
                                     messageBox.Show("Failed to load game. The save file may be corrupt or incompatible with this version of the game.", "OK", null, "Cancel", null);
                                     shellContainer.Back();
                                     return;
                                 }

                                 // The LoadAsPregeneratedGame flag, 0 unless set, makes a loaded
                                 // save start as a fresh pregenerated game with writer level 2, a
                                 // random seed and narrative index 2, which maps to Complicated.
                                 if (PlayerPrefs.GetInt("LoadAsPregeneratedGame", 0) == 1)
                                 {
                                     int writerLevel = 2;
                                     int seed = new System.Random().Next();
                                     int narrativeLevel = 2;
                                     await StartPregeneratedGame((game, writerLevel, seed, narrativeLevel), shellContainer, controllerService, gameService);
                                 }
                                 else
                                 {
                                     // The callback removes the loading screen and hides the
                                     // shell; the file path goes along with the loaded state.
                                     controllerService.ContinueGame(game, f, () => {
                                         shellContainer.Back();
                                         shellContainer.Hide();
                                     });
                                 }
                             };

            var frontMenu = ServiceProvider.GetRequiredService<FrontMenuControl>();
            frontMenu.ContinueGameRequested += async () =>
                                  {
                                      // With a game already held by the controller, the shell is
                                      // just hidden and play resumes. Otherwise the store's most
                                      // recent save path is loaded, following the same failure and
                                      // continue steps as the load menu.
                                      if (controllerService.GameState != null)
                                      {
                                          shellContainer.Hide();
                                          controllerService.BackToGameInProgress();
                                      }
                                      else
                                      {
                                          shellContainer.NavigateTo("GameLoadingMenu");
                                          var savedGameStore = ServiceProvider.GetRequiredService<ISavedGameStore>();
                                          string savedFilePath = savedGameStore.CachedMostRecentSaveFilePath;
                                          GameState game = await gameService.LoadAsync(savedFilePath, true);
                                          if (game == null)
                                          {
                                              messageBox.Show("Failed to load most recent saved game. The save file may be corrupt or incompatible with this version of the game.", "OK", null, "Cancel", null);
                                              shellContainer.Back();
                                          }
                                          else
                                          {
                                              controllerService.ContinueGame(game, savedFilePath, () => {
                                                  shellContainer.Back();
                                                  shellContainer.Hide();
                                              });
                                          }
                                      }
                                  };

            // The controller does not reopen menus itself; this handler brings the shell back.
            controllerService.BackToMainMenuRequested += () =>
            {
                shellContainer.Show();
            };

            var taskProgressMenuControl = ServiceProvider.GetRequiredService<TaskProgressMenuControl>();
            var loginMenuControl = ServiceProvider.GetRequiredService<LoginMenuControl>();
            var saveMenuControl = ServiceProvider.GetRequiredService<SaveMenuControl>();
            var generationConfigMenuControl = ServiceProvider.GetRequiredService<GenerationConfigMenuControl>();
            // Unlike the other controls, Topup and PromoCode are fetched with GetService, so the
            // provider returns null for them instead of throwing when they are not registered.
            var topupMenuControl = ServiceProvider.GetService<TopupMenuControl>();
            var promoCodeMenuControl = ServiceProvider.GetService<PromoCodeMenuControl>();
            var optionsMenuControl = ServiceProvider.GetRequiredService<OptionsMenuControl>();
            var gameLoadingMenuControl = ServiceProvider.GetRequiredService<GameLoadingMenuControl>();

            shellContainer.Show();
            var pregeneratedGameStore = ServiceProvider.GetRequiredService<IPregeneratedGameStore>();
            // One deferred Func<Task> is built per pregenerated file path, each loading its file
            // only when invoked. The completion callback moves the shell to the front menu.
            TaskProgressMenuControl.ParentTask pregeneratedTaskProgress = new TaskProgressMenuControl.ParentTask("Loading...", pregeneratedGameStore.GetPregeneratedGameFilePaths().Select<string, Func<Task>>((string p) => () => {
                    return pregeneratedGameStore.LoadPregeneratedGame(p);
                   }).ToImmutableArray(), () => {
                shellContainer.NavigateTo("FrontMenu");
            });
            // The parent task goes to the progress screen as its navigation argument, so startup
            // passes through loading before the front menu.
            shellContainer.NavigateTo("TaskProgressMenu", pregeneratedTaskProgress);

            var statusService = ServiceProvider.GetRequiredService<IStatusService>();
            var statusMessagesControl = ServiceProvider.GetRequiredService<StatusMessagesControl>();
            // Plays the notification, shows every current status message and, when the server is
            // unreachable or the client is not updated, hides the game view and raises the shell.
            void StatusService_StatusAlert()
            {
                audioService.PlayEffect("Audio/Effects/notification");
                statusMessagesControl.Show(statusService.Messages);

                if (!statusService.IsServerAvailable || !statusService.IsClientUpdated)
                {
                    viewService.Hide();
                    shellContainer.Show();
                }
            }

            // The alert handler is attached before Initialize, so it already receives any alert
            // raised from that call.
            statusService.StatusAlert += StatusService_StatusAlert;
            statusMessagesControl.MessageClosed += i =>
            {
                // Closing a message reports its identifier back, so the status service can mark
                // that message as read.
                statusService.MarkMessageAsRead(i);
            };
            statusService.Initialize();

            var bugReportingService = ServiceProvider.GetRequiredService<IBugReportingService>();
            // The returned task is discarded, so this call does not wait for StartAsync, and its
            // exceptions are not observed here.
            _ = bugReportingService.StartAsync();
            // These handlers are local functions declared in the region below. C# allows using
            // them before their declaration, and they capture this method's locals.
            viewService.BugReportRequested += BugReportingService_BugReportRequested;

            var storyWindowControl = ServiceProvider.GetRequiredService<StoryWindowControl>();
            viewService.StoryRequested += StoryWindowControl_StoryRequested;
            viewService.GenerationConfigureRequested += ViewService_GenerationConfigureRequested;
            viewService.TopupRequested += ViewService_TopupRequested;
            viewService.UndoRequested += ViewService_UndoRequested;

            userService.OnAvailableCreditsUpdated += c => {
                viewService.UpdateAvailableCredits(c);
            };

            Logger.Info($"GameManager started - v{AppSettings.Version}");

            #region Event handlers

            // Async void so it fits the parameterless event. The controller's last save path is
            // passed so the report can attach that file.
            async void BugReportingService_BugReportRequested()
            {
                await bugReportingService.StartBugReportAsync(controllerService.LastSaveFilePath);
            }

            void StoryWindowControl_StoryRequested()
            {
                // Built from the controller's current GameState and ViewState, so this only works
                // while a game is loaded. The title is the fixed prefix followed by the player
                // character's name.
                IReadOnlyList<VisibleStoryElementView> characters = viewMappingService.GetStoryCharacters(controllerService.GameState);
                storyWindowControl.Update("The tale of " + controllerService.ViewState.StaticData.PCName, controllerService.ViewState.StoryElements, characters);
                storyWindowControl.Show();
            }

            void ViewService_GenerationConfigureRequested()
            {
                // The game view is hidden and the shell shown before navigating, so the
                // configuration menu appears over the menus instead of over the game.
                viewService.Hide();
                shellContainer.Show();
                shellContainer.NavigateTo("GenerationConfigMenu");
            }

            void ViewService_TopupRequested()
            {
                viewService.Hide();
                shellContainer.Show();
                shellContainer.NavigateTo("TopupMenu");
            }

            // Async void adapts the awaited undo to the parameterless event.
            async void ViewService_UndoRequested()
            {
                await controllerService.Undo();
            }

            #endregion Event handlers
        }

        /// <summary>
        /// Shared by the new-game menu and by the load path when LoadAsPregeneratedGame is set. The
        /// same 0 to 2 narrative mapping is applied, and ResetPregeneratedGame builds the state
        /// that is then started. Unlike the new-game handler, a failure only logs and shows the
        /// shell, with no error screen.
        /// </summary>
        private static async Task StartPregeneratedGame((GameState Game, int WriterLevel, int Seed, int NarrativeLevelIndex) n,
            ShellContainerControl shellContainer, IControllerService controllerService, IGameService gameService)
        {
            (GameState game, int writerLevel, int seed, int narrativeLevelIndex) = n;
            try
            {
                NarrativeLevel narrativeLevel = narrativeLevelIndex switch
                {
                    0 => NarrativeLevel.Simple,
                    1 => NarrativeLevel.Normal,
                    2 => NarrativeLevel.Complicated,
                    _ => throw new ArgumentOutOfRangeException("NarrativeLevel")
                };
                GameState clonedGame = gameService.ResetPregeneratedGame(game, seed, writerLevel, narrativeLevel);
                shellContainer.Back();
                shellContainer.Hide();
                await controllerService.StartGame(clonedGame);
            }
            catch (Exception e)
            {
                Logger.Error("Error continuing pregenerated game", e);
                shellContainer.Show();
            }
        }

        /// <summary>
        /// Polls the console first, then keyboard shortcuts, resolving both from the static
        /// provider on every frame.
        /// </summary>
        private void Update()
        {
            IConsoleService consoleService = ServiceProvider.GetRequiredService<IConsoleService>();
            consoleService.Update();

            var keyboardShortcutService = ServiceProvider.GetRequiredService<IKeyboardShortcutService>();
            keyboardShortcutService.Update();
        }

        private void OnApplicationFocus(bool hasFocus)
        {
            if (hasFocus)
            {
                // vSync on with no frame cap while focused. Unity ignores targetFrameRate while
                // vSyncCount is non-zero, so the cap only matters in the unfocused branch.
                QualitySettings.vSyncCount = 1;
                Application.targetFrameRate = -1; // No limit
                Application.backgroundLoadingPriority = ThreadPriority.Normal;
            }
            else
            {
                // vSync has to be 0 here for the 30 frame cap to apply; background asset loading
                // is also lowered while unfocused.
                QualitySettings.vSyncCount = 0;
                Application.targetFrameRate = 30; // 30 fps when not in focus
                Application.backgroundLoadingPriority = ThreadPriority.Low;
            }
        }
    }
}
