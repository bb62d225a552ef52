/*
 * Lets the player choose the writer and artist model suites, either from three presets or from
 * custom dropdowns, and shows estimated credit costs for the current choice. Preset buttons and
 * dropdown callbacks write into LastWriterSuite or LastArtistSuite and then push a
 * GenerationConfig built from both fields into the store at once, so the store is already updated
 * before Save or Cancel is pressed. Show seeds both fields from the store and highlights the
 * matching buttons without writing back. UpdateCosts reads the same two fields whenever the store
 * reports an update or the enrichment client reports new estimates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.Operations;
using Telmetra.Thronedream.Model.Enrichment;
using Telmetra.Thronedream.View;
using Telmetra.Thronedream.View.Controls;
using Telmetra.Thronedream.View.Services;
using Tooltips = Telmetra.Thronedream.View.Tooltips.Tooltips;
using Telmetra.Utility;
using UnityEngine.UIElements;

namespace Telmetra.Thronedream.Main.Shell;

/// <summary>
/// Shell screen registered as "GenerationConfigMenu"; the shell opens it through Show(object) and
/// leaves it through Back.
/// </summary>
internal class GenerationConfigMenuControl : UIControl, IShellControl
{
    private readonly IGenerationConfigurationStore GenerationConfigurationStore;
    private readonly IEnrichmentClient EnrichmentClient;
    /// <summary>
    /// Order matters: SetWriterLevel treats indexes 0, 1 and 2 as the Low, Medium and High presets
    /// and index 3 as custom, so the click handlers below pass the array position straight through.
    /// </summary>
    private readonly Button[] WriterLevelButtons;
    private readonly VisualElement WriterCustomConfigPanel;
    private readonly DropdownField LeadWriterDropdown;
    private readonly DropdownField SeniorWriterDropdown;
    private readonly DropdownField JuniorWriterDropdown;
    private readonly Button[] ArtistLevelButtons;
    private readonly VisualElement ArtistCustomConfigPanel;
    private readonly DropdownField MainArtistDropdown;
    private readonly Label CostsLabel;
    /// <summary>
    /// Working selection that GetConfigFromCurrentSelection and UpdateCosts read; Show overwrites
    /// it from the store each time the menu opens.
    /// </summary>
    private WriterSuite LastWriterSuite;
    private ArtistSuite LastArtistSuite;

    public GenerationConfigMenuControl(
        IAudioHelper audioHelper,
        IShellService shellService,
        IGenerationConfigurationStore generationConfigurationStore,
        IEnrichmentClient enrichmentClient,
        Tooltips.TextTooltipControl textTooltipControl)
        : base("GenerationConfigMenu", "generation-config-menu-control")
    {
        GenerationConfigurationStore = generationConfigurationStore;
        EnrichmentClient = enrichmentClient;
        shellService.RegisterControl("GenerationConfigMenu", this);

        WriterLevelButtons =
        [
            Root.Q<Button>("writer-level-quick-button"),
            Root.Q<Button>("writer-level-standard-button"),
            Root.Q<Button>("writer-level-deep-button"),
            Root.Q<Button>("writer-level-custom-button")
        ];
        
        WriterCustomConfigPanel = Root.Q<VisualElement>("custom-config-panel");
        LeadWriterDropdown = Root.Q<DropdownField>("lead-writer-dropdown");
        SeniorWriterDropdown = Root.Q<DropdownField>("senior-writer-dropdown");
        JuniorWriterDropdown = Root.Q<DropdownField>("junior-writer-dropdown");
        
        ArtistLevelButtons =
        [
            Root.Q<Button>("artist-level-quick-button"),
            Root.Q<Button>("artist-level-standard-button"),
            Root.Q<Button>("artist-level-deep-button"),
            Root.Q<Button>("artist-level-custom-button")
        ];
        
        ArtistCustomConfigPanel = Root.Q<VisualElement>("artist-custom-config-panel");
        MainArtistDropdown = Root.Q<DropdownField>("main-artist-dropdown");

        CostsLabel = Root.Q<Label>("costs-label");
        
        var saveButton = Root.Q<Button>("save-button");
        audioHelper.AddClickSound(saveButton);
        // Save writes the current selection once more before leaving, even though preset clicks
        // and dropdown changes have already stored it.
        saveButton.clicked += () =>
        {
            generationConfigurationStore.UpdateGenerationConfig(GetConfigFromCurrentSelection());
            shellService.Back();
        };

        var cancelButton = Root.Q<Button>("cancel-button");
        // Cancel only navigates back and restores nothing, so changes already pushed by level
        // buttons or dropdowns stay in the store.
        cancelButton.clicked += () =>
        {
            audioHelper.PlayClickSound();
            shellService.Back();
        };

        for (var i = 0; i < WriterLevelButtons.Length; i++)
        {
            // The for-loop variable is shared by every iteration, so each closure needs its own
            // copy; capturing i directly would pass 4 from every button.
            var index = i;
            audioHelper.AddClickSound(WriterLevelButtons[i]);
            WriterLevelButtons[i].clicked += () =>
            {
                SetWriterLevel(index);
            };
        }
        
        for (var i = 0; i < ArtistLevelButtons.Length; i++)
        {
            var index = i;
            audioHelper.AddClickSound(ArtistLevelButtons[i]);
            ArtistLevelButtons[i].clicked += () =>
            {
                SetArtistLevel(index);
            };
        }
        
        LeadWriterDropdown.RegisterValueChangedCallback(e =>
        {
            // The dropdown index refers to the same name-sorted list that SetWriterLevel installed
            // as choices, and the reversed dictionary maps that name back to its id. For example,
            // Models {1:"Beta", 2:"Alpha"} sorts to ["Alpha","Beta"], so index 1 gives "Beta" and
            // then id 1.
            var selectedModelName = WriterSuite.Models.Values.OrderBy(m => m).ToList()[LeadWriterDropdown.index];
            var selectedModelId = new Dictionary<int, string>(WriterSuite.Models).ReverseDictionary()[selectedModelName];
            // Only the lead is replaced; senior and junior keep whatever the suite already held.
            LastWriterSuite = LastWriterSuite.WithLead(selectedModelId);
            generationConfigurationStore.UpdateGenerationConfig(GetConfigFromCurrentSelection());
        });
        
        SeniorWriterDropdown.RegisterValueChangedCallback(e =>
        {
            var selectedModelName = WriterSuite.Models.Values.OrderBy(m => m).ToList()[SeniorWriterDropdown.index];
            var selectedModelId = new Dictionary<int, string>(WriterSuite.Models).ReverseDictionary()[selectedModelName];
            LastWriterSuite = LastWriterSuite.WithSenior(selectedModelId);
            generationConfigurationStore.UpdateGenerationConfig(GetConfigFromCurrentSelection());
        });
        
        JuniorWriterDropdown.RegisterValueChangedCallback(e =>
        {
            var selectedModelName = WriterSuite.Models.Values.OrderBy(m => m).ToList()[JuniorWriterDropdown.index];
            var selectedModelId = new Dictionary<int, string>(WriterSuite.Models).ReverseDictionary()[selectedModelName];
            LastWriterSuite = LastWriterSuite.WithJunior(selectedModelId);
            generationConfigurationStore.UpdateGenerationConfig(GetConfigFromCurrentSelection());
        });
        
        MainArtistDropdown.RegisterValueChangedCallback(e =>
        {
            var selectedModelName = ArtistSuite.Models.Values.OrderBy(m => m).ToList()[MainArtistDropdown.index];
            var selectedModelId = new Dictionary<int, string>(ArtistSuite.Models).ReverseDictionary()[selectedModelName];
            // An artist suite holds a single model, so a new suite is built instead of changing
            // one member.
            LastArtistSuite = new ArtistSuite(selectedModelId);
            generationConfigurationStore.UpdateGenerationConfig(GetConfigFromCurrentSelection());
        });

        var writerConfigRow = Root.Q<VisualElement>("writer-config-row");
        textTooltipControl.AddTooltipTo(writerConfigRow).SetText("Writing Mode", "Higher settings use smarter AI models, and require more credits. Lower settings require less thinking time, but will make more mistakes.");
        
        var artistConfigRow = Root.Q<VisualElement>("artist-config-row");
        textTooltipControl.AddTooltipTo(artistConfigRow).SetText("Art Mode", "Higher settings use better AI models, and require more credits. Lower settings require less generation time, but will be rougher and may exhibit more mistakes.");
        
        var leadWriterRow = Root.Q<VisualElement>("lead-writer-row");
        textTooltipControl.AddTooltipTo(leadWriterRow).SetText("Lead Writer", "The Lead Writer is responsible for fleshing out the setting of the game, planning the story, and writing the most important story choices and events.");
        
        var seniorWriterRow = Root.Q<VisualElement>("senior-writer-row");
        textTooltipControl.AddTooltipTo(seniorWriterRow).SetText("Senior Writer", "The Senior Writer is responsible for designing the threat cards, and doing the bulk of story choice writing.");
        
        var juniorWriterRow = Root.Q<VisualElement>("junior-writer-row");
        textTooltipControl.AddTooltipTo(juniorWriterRow).SetText("Junior Writer", "The Junior Writer is responsible for designing the player cards.");
        
        var mainArtistRow = Root.Q<VisualElement>("main-artist-row");
        textTooltipControl.AddTooltipTo(mainArtistRow).SetText("Main Artist", "The Main Artist is responsible for generating all the art in the game.");

        textTooltipControl.AddTooltipTo(CostsLabel).SetText("Average Credit Costs", "These settings, and your chosen story mode for the game, will determine how much each game turn will cost to generate.\n\nThe cost shown is the <b>average</b> cost of all turns that have been played with these settings in the last 30 days. The cost of a specific turn may vary considerably - in particular, the very first turn of a game will consume 2-3x more credits, as the setting of your game is being created. A typical game takes 30 turns.\n\nNote that, while you will not be able to change the story mode after the game has started, you can change the AI Generation settings at any point.");
        
        // Both handlers ignore their payload and recompute from the Last* fields, so those fields
        // must already hold the selection when either event fires.
        generationConfigurationStore.GenerationConfigurationUpdated += c =>
        {
            UpdateCosts();
        };
        
        EnrichmentClient.EstimatedCostsUpdated += () =>
        {
            UpdateCosts();
        };
    }

    public void Show(object args)
    {
        // Seeded before any button is chosen, because the custom branch of SetWriterLevel and
        // SetArtistLevel fills the dropdowns from these fields.
        LastWriterSuite = GenerationConfigurationStore.GenerationConfig.WriterSuite;
        
        LastArtistSuite = GenerationConfigurationStore.GenerationConfig.ArtistSuite;

        // args is cast to string, so null counts as neither custom mode, and a non-string argument
        // throws. Passing "writer-custom" opens the custom panel even when the stored suite equals
        // a preset.
        var writerCustom = (string) args == "writer-custom";
        var artistCustom = (string) args == "artist-custom";
        
        if (writerCustom)
        {
            // The false argument keeps Show from writing back to the store; it only reflects what
            // is already saved.
            SetWriterLevel(3, false);
        }
        else if (LastWriterSuite.Equals(WriterSuite.Low))
        {
            SetWriterLevel(0, false);
        }
        else if (LastWriterSuite.Equals(WriterSuite.Medium))
        {
            SetWriterLevel(1, false);
        }
        else if (LastWriterSuite.Equals(WriterSuite.High))
        {
            SetWriterLevel(2, false);
        }
        else
        {
            // A suite that matches none of the presets, for example one built from the dropdowns,
            // reopens in custom mode.
            SetWriterLevel(3, false);
        }
        
        if (artistCustom)
        {
            SetArtistLevel(3, false);
        }
        else if (LastArtistSuite.Equals(ArtistSuite.Low))
        {
            SetArtistLevel(0, false);
        }
        else if (LastArtistSuite.Equals(ArtistSuite.Medium))
        {
            SetArtistLevel(1, false);
        }
        else if (LastArtistSuite.Equals(ArtistSuite.High))
        {
            SetArtistLevel(2, false);
        }
        else
        {
            SetArtistLevel(3, false);
        }
        
        // Runs after both suites are set, so the label matches the buttons that are now
        // highlighted.
        UpdateCosts();
        
        Show();
    }
    
    /// <summary>
    /// Indexes 0–2 replace the suite with a preset and hide the custom panel. Index 3 keeps the
    /// current suite and loads its three models into the dropdowns, so Custom starts from the last
    /// preset. For example, clicking Standard and then Custom shows Medium's models. The custom
    /// branch stores nothing; the dropdown callbacks do that.
    /// </summary>
    private void SetWriterLevel(int index, bool updateConfig = true)
    {
        UpdateButtonSelection(WriterLevelButtons, index);
        if (index < 3)
        {
            if (index == 0)
            {
                LastWriterSuite = WriterSuite.Low;
            }
            else if (index == 1)
            {
                LastWriterSuite = WriterSuite.Medium;
            }
            else
            {
                LastWriterSuite = WriterSuite.High;
            }
            
            WriterCustomConfigPanel.style.display = DisplayStyle.None;
            
            if (updateConfig)
            {
                GenerationConfigurationStore.UpdateGenerationConfig(GetConfigFromCurrentSelection());
            }
        }
        else
        {
            WriterCustomConfigPanel.style.display = DisplayStyle.Flex;
            // This must sort the same way as the dropdown callbacks, or a selected index would map
            // to the wrong model id.
            var models = WriterSuite.Models.Values.OrderBy(m => m).ToList();
            LeadWriterDropdown.choices = models;
            SeniorWriterDropdown.choices = models;
            JuniorWriterDropdown.choices = models;
            // Each suite id is turned into its display name, and that name's position in the
            // sorted list becomes the selected index.
            LeadWriterDropdown.index = models.IndexOf(WriterSuite.Models[LastWriterSuite.Lead]);
            SeniorWriterDropdown.index = models.IndexOf(WriterSuite.Models[LastWriterSuite.Senior]);
            JuniorWriterDropdown.index = models.IndexOf(WriterSuite.Models[LastWriterSuite.Junior]);
        }
    }

    /// <summary>
    /// Mirrors SetWriterLevel for the single artist dropdown: indexes 0–2 apply a preset, and 3
    /// shows the custom panel seeded from LastArtistSuite.
    /// </summary>
    private void SetArtistLevel(int index, bool updateConfig = true)
    {
        UpdateButtonSelection(ArtistLevelButtons, index);

        if (index < 3)
        {
            if (index == 0)
            {
                LastArtistSuite = ArtistSuite.Low;
            }
            else if (index == 1)
            {
                LastArtistSuite = ArtistSuite.Medium;
            }
            else
            {
                LastArtistSuite = ArtistSuite.High;
            }
            
            ArtistCustomConfigPanel.style.display = DisplayStyle.None;
            
            if (updateConfig)
            {
                GenerationConfigurationStore.UpdateGenerationConfig(GetConfigFromCurrentSelection());
            }
        }
        else
        {
            ArtistCustomConfigPanel.style.display = DisplayStyle.Flex;
            var models = ArtistSuite.Models.Values.OrderBy(m => m).ToList();
            MainArtistDropdown.choices = models;
            MainArtistDropdown.index = models.IndexOf(ArtistSuite.Models[LastArtistSuite.Main]);
        }
    }

    /// <summary>
    /// Exactly one button gets the selected class; an index outside the array clears it from all of
    /// them.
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

    /// <summary>
    /// Builds a three-row table of per-turn and per-game costs, one row per narrative level, for
    /// the current writer and artist pair.
    /// </summary>
    private void UpdateCosts()
    {
        var costs = EnrichmentClient.EstimatedCosts;
        
        // With no estimates yet, a placeholder is shown; the EstimatedCostsUpdated handler calls
        // this method again once data arrives.
        if (costs == null || costs.Count == 0)
        {
            CostsLabel.text = "Typical Credit Costs\n\n\n\n<i>Retrieving from server...</i>";    
            return;
        }
        
        var coreCost = GetCost(costs, LastWriterSuite, LastArtistSuite, NarrativeLevel.Core);
        var balancedCost = GetCost(costs, LastWriterSuite, LastArtistSuite, NarrativeLevel.Balanced);
        var fullCost = GetCost(costs, LastWriterSuite, LastArtistSuite, NarrativeLevel.Full);
        
        // The per-game figure is the turn cost times 32; for example, 5 credits a turn shows as
        // 160 a game.
        var coreGame = coreCost * 32;
        var balancedGame = balancedCost * 32;
        var fullGame = fullCost * 32;
        
        // Zero is what GetCost returns when no estimate matches, so it is shown as "???" rather
        // than as a free turn.
        var coreTurnText = coreCost == 0 ? "???" : $"{coreCost}◆";
        var balancedTurnText = balancedCost == 0 ? "???" : $"{balancedCost}◆";
        var fullTurnText = fullCost == 0 ? "???" : $"{fullCost}◆";
        var coreGameText = coreGame == 0 ? "???" : $"{coreGame}◆";
        var balancedGameText = balancedGame == 0 ? "???" : $"{balancedGame}◆";
        var fullGameText = fullGame == 0 ? "???" : $"{fullGame}◆";
        
        // The indent tags place the per-turn and per-game figures in fixed columns at 8em and
        // 16em.
        CostsLabel.text = "<b>Typical Credit Costs</b>\nby Story Mode\n";
        CostsLabel.text += $"\nCore: <indent=8em><b>{coreTurnText}</b> / turn</indent><indent=16em><b>{coreGameText}</b> / game</indent>";
        CostsLabel.text += $"\nBalanced: <indent=8em><b>{balancedTurnText}</b> / turn</indent><indent=16em><b>{balancedGameText}</b> / game</indent>";
        CostsLabel.text += $"\nFull: <indent=8em><b>{fullTurnText}</b> / turn</indent><indent=16em><b>{fullGameText}</b> / game</indent>";
    }

    /// <summary>
    /// Returns the TurnCost of the first estimate whose narrative level, writer suite and artist
    /// suite all match, compared with Equals. It returns 0 for an empty list or no match, so a
    /// stored cost of 0 also shows as "???".
    /// </summary>
    private int GetCost(IReadOnlyList<EstimatedCost> turnCosts, WriterSuite writerSuite, ArtistSuite artistSuite, NarrativeLevel narrativeLevel)
    {
        if (turnCosts is not { Count: > 0 })
        {
            return 0;
        }
        
        var cost = turnCosts.FirstOrDefault(c => c.NarrativeLevel == narrativeLevel && c.Config.WriterSuite.Equals(writerSuite) && c.Config.ArtistSuite.Equals(artistSuite));
        
        if (cost == null)
        {
            return 0;
        }
        
        return cost.TurnCost;
    }
    
    /// <summary>
    /// Builds the config from both working fields; every store update in this class goes through
    /// it.
    /// </summary>
    private GenerationConfig GetConfigFromCurrentSelection()
    {
        return new GenerationConfig(LastWriterSuite, LastArtistSuite);
    }
    
    /// <summary>
    /// Explicit interface implementation that exposes the base control's Root to the shell.
    /// </summary>
    VisualElement IShellControl.Root => Root;
}
