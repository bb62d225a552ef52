/*
 * Runs the login menu, which has a sign-in button and an exit button, and registers itself with
 * the shell service under "LoginMenu". A sign-in click plays a sound, disables the button, awaits
 * the sign-in, and then starts the credit and cost refreshes. After that it navigates to
 * "FrontMenu". If any step in the try block throws, the error is logged and a message box is
 * shown. The exit button quits the application.
 */
using System;
using Telmetra.Thronedream.Utility;
using Telmetra.Thronedream.View;
using Telmetra.Thronedream.View.Controls;
using Telmetra.Thronedream.View.Services;
using Telmetra.Thronedream.Model.Enrichment;
using UnityEngine;
using UnityEngine.UIElements;
using Logger = Telmetra.Thronedream.Utility.Logger;

namespace Telmetra.Thronedream.Main.Shell
{
    internal class LoginMenuControl: UIControl, IShellControl
    {
        private static readonly Logger Logger = Logger<LoginMenuControl>.Instance;
        private readonly Button LoginButton;

        public LoginMenuControl(
            IAudioHelper audioHelper,
            IShellService shellService,
            IClientAuthenticationService clientAuthenticationService,
            IUserService userService,
            IEnrichmentClient enrichmentClient,
            IMessageBox messageBox)
            : base("LoginMenu", "login-menu-control")
        {
            shellService.RegisterControl("LoginMenu", this);

            LoginButton = Root.Q<Button>("login-button");
            // The button stays disabled while the sign-in is awaited, so repeated clicks cannot
            // start overlapping sign-ins.
            LoginButton.clicked += async () =>
            {
                audioHelper.PlayClickSound();

                LoginButton.SetEnabled(false);
                try
                {
                    await clientAuthenticationService.SignInAsync();
                    // Only the sign-in is awaited. The credit and cost refreshes are called
                    // without await, and then the front menu is opened.
                    userService.UpdateAvailableCreditsAsync(true);
                    enrichmentClient.UpdateEstimatedCostsAsync();
                    shellService.NavigateTo("FrontMenu", null);
                }
                catch (Exception ex)
                {
                    Logger.Error("Error logging in", ex);
                    messageBox.Show("Failed to sign in. Please try again later.", "OK", null, "Cancel", null);
                }
                // Reached after both the success path and the caught-failure path, so the button
                // becomes usable again either way.
                LoginButton.SetEnabled(true);
            };

            var exitButton = Root.Q<Button>("exit-button");
            exitButton.clicked += () =>
            {
                audioHelper.PlayClickSound();
                Application.Quit();
            };
        }

        /// <summary>
        /// The shell's entry point; the arguments are ignored.
        /// </summary>
        public void Show(object args) => Show();
    }
}
