/*
 * Lets the player redeem a promo code for credits from the shell menus. The control registers
 * itself with the shell service as "PromoCodesMenu", and other menus reach it through NavigateTo
 * with that name. Redeeming posts the entered text to the configured API base URL plus
 * "redeem-promo-code" through the authentication service. On an OK status it refreshes the user's
 * credit balance, reports the credits received and navigates to "FrontMenu". On any other status
 * it shows a failure message. Show(args) clears the field each time the menu opens.
 */
using System.Globalization;
using System.Net.Http;
using Telmetra.Thronedream.Model.Enrichment;
using Telmetra.Thronedream.Utility;
using Telmetra.Thronedream.View;
using Telmetra.Thronedream.View.Controls;
using Telmetra.Thronedream.View.Services;
using UnityEngine.UIElements;

namespace Telmetra.Thronedream.Main.Shell
{
    internal class PromoCodeMenuControl : UIControl, IShellControl
    {
        /// <summary>
        /// Kept as a field because both the redeem handler and Show read or reset its value.
        /// </summary>
        private readonly TextField CodeTextField;

        VisualElement IShellControl.Root
        {
            get { return base.Root; }
        }

        public PromoCodeMenuControl(
            IConfiguration configuration,
            IAudioHelper audioHelper,
            IShellService shellService,
            IClientAuthenticationService authenticationService,
            IUserService userService,
            IMessageBox messageBox
        ) : base("PromoCodeMenu", "promo-code-menu-control")
        {
            shellService.RegisterControl("PromoCodesMenu", this);

            CodeTextField = Root.Q<TextField>("code-textfield");

            var cancelButton = Root.Q<Button>("back-button");
            cancelButton.clicked += () =>
            {
                audioHelper.PlayClickSound();
                shellService.Back();
            };

            var promoButton = Root.Q<Button>("promo-button");
            promoButton.clicked += async () =>
            {
                // Both buttons are disabled while the request runs, so the code cannot be sent
                // twice and the player cannot leave mid-call. They are re-enabled at the end after
                // either the empty-code message or the result message.
                promoButton.SetEnabled(false);
                cancelButton.SetEnabled(false);

                audioHelper.PlayClickSound();

                if (string.IsNullOrEmpty(CodeTextField.value))
                {
                    messageBox.Show("Please enter a promo code.");
                }
                else
                {
                    // The base URL is joined by plain concatenation, so the configured value must
                    // already end with a path separator.
                    string api_PromoURL = configuration["AppSettings:ApiBaseUrl"] + "redeem-promo-code";

                    APICallResult<int> addedCredits = await authenticationService.CallSecureAPIFunction<int>(
                        api_PromoURL,
                        HttpMethod.Post,
                        CodeTextField.value
                    );
                    if (addedCredits.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        // The balance is refreshed before the message is shown. The API's int
                        // result is used only for the amount shown; for example, 1500 shows as
                        // "1,500◆" in an English culture.
                        await userService.UpdateAvailableCreditsAsync(false);
                        messageBox.Show(
                            "Promo code redeemed successfully! You have received "
                                + addedCredits.Value.ToString("N0", CultureInfo.CurrentCulture)
                                + "◆."
                        );
                        shellService.NavigateTo("FrontMenu");
                    }
                    else
                    {
                        messageBox.Show(
                            "Failed to redeem promo code. The promo code may not have been entered correctly, or it may already have been redeemed."
                        );
                    }
                }

                promoButton.SetEnabled(true);
                cancelButton.SetEnabled(true);
            };
        }

        public void Show(object? args)
        {
            CodeTextField.value = string.Empty;
            Show();
        }
    }
}
