/*
 * Presents the credit top-up menu: three pack buttons that open a checkout page, a refund-policy
 * link, a promo-code entry and an estimate of credit use. Each pack button posts its pack index to
 * the checkout-session endpoint, opens the returned address in the system's default handler when
 * it is an http or https URL, and then navigates to "FrontMenu". Clicking a pack also opens a
 * window in which a coroutine polls the user service for the balance on every pass instead of
 * every 300 seconds. The cost text is rebuilt on Show and whenever the enrichment client reports
 * new estimates.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Linq;
using Telmetra.Thronedream.Model.Enrichment;
using Telmetra.Thronedream.Utility;
using Telmetra.Thronedream.View;
using Telmetra.Thronedream.View.Controls;
using Telmetra.Thronedream.View.Services;
using UnityEngine;
using UnityEngine.UIElements;

namespace Telmetra.Thronedream.Main.Shell
{
    internal class TopupMenuControl : UIControl, IShellControl
    {
        private readonly IUserService UserService;
        private readonly IEnrichmentClient EnrichmentClient;

        VisualElement IShellControl.Root
        {
            get { return base.Root; }
        }

        private readonly Label InfoLabel;
        /// <summary>
        /// Holds the Time.time of the last pack click, where 0 means there is no recent click. Any
        /// credit update resets it to 0, which ends the frequent polling.
        /// </summary>
        private float UserClickedPurchaseTime = 0f;
        /// <summary>
        /// Holds the time of the last poll. Because it starts at 0, the periodic branch first fires
        /// only once the game clock passes 300 seconds.
        /// </summary>
        private float LastAvailableCreditsCheckTime = 0f;

        public TopupMenuControl(
            IConfiguration configuration,
            IAudioHelper audioHelper,
            IShellService shellService,
            IClientAuthenticationService authenticationService,
            IUserService userService,
            IEnrichmentClient enrichmentClient,
            ICoroutineService coroutineService
        ) : base("TopupMenu", "topup-menu-control")
        {
            UserService = userService;
            EnrichmentClient = enrichmentClient;
            // Subscribed for the control's whole life, so the label follows new estimates even
            // while the menu is hidden.
            EnrichmentClient.EstimatedCostsUpdated += () => UpdateCosts();
            shellService.RegisterControl("TopupMenu", this);

            InfoLabel = Root.Q<Label>("info-label");

            var purchaseBasicButton = Root
                .Q<VisualElement>("basic-pack")
                .Q<Button>("pack-purchase-button");
            audioHelper.AddClickSound(purchaseBasicButton);

            var purchasePremiumButton = Root
                .Q<VisualElement>("premium-pack")
                .Q<Button>("pack-purchase-button");
            audioHelper.AddClickSound(purchasePremiumButton);

            var purchaseProButton = Root
                .Q<VisualElement>("pro-pack")
                .Q<Button>("pack-purchase-button");
            audioHelper.AddClickSound(purchaseProButton);

            var refundPolicyButton = Root.Q<Button>("refund-policy-button");
            refundPolicyButton.clicked += () =>
            {
                audioHelper.PlayClickSound();
                // The website base URL and "/refund-policy" are joined by concatenation.
                // UseShellExecute lets the operating system open the URL with its default handler
                // instead of treating it as an executable.
                var process = new ProcessStartInfo(configuration["AppSettings:WebsiteBaseUrl"] + "/refund-policy")
                {
                    UseShellExecute = true
                };
                Process.Start(process);
            };

            var comingSoonLabel = Root.Q<Label>("coming-soon-label");
            // The coming-soon label stays hidden in this menu.
            comingSoonLabel.style.display = DisplayStyle.None;

            // The endpoint is built once and shared by the three pack handlers.
            string api_StartTopupPurchaseSessionURL = configuration["AppSettings:ApiBaseUrl"] + "get-top-up-checkout-session";

            purchaseBasicButton.SetEnabled(true);
            // Basic sends 0, premium sends 1 and pro sends 2 as the request body. Each button is
            // disabled during its own call, and the handler navigates to "FrontMenu" whether or
            // not a page was opened.
            purchaseBasicButton.clicked += async () =>
            {
                purchaseBasicButton.SetEnabled(false);
                UserClickedPurchaseTime = Time.time;
                APICallResult<string> result = await authenticationService.CallSecureAPIFunction<string>(
                    api_StartTopupPurchaseSessionURL,
                    System.Net.Http.HttpMethod.Post,
                    0
                );
                // Only an absolute http or https URL is opened. Any other value, such as null or
                // plain text, is never passed to the shell.
                if (IsWebUrl(result.Value))
                {
                    var process = new ProcessStartInfo(result.Value)
                    {
                        UseShellExecute = true
                    };
                    Process.Start(process);
                }
                purchaseBasicButton.SetEnabled(true);
                shellService.NavigateTo("FrontMenu");
            };

            purchasePremiumButton.SetEnabled(true);
            purchasePremiumButton.clicked += async () =>
            {
                purchasePremiumButton.SetEnabled(false);
                UserClickedPurchaseTime = Time.time;
                APICallResult<string> result = await authenticationService.CallSecureAPIFunction<string>(
                    api_StartTopupPurchaseSessionURL,
                    System.Net.Http.HttpMethod.Post,
                    1
                );
                if (IsWebUrl(result.Value))
                {
                    var process = new ProcessStartInfo(result.Value)
                    {
                        UseShellExecute = true
                    };
                    Process.Start(process);
                }
                purchasePremiumButton.SetEnabled(true);
                shellService.NavigateTo("FrontMenu");
            };


            purchaseProButton.SetEnabled(true);
            purchaseProButton.clicked += async () =>
            {
                purchaseProButton.SetEnabled(false);
                UserClickedPurchaseTime = Time.time;
                APICallResult<string> result = await authenticationService.CallSecureAPIFunction<string>(
                    api_StartTopupPurchaseSessionURL,
                    System.Net.Http.HttpMethod.Post,
                    2
                );
                if (IsWebUrl(result.Value))
                {
                    var process = new ProcessStartInfo(result.Value)
                    {
                        UseShellExecute = true
                    };
                    Process.Start(process);
                }
                purchaseProButton.SetEnabled(true);
                shellService.NavigateTo("FrontMenu");
            };

            var promoButton = Root.Q<Button>("promo-button");
            promoButton.clicked += () =>
            {
                audioHelper.PlayClickSound();
                shellService.NavigateTo("PromoCodesMenu");
            };

            var cancelButton = Root.Q<Button>("back-button");
            cancelButton.clicked += () =>
            {
                audioHelper.PlayClickSound();
                shellService.NavigateTo("FrontMenu");
            };

            // Any balance update counts as the end of a pending purchase and closes the
            // frequent-polling window.
            userService.OnAvailableCreditsUpdated += c =>
            {
                UserClickedPurchaseTime = 0f;
            };

            // Started once, from the constructor, so polling does not depend on the menu being
            // shown.
            coroutineService.RunCoroutine(CheckAvailableCreditsCoroutine());
        }

        public void Show(object? args)
        {
            UpdateCosts();
            Show();
        }

        private static bool IsWebUrl(string? value)
        {
            return Uri.TryCreate(value, UriKind.Absolute, out var uri)
                && (uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp);
        }

        /// <summary>
        /// Takes the first estimate with the Core narrative level and Medium writer and artist
        /// suites. The label is hidden when there are no estimates or when no entry matches.
        /// </summary>
        private void UpdateCosts()
        {
            var costs = EnrichmentClient.EstimatedCosts;
            if (costs == null || costs.Count == 0)
            {
                InfoLabel.style.display = DisplayStyle.None;
                return;
            }

            InfoLabel.style.display = DisplayStyle.Flex;
            var match = costs.FirstOrDefault(c =>
                c.NarrativeLevel == Core.NarrativeLevel.Core &&
                    c.Config.WriterSuite.Equals(Core.Operations.WriterSuite.Medium) &&
                    c.Config.ArtistSuite.Equals(Core.Operations.ArtistSuite.Medium)
            );

            if (match == null)
            {
                InfoLabel.style.display = DisplayStyle.None;
                return;
            }

            int cost = match.TurnCost;
            // For example, a TurnCost of 40 shows "40◆" per turn and "1,280◆" for a game.
            int gameCost = match.TurnCost * 32;

            InfoLabel.text =
                $"A game on the default settings consumes an average of <b>{cost.ToString("N0", System.Globalization.CultureInfo.CurrentCulture)}◆</b> per turn (first turn costs 2-3x more). A typical game consumes approximately <b>{gameCost.ToString("N0", System.Globalization.CultureInfo.CurrentCulture)}◆</b>. Using <b>Quick</b> generation settings or the <b>Core</b> story mode reduces credit consumption.";
        }

        /// <summary>
        /// Wakes every 30 seconds. It polls when more than 300 seconds have passed since the last
        /// poll, or when a pack was clicked under 300 seconds ago. For example, after a click at
        /// t=1000 it polls on each wake until t=1300, unless a credit update clears the click
        /// first.
        /// </summary>
        private IEnumerator CheckAvailableCreditsCoroutine()
        {
            while (true)
            {
                if (Time.time - LastAvailableCreditsCheckTime > 300 ||
                    (UserClickedPurchaseTime != 0f && Time.time - UserClickedPurchaseTime < 300))
                {
                    // The returned task is not awaited, so the check time is recorded without
                    // waiting for the refresh to finish.
                    UserService.UpdateAvailableCreditsAsync(false);
                    LastAvailableCreditsCheckTime = Time.time;
                }

                yield return new WaitForSeconds(30f);
            }
        }
    }
}
