/*
 * Runs the new-game setup screen. It collects difficulty, story mode, seed, prompt and an
 * enrichment flag, shows writer and artist generation levels with an estimated credit cost, and
 * lists pregenerated games. Starting does not happen here: the Start button raises
 * StartGameClicked, and choosing a pregenerated game raises StartPregeneratedGameClicked, for
 * subscribers to act on. Difficulty and story mode are written to INewGameSettings. Writer and
 * artist levels live in the generation config store, and UpdateGenerationData redraws the level
 * highlights and the cost label from that store and the latest cost estimates. The shell calls
 * Show(args) on each visit; it rebuilds the pregenerated list and, for "reset" or
 * "generation-error", restores the buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.Operations;
using Telmetra.Thronedream.Model;
using Telmetra.Thronedream.View;
using Telmetra.Thronedream.Utility.ConsoleVariables;
using Telmetra.Thronedream.View.Controls;
using Telmetra.Thronedream.View.Services;
using Telmetra.Thronedream.View.Tooltips.Tooltips;
using Telmetra.Thronedream.Model.Enrichment;
using UnityEngine;
using UnityEngine.UIElements;

namespace Telmetra.Thronedream.Main.Shell
{
    internal class NewGameControl: UIControl, IShellControl
    {
        /// <summary>
        /// A pool of pregenerated-game controls, one per game ever shown. Show adds controls but
        /// never removes them; surplus ones are only hidden.
        /// </summary>
        private readonly List<PregeneratedGameControl> PregeneratedGameControls = new ();

        private readonly IAudioHelper AudioHelper;
        private readonly IUserDataParameters UserDataParameters;
        private readonly IImageCache ImageCache;
        private readonly IConsoleVariables ConsoleVariables;

        /// <summary>
        /// Tuple order: difficulty index, enrichment toggle value, parsed seed, prompt text,
        /// narrative style index.
        /// </summary>
        public event Action<(int, bool, int, string, int)> StartGameClicked;

        /// <summary>
        /// Tuple order: the chosen pregenerated game state, difficulty index, parsed seed,
        /// narrative style index.
        /// </summary>
        public event Action<(GameState, int, int, int)> StartPregeneratedGameClicked;

        private readonly IShellService ShellService;
        private readonly IGenerationConfigurationStore GenerationConfigStore;
        private readonly IEnrichmentClient EnrichmentClient;
        private readonly IPregeneratedGameStore PregeneratedGameStore;

        /// <summary>
        /// Assigned near the end of the constructor, after the Start handler that reads it. This
        /// works because the handler only reads it when clicked.
        /// </summary>
        private readonly Toggle EnrichmentToggle;
        private readonly TextField SeedTextField;
        private readonly DropdownField DifficultyDropdown;
        private readonly TextField PromptTextField;
        private readonly Button StartButton;
        private readonly Button CancelButton;
        private readonly VisualElement GeneratingSpinner;

        /// <summary>
        /// Button order is quick, standard, deep, custom. SetWriterLevel and UpdateGenerationData
        /// rely on index 3 meaning custom, and ArtistLevelButtons uses the same order.
        /// </summary>
        private readonly Button[] WriterLevelButtons;
        private readonly Button[] ArtistLevelButtons;

        private readonly Label GenerationConfigLabel;
        private readonly DropdownField NarrativeStyleDropdown;
        private readonly VisualElement PregenGamesContainer;

        public NewGameControl(
            IConsoleVariables consoleVariables,
            IAudioHelper audioHelper,
            IUserDataParameters userDataParameters,
            IImageCache imageCache,
            IShellService shellService,
            IGenerationConfigurationStore generationConfigurationStore,
            IEnrichmentClient enrichmentClient,
            TextTooltipControl textTooltipControl,
            INewGameSettings newGameSettings,
            IPregeneratedGameStore pregeneratedGameStore)
            : base("NewGame", "new-game-control")
        {
            AudioHelper = audioHelper;
            UserDataParameters = userDataParameters;
            ImageCache = imageCache;
            ConsoleVariables = consoleVariables;
            ShellService = shellService;
            GenerationConfigStore = generationConfigurationStore;
            EnrichmentClient = enrichmentClient;
            PregeneratedGameStore = pregeneratedGameStore;
            shellService.RegisterControl("NewGame", this);

            SeedTextField = Root.Q<TextField>("seed-text-field");
            DifficultyDropdown = Root.Q<DropdownField>("difficulty-dropdown");
            PromptTextField = Root.Q<TextField>("prompt-text-field");
            StartButton = Root.Q<Button>("start-button");
            CancelButton = Root.Q<Button>("cancel-button");
            GeneratingSpinner = Root.Q<VisualElement>("generating-spinner");
            WriterLevelButtons = new[]
            {
                Root.Q<Button>("writer-level-quick-button"),
                Root.Q<Button>("writer-level-standard-button"),
                Root.Q<Button>("writer-level-deep-button"),
                Root.Q<Button>("writer-level-custom-button"),
            };
            ArtistLevelButtons = new[]
            {
                Root.Q<Button>("artist-level-quick-button"),
                Root.Q<Button>("artist-level-standard-button"),
                Root.Q<Button>("artist-level-deep-button"),
                Root.Q<Button>("artist-level-custom-button"),
            };
            GenerationConfigLabel = Root.Q<Label>("generation-config-label");
            NarrativeStyleDropdown = Root.Q<DropdownField>("narrative-style-dropdown");
            PregenGamesContainer = Root.Q<VisualElement>("pregen-games-container");

            // Turns the spinner 5 degrees every 16 ms, which is about 62 ticks or roughly 312
            // degrees per second. The schedule keeps running even while the spinner is hidden.
            GeneratingSpinner.schedule
                .Execute(() => GeneratingSpinner.transform.rotation = Quaternion.Euler(0, 0, GeneratingSpinner.transform.rotation.eulerAngles.z + 5))
                .Every(16);

            // Allow users with a config setting to enter a seed value
            if (PlayerPrefs.GetInt("AllowSeedInput", 0) == 0)
            {
                // The field is only hidden, not removed, so both start paths still parse its
                // value. Show with "reset" fills it with a random number.
                SeedTextField.style.display = DisplayStyle.None;
            }

            var narrativeStylePanel = Root.Q<VisualElement>("narrative-style-panel");
            textTooltipControl.AddTooltipTo(narrativeStylePanel)
                .SetText("Story Mode",
                    "Choose how much narrative you want to read during gameplay" +
                    "\n\n" +
                    "<b>Core</b>" +
                    "\n- Complete story, told as you achieve major objectives" +
                    "\n- Lowest cost per turn" +
                    "\n\n" +
                    $"<b>Balanced</b>" +
                    $"\n- Additional meaningful choices to influence story outcome" +
                    $"\n- Medium cost per turn" +
                    $"\n<color=#{ColorUtility.ToHtmlStringRGB(StyleConstants.HighlightedTextColor)}>- Recommended for new players</color>" +
                    "\n\n" +
                    $"<b>Full</b>" +
                    $"\n- Story choice every turn" +
                    $"\n- Highest reading volume and player story influence" +
                    $"\n- Highest cost per turn"
                );

            // The same tooltip text is used for both generation labels
            var aiGenerationTooltipText =
                "These settings, and your chosen story mode for the game, will determine how much each game turn will cost to generate." +
                "\n\n" +
                "The cost shown is the <b>average</b> cost of all turns that have been played with these settings in the last 30 days. The cost of a specific turn may vary considerably - in particular, the very first turn of a game will consume 2-3x more credits, as the setting of your game is being created. A typical game takes 30 turns." +
                "\n\n" +
                "Note that, while you will not be able to change the story mode after the game has started, you can change the AI Generation settings at any point.";

            textTooltipControl.AddTooltipTo(Root.Q<VisualElement>("generation-title-label"))
                .SetText("AI Generation Settings",
                    aiGenerationTooltipText
                );

            textTooltipControl.AddTooltipTo(Root.Q<VisualElement>("generation-config-label"))
                .SetText("AI Generation Settings",
                    aiGenerationTooltipText
                );
            
            // The spinner only appears after Start is pressed.
            GeneratingSpinner.style.display = DisplayStyle.None;

            audioHelper.AddClickSound(StartButton);
            StartButton.clicked += () =>
            {
                // If the seed text is not a valid int, for example empty, non-numeric or larger
                // than int.MaxValue, the click silently does nothing.
                if (!int.TryParse(SeedTextField.value, out var seed))
                {
                    return;
                }
                // Disabling the whole root blocks every input while generation runs. Show
                // re-enables it when the shell returns to this screen.
                Root.SetEnabled(false);
                StartButton.style.display = DisplayStyle.None;
                CancelButton.style.display = DisplayStyle.None;
                GeneratingSpinner.style.display = DisplayStyle.Flex;
                StartGameClicked.Invoke((
                    DifficultyDropdown.index,
                    EnrichmentToggle.value,
                    seed,
                    PromptTextField.value,
                    NarrativeStyleDropdown.index));
            };

            CancelButton.clicked += () =>
            {
                audioHelper.PlayClickSound();
                shellService.Back();
            };

            for (int i = 0; i < WriterLevelButtons.Length; i++)
            {
                // Each lambda needs its own copy of the index; capturing i directly would make
                // every button see the final loop value.
                var index = i;
                WriterLevelButtons[i].clicked += () =>
                {
                    audioHelper.PlayClickSound();
                    SetWriterLevel(index);
                };
            }

            for (int i = 0; i < ArtistLevelButtons.Length; i++)
            {
                var index = i;

                ArtistLevelButtons[i].clicked += () =>
                {
                    audioHelper.PlayClickSound();
                    SetArtistLevel(index);
                };
            }
            // The saved index is applied before the callback is registered. The callback stores
            // the new choice's position in the list, and IndexOf gives -1 if the value is not
            // among the choices.
            DifficultyDropdown.index = newGameSettings.Difficulty;
            DifficultyDropdown.RegisterValueChangedCallback(e => newGameSettings.Difficulty = DifficultyDropdown.choices.IndexOf(e.newValue));
            
            NarrativeStyleDropdown.index = newGameSettings.NarrativeStyle;
            NarrativeStyleDropdown.RegisterValueChangedCallback(
                e =>
                {
                    newGameSettings.NarrativeStyle = NarrativeStyleDropdown.choices.IndexOf(e.newValue);
                    // Story mode is part of the cost lookup, so the label must be recomputed.
                    UpdateGenerationData();
                });

            EnrichmentToggle = Root.Q<Toggle>("enrichment-toggle");
            audioHelper.AddClickSound(EnrichmentToggle);
            // Forced on at every construction rather than restored from any saved setting. It is
            // hidden unless the console variable is 1.
            EnrichmentToggle.value = true;

            // Level changes made anywhere, such as the custom generation menu, and new cost
            // estimates both redraw the levels and the cost label.
            GenerationConfigStore.GenerationConfigurationUpdated += _ => UpdateGenerationData();
            EnrichmentClient.EstimatedCostsUpdated +=  () => UpdateGenerationData();
        }

        /// <summary>
        /// Defaults to 0, so the enrichment toggle is hidden. Show reads the value on each visit,
        /// so a change takes effect the next time the screen opens.
        /// </summary>
        [ConsoleVar("UI_ShowEnrichmentToggle", 0, "Show the toggle for AI enrichment in the New Game screen. 0 = Hide, 1 = Show.")]
        private class ShowEnrichmentToggleConsoleVar: ConsoleVariableInt { }

        public void Show(object args)
        {
            // Reset button, in case we return here from generation error page
            Root.SetEnabled(true);

            // The numer of pregen games could have changed
            var count = Math.Min(PregeneratedGameControls.Count, PregeneratedGameStore.PregeneratedGames.Count);
            for (var i = 0; i < count; i++)
            {
                PregeneratedGameControls[i].Update(PregeneratedGameStore.PregeneratedGames[i]);
                PregeneratedGameControls[i].Root.style.visibility = Visibility.Visible;
            }

            for (var i = PregeneratedGameControls.Count; i < PregeneratedGameStore.PregeneratedGames.Count; i++)
            {
                var control = new PregeneratedGameControl(AudioHelper, UserDataParameters, ImageCache);
                control.Update(PregeneratedGameStore.PregeneratedGames[i]);
                PregeneratedGameControls.Add(control);
                PregenGamesContainer.Add(control.Root);
                // The handler captures the index, not the game, so a click reads whatever the
                // store holds at that index at click time.
                var idx = i;
                control.Selected += () =>
                {
                    if (!int.TryParse(SeedTextField.value, out var seed))
                    {
                        return;
                    }
                    // Unlike Start, this path disables the root but leaves the Start and Cancel
                    // buttons and the spinner as they are.
                    Root.SetEnabled(false);
                    StartPregeneratedGameClicked.Invoke((PregeneratedGameStore.PregeneratedGames[idx], DifficultyDropdown.index, seed, NarrativeStyleDropdown.index));
                };
            }

            for (var i = PregeneratedGameStore.PregeneratedGames.Count; i < PregeneratedGameControls.Count; i++)
            {
                PregeneratedGameControls[i].Root.style.visibility = Visibility.Hidden;
            }

            // The cast needs args to be a string or null. A null matches neither branch, so the
            // prompt, seed and buttons are left unchanged.
            if ((string)args == "reset")
            {
                PromptTextField.value = "";
                // Random.Next returns a non-negative int, so the new seed always parses in the
                // start handlers.
                SeedTextField.value = new System.Random().Next().ToString();
                StartButton.style.display = DisplayStyle.Flex;
                CancelButton.style.display = DisplayStyle.Flex;
                GeneratingSpinner.style.display = DisplayStyle.None;
            }
            else if ((string)args == "generation-error")
            {
                // After a generation error, the buttons come back but the prompt and seed are kept
                // so the player can retry.
                StartButton.style.display = DisplayStyle.Flex;
                CancelButton.style.display = DisplayStyle.Flex;
                GeneratingSpinner.style.display = DisplayStyle.None;
            }

            if (ConsoleVariables.GetVar<ShowEnrichmentToggleConsoleVar>().Value == 1)
            {
                EnrichmentToggle.style.display = DisplayStyle.Flex;
            }
            else
            {
                EnrichmentToggle.style.display = DisplayStyle.None;
            }

            // Runs on every visit so the highlights and costs reflect any change made while the
            // screen was away.
            UpdateGenerationData();

            Show();
        }

        /// <summary>
        /// Recomputes the level highlights and the credit label from the config store, the cost
        /// estimates and the current story mode index. It has no state of its own, so calling it
        /// repeatedly is harmless.
        /// </summary>
        private void UpdateGenerationData()
        {
            var generationConfig = GenerationConfigStore.GenerationConfig;
            var estimatedCosts = EnrichmentClient.EstimatedCosts;

            // Low, Medium and High map to buttons 0 to 2. Any other suite, such as a custom one,
            // maps to 3 and highlights the custom button.
            var writerSuiteButtonIndex = generationConfig.WriterSuite switch
            {
                _ when generationConfig.WriterSuite.Equals(WriterSuite.Low) => 0,
                _ when generationConfig.WriterSuite.Equals(WriterSuite.Medium) => 1,
                _ when generationConfig.WriterSuite.Equals(WriterSuite.High) => 2,
                _ => 3
            };

            UpdateButtonSelection(WriterLevelButtons, writerSuiteButtonIndex);

            var artistSuiteButtonIndex = generationConfig.ArtistSuite switch
            {
                _ when generationConfig.ArtistSuite.Equals(ArtistSuite.Low) => 0,
                _ when generationConfig.ArtistSuite.Equals(ArtistSuite.Medium) => 1,
                _ when generationConfig.ArtistSuite.Equals(ArtistSuite.High) => 2,
                _ => 3
            };

            UpdateButtonSelection(ArtistLevelButtons, artistSuiteButtonIndex);

            // Stays 0 when there are no estimates or none matches. An entry matches only if its
            // NarrativeLevel, cast to int, equals the dropdown index and both suites are equal.
            var estimatedCost = 0;
            if (estimatedCosts != null && estimatedCosts.Count > 0)
            {
                var match = estimatedCosts
                    .FirstOrDefault(c => (int)c.NarrativeLevel == NarrativeStyleDropdown.index
                                         && c.Config.WriterSuite.Equals(generationConfig.WriterSuite)
                                         && c.Config.ArtistSuite.Equals(generationConfig.ArtistSuite));

                if (match != null)
                {
                    estimatedCost = match.TurnCost;
                }
            }

            // A game is shown as 32 turns; for example, 15 credits per turn gives 480 per game. A
            // zero cost is shown as "???" in both places.
            var estimatedGameCost = estimatedCost * 32;
            GenerationConfigLabel.text = "Typical Credit Costs: " +
                                         $"   <b>{(estimatedCost == 0 ? "???" : $"{estimatedCost}◆")}</b> / turn " +
                                         $"   <b>{(estimatedGameCost == 0 ? "???" : $"{estimatedGameCost}◆")}</b> / game";
        }

        /// <summary>
        /// Index 3 opens the custom generation menu for the writer. Other indexes replace the
        /// writer suite, keeping the artist suite. This method does not change the highlight;
        /// UpdateGenerationData sets it from the stored config.
        /// </summary>
        private void SetWriterLevel(int index)
        {
            if (index == 3)
            {
                ShellService.NavigateTo("GenerationConfigMenu", "writer-custom");
            }
            else
            {
                var writerSuite = index switch
                {
                    0 => WriterSuite.Low,
                    1 => WriterSuite.Medium,
                    _ => WriterSuite.High
                };

                var oldConfig = GenerationConfigStore.GenerationConfig;
                GenerationConfigStore.UpdateGenerationConfig(
                    new GenerationConfig(writerSuite, oldConfig.ArtistSuite));
            }
        }

        /// <summary>
        /// The artist counterpart of SetWriterLevel: index 3 opens the artist custom menu, and
        /// other indexes replace only the artist suite.
        /// </summary>
        private void SetArtistLevel(int index)
        {
            if (index == 3)
            {
                ShellService.NavigateTo("GenerationConfigMenu", "artist-custom");
            }
            else
            {
                var artistSuite = index switch
                {
                    0 => ArtistSuite.Low,
                    1 => ArtistSuite.Medium,
                    _ => ArtistSuite.High
                };

                var oldConfig = GenerationConfigStore.GenerationConfig;
                GenerationConfigStore.UpdateGenerationConfig(
                    new GenerationConfig(oldConfig.WriterSuite, artistSuite));
            }
        }

        /// <summary>
        /// For an index from 0 to 3, exactly one button gets the selected class. Any other index
        /// clears every button.
        /// </summary>
        private void UpdateButtonSelection(Button[] buttons, int selectedIndex)
        {
            for (var i = 0; i < buttons.Length; i++)
            {
                if (i == selectedIndex)
                {
                    buttons[i].AddToClassList("level-button-selected");
                }
                else
                {
                    buttons[i].RemoveFromClassList("level-button-selected");
                }
            }
        }
    }
}
