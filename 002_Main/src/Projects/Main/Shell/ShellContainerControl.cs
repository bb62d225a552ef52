/*
 * Hosts the main menu frame and also serves as the shell service that menu controls register with
 * and navigate through. Each control registers under a name and is hidden at once. NavigateTo
 * swaps the current control's root inside the menu container, pushes the name onto a navigation
 * stack and calls the control's Show with the given arguments. Back pops the stack and re-shows
 * the previous entry with null arguments. The frame also shows the version and the credit balance
 * pushed by the user service. After the first navigation that finds the user signed in, it reveals
 * the credits indicator and the community container.
 */
using System.Collections.Generic;
using System.Globalization;
using Telmetra.Thronedream.Model.Enrichment;
using Telmetra.Thronedream.View;
using Telmetra.Thronedream.View.Controls;
using Telmetra.Thronedream.View.Services;
using UnityEngine;
using UnityEngine.UIElements;

namespace Telmetra.Thronedream.Main.Shell
{
    internal class ShellContainerControl : UIControl, IShellService
    {
        private readonly IClientAuthenticationService ClientAuthenticationService;
        /// <summary>
        /// Names map to controls, and registering a name again replaces the earlier control.
        /// </summary>
        private readonly Dictionary<string, IShellControl> ShellControls = new();
        /// <summary>
        /// Stores names, not controls. While the stack is non-empty its last entry is the current
        /// control. NavigateTo pushes on every call, even for a name already on the stack.
        /// </summary>
        private readonly List<string> NavigationStack = new List<string>();
        private readonly VisualElement MenuContainer;
        private readonly VisualElement CreditsIndicator;
        private readonly VisualElement DiscordContainer;

        private IShellControl? CurrentControl = null;

        public bool WasSignedIn = false;

        public ShellContainerControl(
            Telmetra.Utility.Version version,
            UIDocument rootUIDocument,
            IAudioHelper audioHelper,
            IClientAuthenticationService clientAuthenticationService,
            IUserService userService
        ) : base("MainMenu", "main-menu-control")
        {
            this.ClientAuthenticationService = clientAuthenticationService;

            // Inserting at index 0 makes the shell the first child, so siblings added later to the
            // root document draw over it.
            rootUIDocument.rootVisualElement.Insert(0, base.Root);

            var versionLabel = Root.Q<Label>("version-label");
            versionLabel.text = $"<size=512%>Experimental</size>\nv{version}";
            MenuContainer = Root.Q<VisualElement>("menu-container");
            CreditsIndicator = Root.Q<VisualElement>("credits-indicator");
            DiscordContainer = Root.Q<VisualElement>("discord-container");

            var discordButton = Root.Q<Button>("discord-button");
            audioHelper.AddClickSound(discordButton);
            discordButton.clicked += () =>
            {
                Application.OpenURL("https://community.example/invite");
            };

            var creditsLabel = Root.Q<Label>("credits-label");
            userService.OnAvailableCreditsUpdated += c => {
                // A negative value means the balance is not known yet, so a placeholder is shown.
                // Otherwise 12500, for example, shows as "Credits: 12,500◆" in an English culture.
                if (c < 0)
                {
                    creditsLabel.text = "Retrieving credits...";
                }
                else
                {
                    creditsLabel.text = $"Credits: <b>{c.ToString("N0", CultureInfo.CurrentCulture)}◆</b>";
                }
            };

            var topupButton = Root.Q<Button>("topup-button");
            audioHelper.AddClickSound(topupButton);
            topupButton.clicked += () =>
            {
                NavigateTo("TopupMenu");
            };

            Hide();
        }

        public override void Show()
        {
            // Re-showing the current control with null arguments lets it refresh; for example, the
            // save menu reloads its list.
            CurrentControl?.Show(null);
            base.Show();
        }

        public void RegisterControl(string shellControlName, IShellControl control)
        {
            ShellControls[shellControlName] = control;
            // Hidden on registration so that a control appears only once it is navigated to.
            control.Hide();
        }

        public void NavigateTo(string shellControlName, object? args = null)
        {
            if (CurrentControl != null)
            {
                MenuContainer.Remove(CurrentControl.Root);
            }

            NavigationStack.Add(shellControlName);

            var control = ShellControls[shellControlName];
            MenuContainer.Add(control.Root);
            CurrentControl = control;
            control.Show(args);

            // The signed-in check runs only during navigation, and WasSignedIn makes the reveal
            // one-way, because nothing here hides these elements again.
            if (!WasSignedIn && ClientAuthenticationService.IsSignedIn)
            {
                DiscordContainer.style.display = DisplayStyle.Flex;
                CreditsIndicator.style.display = DisplayStyle.Flex;
                WasSignedIn = true;
            }
        }

        public void Back()
        {
            // With no current control there is nothing to pop, so the stack is left untouched.
            if (CurrentControl == null)
            {
                return;
            }

            MenuContainer.Remove(CurrentControl.Root);
            // When entries remain, the new top is re-added and shown with null arguments, so a
            // control never receives arguments when it is returned to. Emptying the stack leaves
            // the container with no control.
            NavigationStack.RemoveAt(NavigationStack.Count - 1);
            if (NavigationStack.Count > 0)
            {
                var control = ShellControls[NavigationStack[^1]];
                MenuContainer.Add(control.Root);
                CurrentControl = control;
                control.Show(null);
            }
            else
            {
                CurrentControl = null;
            }
        }
    }
}
