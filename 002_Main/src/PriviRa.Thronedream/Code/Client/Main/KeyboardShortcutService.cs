/*
 * Watches for Ctrl+C and copies the card under the pointer to the clipboard. Update is meant to
 * run once per frame. When the shortcut matches and a card or card link is hovered, it starts an
 * asynchronous copy. The copy resolves that model against the current game state into a card view
 * and passes it to the clipboard service. Any failure inside the copy is caught and logged.
 */
using System;
using Telmetra.Thronedream.Main.Controller;
using Telmetra.Thronedream.Model;
using Telmetra.Thronedream.Utility;
using Telmetra.Thronedream.View.Services;
using Telmetra.Thronedream.ViewModel;
using UnityEngine;

namespace Telmetra.Thronedream.Main;

internal class KeyboardShortcutService : IKeyboardShortcutService
{
    private readonly Logger Logger = Logger<KeyboardShortcutService>.Instance;
    private readonly HoveredCardService HoveredCardService;
    private readonly IGameStateReadOnlyContainer GameStateContainer;
    private readonly IViewMappingService ViewMappingService;
    private readonly ICardClipboardService CardClipboardService;

    public KeyboardShortcutService(HoveredCardService hoveredCardService, IGameStateReadOnlyContainer gameStateContainer, IViewMappingService viewMappingService, ICardClipboardService cardClipboardService)
    {
        HoveredCardService = hoveredCardService;
        GameStateContainer = gameStateContainer;
        ViewMappingService = viewMappingService;
        CardClipboardService = cardClipboardService;
    }

    public void Update()
    {
        // Check for Ctrl+C (Control + C key)
        if (Input.GetKeyDown(KeyCode.C))
        {
            // GetKeyDown is true only on the frame C goes down, while GetKey only checks that
            // either Control key is held, so each press of C gives at most one copy.
            if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
            {
                // Only copy if there's a hovered card
                if (HoveredCardService.HoveredCard is not null || HoveredCardService.HoveredCardLink is not null)
                {
                    // Started without awaiting, so the frame is not held up; the method handles
                    // its own exceptions.
                    CopyHoveredCardToClipboardAsync();
                }
            }
        }
    }

    /// <summary>
    /// An async void method cannot be awaited or observed by Update, so this try/catch is the only
    /// place a failure from the lookup or the copy gets handled.
    /// </summary>
    private async void CopyHoveredCardToClipboardAsync()
    {
        try
        {
            // A directly hovered card takes precedence over a hovered card link.
            var hoveredCardModel = HoveredCardService.HoveredCard ?? HoveredCardService.HoveredCardLink;
            if (hoveredCardModel is null)
            {
                return;
            }

            var gameState = GameStateContainer.GameState;
            // With no loaded game there is nothing to map the card against, so the shortcut
            // silently does nothing.
            if (gameState is null)
            {
                return;
            }

            var cardView = ViewMappingService.GetCardView(hoveredCardModel, gameState);
            await CardClipboardService.CopyCardViewToClipboardAsync(cardView);
        }
        catch (Exception ex)
        {
            Logger.Error("Failed to copy hovered card to clipboard", ex);
        }
    }
}
