/*
 * Assembles the in-game screen from a UI document tree by looking up named elements, mounting the
 * roots of injected child controls into their containers and turning button clicks into plain C#
 * events for an outer owner to handle. Update pushes a ViewState into the hand, conditions,
 * metrics and act controls, the portrait and the undo button. UpdateAvailableCredits, UpdateCosts
 * and Update share the stored credits, generation config, narrative level and cost list, and each
 * rebuilds the credits tooltip from them. AnimateFloatingMarkerAsync builds a temporary
 * label-and-icon element on the over panel, tweens it upward while fading it in and out, then
 * removes it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Core.Operations;
using Telmetra.Thronedream.Utility;
using Telmetra.Thronedream.View.Board;
using Telmetra.Thronedream.View.Controls;
using Telmetra.Thronedream.View.Services;
using Telmetra.Thronedream.View.Tooltips.Tooltips;
using Telmetra.Thronedream.ViewModel.State;
using UnityEngine;
using UnityEngine.UIElements;
using DG.Tweening;
namespace Telmetra.Thronedream.View
{
    /// <summary>
    /// Screen control created with the name "Game" and the "game-control" class; the base class
    /// supplies Root and the Show and Hide calls used here.
    /// </summary>
    internal class GameControl : UIControl
    {
        /// <summary>
        /// Public, and it hosts the small event control and every floating marker built by
        /// AnimateFloatingMarkerAsync.
        /// </summary>
        public readonly VisualElement OverPanel;

        private readonly IAudioService AudioService;
        private readonly IViewParameters ViewParameters;
        private readonly IImageCache ImageCache;
        private readonly ICameraController CameraController;
        private readonly Label CreditsLabel;
        private readonly Button TopupButton;
        private readonly TextTooltip CreditsTooltip;

        // Portrait
        private readonly VisualElement PortraitPanel;
        private readonly VisualElement PortraitImage;
        private readonly Label PortraitName;

        // Action stuff
        private readonly VisualElement PrimaryAction;
        private readonly Button PrimaryActionButton;
        private readonly Label PrimaryActionLabel;
        private readonly VisualElement GeneratingSpinner;
        private readonly Button SecondaryActionButton;

        // Resources
        private readonly MetricsControl MetricsControl;
        private readonly ActControl ActControl;

        // Cards
        private readonly HandControl HandControl;
        private readonly GlobalConditionsControl GlobalConditionsControl;

        // Undo button
        private readonly Button UndoButton;
        private readonly TextTooltip UndoButtonTooltip;
        public event Action BackToMenuClicked;
        public event Action PrimaryActionClicked;
        public event Action SecondaryActionClicked;
        public event Action BugReportClicked;
        public event Action StoryClicked;
        public event Action GenerationConfigureClicked;
        public event Action TopupActionClicked;
        public event Action UndoClicked;
        /// <summary>
        /// Any negative value means the amount is not known yet, and UpdateAvailableCredits then
        /// shows a placeholder; -1 keeps that state until a real value arrives.
        /// </summary>
        private Int32 AvailableCredits = -1;
        /// <summary>
        /// GenerationConfig and TurnCosts stay null until UpdateCosts runs, and NarrativeLevel is
        /// set only by Update; all three feed the cost lookup in UpdateAvailableCredits.
        /// </summary>
        private GenerationConfig GenerationConfig;
        private NarrativeLevel NarrativeLevel;
        private IReadOnlyList<EstimatedCost> TurnCosts;

        /// <summary>
        /// Expects every child control to be fully built already: it only mounts their roots and
        /// wires events, then hides the whole screen.
        /// </summary>
        public GameControl(IAudioService audioService, IAudioHelper audioHelper, IViewParameters viewParameters, IImageCache imageCache, ICameraController cameraController, ThreatCardPlayedControl threatActionPlayedControl, EventWindowControl eventWindowControl, HandControl handControl, GlobalConditionsControl globalConditionsControl, TextTooltipControl textTooltipControl, DemoCardsWindowControl demoCardsWindowControl, DraftWindowControl draftWindowControl, AlternateContinuationWindowControl simpleContinuationWindowControl, StoryContinuationWindowControl storyContinuationWindowControl, CombatWindowControl combatWindowControl, IntroWindowControl introWindowControl, RenameCardWindowControl renameCardWindowControl, MetricsControl metricsControl, ActControl actControl, SmallEventControl smallEventControl) : base("Game", "game-control")
        {
            AudioService = audioService;
            ViewParameters = viewParameters;
            ImageCache = imageCache;
            CameraController = cameraController;
            MetricsControl = metricsControl;
            ActControl = actControl;

            // labels
            CreditsLabel = Root.Q<Label>("credits-label");
            TopupButton = Root.Q<Button>("topup-button");
            //Portrait
            PortraitPanel = Root.Q<VisualElement>("portrait-panel");
            PortraitImage = Root.Q<VisualElement>("portrait-image");
            PortraitName = Root.Q<Label>("portrait-name");
            PrimaryAction = Root.Q<VisualElement>("primary-action");
            PrimaryActionButton = Root.Q<Button>("primary-action-button");
            PrimaryActionLabel = Root.Q<Label>("primary-action-label");
            GeneratingSpinner = Root.Q<VisualElement>("generating-spinner");
            SecondaryActionButton = Root.Q<Button>("secondary-action-button");
            OverPanel = Root.Q<VisualElement>("over-panel");

            // Rotates the spinner 5 degrees every 16 ms, which is 62.5 ticks and about 312 degrees
            // per second.
            GeneratingSpinner.schedule.Execute(() => GeneratingSpinner.transform.rotation = Quaternion.Euler(0, 0, GeneratingSpinner.transform.rotation.eulerAngles.z + 5)).Every(16);

            audioHelper.AddClickSound(PrimaryActionButton);
            audioHelper.AddClickSound(SecondaryActionButton);


            // Each handler invokes its event without a null check, so the owner must subscribe to
            // every event before the matching button can be clicked.
            PrimaryActionButton.clicked += () => PrimaryActionClicked();
            SecondaryActionButton.clicked += () => SecondaryActionClicked();

            var BackToMenuButton = Root.Q<Button>("back-to-menu-button");
            audioHelper.AddClickSound(BackToMenuButton);
            BackToMenuButton.clicked += () => BackToMenuClicked();

            textTooltipControl.AddTooltipTo(BackToMenuButton).SetText("Return to the main menu");

            // The credits tooltip is attached to the whole generation panel, so hovering anywhere
            // on it shows the text that UpdateAvailableCredits writes.
            var panel = Root.Q<VisualElement>("generation-panel");
            CreditsTooltip = textTooltipControl.AddTooltipTo(panel);

            // Plays the click sound itself rather than through AddClickSound, then raises
            // TopupActionClicked.
            TopupButton.clicked += () =>
            {
                audioHelper.PlayClickSound();
                TopupActionClicked();
            };
            textTooltipControl.AddTooltipTo(TopupButton).SetText("Top Up with additional credits to continue playing");

            var bugReportButton = Root.Q<Button>("bug-report-button");
            audioHelper.AddClickSound(bugReportButton);
            bugReportButton.clicked += () => BugReportClicked();
            textTooltipControl.AddTooltipTo(bugReportButton).SetText("Report a bug");

            var storyButton = Root.Q<Button>("story-button");
            audioHelper.AddClickSound(storyButton);
            storyButton.clicked += () => StoryClicked();
            textTooltipControl.AddTooltipTo(storyButton).SetText("View the story so far");


            var generationConfigureButton = Root.Q<Button>("generation-configure-button");
            audioHelper.AddClickSound(generationConfigureButton);
            generationConfigureButton.clicked += () => GenerationConfigureClicked();

            // Undo button
            UndoButton = Root.Q<Button>("undo-button");
            audioHelper.AddClickSound(UndoButton);
            UndoButton.clicked += () => UndoClicked();
            // Its text is filled in by Update according to whether undo is currently possible.
            UndoButtonTooltip = textTooltipControl.AddTooltipTo(UndoButton);

            // Hand control
            HandControl = handControl;
            var handPanel = Root.Q<VisualElement>("hand-control-container");
            handPanel.Add(HandControl.Root);

            // globalConditions
            GlobalConditionsControl = globalConditionsControl;
            var newCardPanel = Root.Q<VisualElement>("conditions-container");
            newCardPanel.Add(GlobalConditionsControl.Root);

            // minorEventPanel
            var minorEventPanel = Root.Q<VisualElement>("under-panel");
            minorEventPanel.Add(threatActionPlayedControl.Root);

            var rc = Root.Q<VisualElement>("metrics-container");
            rc.Add(metricsControl.Root);

            var ri = Root.Q<VisualElement>("act-container");
            ri.Add(actControl.Root);


            OverPanel.Add(smallEventControl.Root);


            // These windows are added straight to Root after the rest of the layout, and in UI
            // Toolkit later children draw on top, so this order sets how they stack.
            Root.Add(draftWindowControl.Root);
            Root.Add(simpleContinuationWindowControl.Root);
            Root.Add(storyContinuationWindowControl.Root);
            Root.Add(eventWindowControl.Root);
            Root.Add(combatWindowControl.Root);
            Root.Add(demoCardsWindowControl.Root);
            Root.Add(introWindowControl.Root);
            Root.Add(renameCardWindowControl.Root);

            // The screen starts hidden until the owner shows it.
            Hide();
        }

        /// <summary>
        /// Stores the value first so UpdateCosts and Update can rerun this method with it. Zero
        /// shows the top-up button and any positive amount hides it.
        /// </summary>
        public void UpdateAvailableCredits(Int32 credits)
        {
            AvailableCredits = credits;

            // Negative input only updates the label and tooltip; the top-up button keeps its
            // previous display state.
            if (credits < 0)
            {
                CreditsLabel.text = "???";
                CreditsTooltip.SetText("Available Credits", "The number of credits you have available to generate game content. Retrieving amount from server...");
            }
            else
            {
                // Formats with group separators for the current culture, so 12345 becomes
                // "12,345◆" under an English culture.
                CreditsLabel.text = credits.ToString("N0", CultureInfo.CurrentCulture) + "◆";

                if (credits == 0)
                {
                    TopupButton.style.display = DisplayStyle.Flex;
                }
                else
                {
                    TopupButton.style.display = DisplayStyle.None;
                }

                // Looks for the first cost entry whose narrative level and both writer and artist
                // suites match the current settings. With no config, no cost list or no match, the
                // cost stays 0.
                Int32 estimatedTurnCost = 0;
                if (GenerationConfig != null && TurnCosts != null)
                {
                    var turnCost = TurnCosts.FirstOrDefault(c => c.NarrativeLevel == NarrativeLevel && c.Config.WriterSuite.Equals(GenerationConfig.WriterSuite) && c.Config.ArtistSuite.Equals(GenerationConfig.ArtistSuite));
                    if (turnCost != null)
                    {
                        estimatedTurnCost = turnCost.TurnCost;
                    }
                }

                // A matched entry whose TurnCost is 0 is treated the same as no match, and the
                // average-cost sentence is left out.
                var tooltip = estimatedTurnCost == 0 ? "This is the number of credits you have available to generate game content. It will automatically be updated as you play the game.\n\nClick the Configure button to change your generation settings." : $"This is the number of credits you have available to generate game content. It will automatically be updated as you play the game.\n\nThe average cost of a turn with the current generation settings and this game's story mode is <b>{estimatedTurnCost}</b>. Note that a specific turn's cost may vary considerably.\n\nClick the Configure button to change your generation settings.";
                CreditsTooltip.SetText("Available Credits", tooltip);
            }
        }

        /// <summary>
        /// Rebuilds the tooltip with the last known credits; while credits are still unknown the
        /// new costs take effect only when a real amount arrives.
        /// </summary>
        public void UpdateCosts(GenerationConfig config, IReadOnlyList<EstimatedCost> turnCosts)
        {
            GenerationConfig = config;
            TurnCosts = turnCosts;
            UpdateAvailableCredits(AvailableCredits);
        }

        public void SetPrimaryActionButtonText(String text)
        {
            PrimaryActionButton.text = text;
        }

        public void SetSecondaryActionButtonText(String text)
        {
            SecondaryActionButton.text = text;
        }

        /// <summary>
        /// Hides the whole action container, which also hides the button, label and spinner inside
        /// it whatever their own display values.
        /// </summary>
        public void HidePrimaryAction()
        {
            PrimaryAction.style.display = DisplayStyle.None;
        }

        public void HidePrimaryActionButton()
        {
            PrimaryActionButton.style.display = DisplayStyle.None;
        }

        public void HideSecondaryActionButton()
        {
            SecondaryActionButton.style.display = DisplayStyle.None;
        }

        /// <summary>
        /// Also shows the container, because HidePrimaryAction may have hidden it; the label and
        /// spinner show methods do the same.
        /// </summary>
        public void ShowPrimaryActionButton()
        {
            PrimaryAction.style.display = DisplayStyle.Flex;
            PrimaryActionButton.style.display = DisplayStyle.Flex;
        }

        public void ShowSecondaryActionButton()
        {
            SecondaryActionButton.style.display = DisplayStyle.Flex;
        }

        public void SetPrimaryActionLabelText(String text)
        {
            PrimaryActionLabel.text = text;
        }

        public void HidePrimaryActionLabel()
        {
            PrimaryActionLabel.style.display = DisplayStyle.None;
        }

        public void ShowPrimaryActionLabel()
        {
            PrimaryAction.style.display = DisplayStyle.Flex;
            PrimaryActionLabel.style.display = DisplayStyle.Flex;
        }

        public void ShowGeneratingSpinner()
        {
            PrimaryAction.style.display = DisplayStyle.Flex;
            GeneratingSpinner.style.display = DisplayStyle.Flex;
        }

        /// <summary>
        /// Leaves the container visible, so hide the container as well if nothing else in it should
        /// show.
        /// </summary>
        public void HideGeneratingSpinner()
        {
            GeneratingSpinner.style.display = DisplayStyle.None;
        }

        /// <summary>
        /// With a null sprite only the image is cleared and the previous name stays on screen.
        /// </summary>
        public void SetPortrait(Sprite portrait, String name = "Name")
        {
            if (portrait == null)
            {
                PortraitImage.style.backgroundImage = (Texture2D)null;
                return;
            }

            PortraitImage.style.backgroundImage = new StyleBackground(portrait);
            PortraitName.text = name;
        }

        public void ShowPortraitAndMetrics()
        {
            PortraitPanel.style.display = DisplayStyle.Flex;
            MetricsControl.Show();
            ActControl.Show();
            HandControl.Show();
        }

        public void HidePortraitAndMetrics()
        {
            PortraitPanel.style.display = DisplayStyle.None;
            MetricsControl.Hide();
            ActControl.Hide();
            HandControl.Hide();
        }

        /// <summary>
        /// A null state clears the hand and conditions and hides the panels, but the metrics and
        /// act controls keep their last data while hidden.
        /// </summary>
        public void Update(ViewState viewState)
        {
            if (viewState == null)
            {
                HandControl.Update(ImmutableArray<CardView>.Empty);
                GlobalConditionsControl.Update(ImmutableArray<CardView>.Empty);
                HidePortraitAndMetrics();
                return;
            }

            // Set before UpdateAvailableCredits so the cost lookup uses this game's narrative
            // level.
            NarrativeLevel = viewState.StaticData.NarrativeLevel;

            // Reuses the stored credit amount only to refresh the tooltip for the new narrative
            // level.
            UpdateAvailableCredits(AvailableCredits);
            ShowPortraitAndMetrics();
            SetPortrait(ImageCache.GetSprite(viewState.StaticData.PortraitSpriteFilePath), viewState.StaticData.PCName);

            HandControl.Update(viewState.HandView);
            GlobalConditionsControl.Update(viewState.ActiveConditionsView);
            MetricsControl.Update(viewState.MetricsView);
            ActControl.Update(viewState.ActView);

            // Undo button
            UndoButton.SetEnabled(viewState.CanUndo);
            if (viewState.CanUndo)
                UndoButtonTooltip.SetText("Undo Last Action", "Revert the last action you took in the game. This can be used to correct mistakes or try different strategies.");
            else
                UndoButtonTooltip.SetText("Undo Last Action", "You cannot undo at this time.");
        }

        /// <summary>
        /// With useRasterSpawn false, spawnPointLogicalRaster is ignored and the start point is
        /// computed from spawnPointWorld. Resolves once the tween sequence completes and the
        /// element has been removed.
        /// </summary>
        public async Task AnimateFloatingMarkerAsync(String text, Sprite sprite, Single height, Boolean useRasterSpawn, Vector2 spawnPointLogicalRaster, Vector3 spawnPointWorld)
        {
            var element = new VisualElement();
            OverPanel.Add(element);
            element.style.position = Position.Absolute;
            // Places the element far off screen so it can be laid out and measured before it is
            // visible at its real position.
            element.style.left = -10000;
            element.style.top = -10000;
            element.style.flexDirection = FlexDirection.Row;
            element.style.backgroundColor = new Color(0f, 0f, 0f, 0.975f);
            element.style.paddingLeft = element.style.paddingRight = element.style.paddingTop = element.style.paddingBottom = 5;
            element.style.borderTopLeftRadius = element.style.borderTopRightRadius = element.style.borderBottomLeftRadius = element.style.borderBottomRightRadius = 5;
            element.style.alignItems = Align.Center;

            if (!String.IsNullOrEmpty(text))
            {
                var label = new Label(text);
                element.Add(label);
                label.AddToClassList("primary-text");
                label.style.unityTextAlign = TextAnchor.MiddleCenter;
                label.style.fontSize = 32;
            }

            if (sprite != null)
            {
                var spriteElement = new VisualElement();
                element.Add(spriteElement);
                spriteElement.style.backgroundImage = new StyleBackground(sprite);
                spriteElement.style.width = 48;
                spriteElement.style.height = 48;
            }

            // Yields twice before reading resolvedStyle, so the layout has a chance to measure the
            // new element; the centering below depends on its real width and height.
            await Task.Yield();
            await Task.Yield();

            if (!useRasterSpawn)
            {
                spawnPointLogicalRaster = CameraController.GetLogicalRasterPos(spawnPointWorld);
            }

            // Centers the element on the spawn point: a point at (400, 300) with a 120 by 58
            // element gives (340, 271), and a height of 80 ends at (340, 191).
            var initialPos = new Vector2(spawnPointLogicalRaster.x - (element.resolvedStyle.width / 2), (spawnPointLogicalRaster.y - element.resolvedStyle.height / 2));
            var finalPos = new Vector2(initialPos.x, initialPos.y - height);

            var sequence = DOTween.Sequence();

            var fadeInTween = DOVirtual.Float(0f, 1f, ViewParameters.Animation_FloatingMarker_FadeInDuration, value => element.style.opacity = value).SetEase(Ease.OutCubic);

            // For a world-space spawn, each update adds how far the point's raster position has
            // moved since the start, so the marker follows camera motion; if the camera pans the
            // point 20 units right, the marker shifts 20 right too.
            var moveTween = DOVirtual.Vector2(initialPos, finalPos, ViewParameters.Animation_FloatingMarker_MoveDuration, value =>
               {
                   var offset = Vector2.zero;

                   if (!useRasterSpawn)
                   {
                       offset = CameraController.GetLogicalRasterPos(spawnPointWorld) - spawnPointLogicalRaster;
                   }

                   element.style.left = new StyleLength(new Length(value.x + offset.x));
                   element.style.top = new StyleLength(new Length(value.y + offset.y));
               }).SetEase(Ease.InSine);

            // The fade-out starts after its own delay while the other tweens run, so the marker is
            // fully visible only between fade-in and fade-out.
            var fadeOutTween = DOVirtual.Float(1f, 0f, ViewParameters.Animation_FloatingMarker_FadeOutDuration, value => element.style.opacity = value).SetDelay(ViewParameters.Animation_FloatingMarker_MoveFadeOutDelay).SetEase(Ease.InCubic);

            // Join starts all three tweens at the same time, so the sequence lasts as long as the
            // longest of them, counting the fade-out delay.
            sequence.Join(fadeInTween);
            sequence.Join(moveTween);
            sequence.Join(fadeOutTween);

            await sequence.WaitForCompletionAsync();

            // Removes the marker once the sequence completes, so each call leaves nothing behind
            // on the over panel.
            element.RemoveFromHierarchy();
        }
    }
}
