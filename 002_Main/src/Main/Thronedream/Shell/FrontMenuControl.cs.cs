/*
 * The shell's front menu registers itself under "FrontMenu" and wires each button to a click sound
 * and then a shell navigation, an application quit or the ContinueGameRequested event. Status
 * alerts keep the game-selection buttons in step with server and client state. Show decides what a
 * signed-in player sees, from the current game state, the cached save path and the status news.
 */
using Telmetra.Thronedream.Main.Controller;
using Telmetra.Thronedream.Model.Enrichment;
using Telmetra.Thronedream.Model.Enrichment.Status;
using Telmetra.Thronedream.View.Controls;
using Telmetra.Thronedream.View.Services;
using UnityEngine;
using UnityEngine.UIElements;

namespace Telmetra.Thronedream.Main.Shell;

class FrontMenuControl : UIControl, IShellControl
{
	private readonly IControllerService ControllerService;
	private readonly IStatusService StatusService;
	private readonly IShellService ShellService;
	private readonly IClientAuthenticationService ClientAuthenticationService;
	private readonly ISavedGameStore SavedGameStore;
	
	private readonly VisualElement NewsContainer;
	private readonly Label NewsLabel;
	private readonly Button ContinueGameButton;
	private readonly Button SaveGameButton;
	
	/// <summary>
	/// Raised by the Continue button after the whole menu has been disabled, so the menu stays
	/// inert until Show is called again.
	/// </summary>
	public event System.Action? ContinueGameRequested;
	
	public FrontMenuControl(IAudioHelper audioHelper, IShellService shellService, IControllerService controllerService, IStatusService statusService, IClientAuthenticationService clientAuthenticationService, ISavedGameStore savedGameStore) : base("FrontMenu", "front-menu-control")
	{
		ControllerService = controllerService;
		StatusService = statusService;
		ShellService = shellService;
		ClientAuthenticationService = clientAuthenticationService;
		SavedGameStore = savedGameStore;
		
		shellService.RegisterControl("FrontMenu", this);

		ContinueGameButton = Root.Q<Button>("continue-game-button");
		ContinueGameButton.clicked += () =>  {
			audioHelper.PlayClickSound();
			// Disabling the root blocks repeat clicks and every other button while the continue
			// request runs; Show turns it back on.
			Root.SetEnabled(false);
			ContinueGameRequested!();
		};
		
		SaveGameButton = Root.Q<Button>("save-game-button");
		SaveGameButton.clicked += () => {
			audioHelper.PlayClickSound();
			shellService.NavigateTo("SaveMenu");
		};
		
		NewsContainer = Root.Q<VisualElement>("news-container");
		NewsLabel = Root.Q<Label>("news-label");
		
		var newGameButton = Root.Q<Button>("new-game-button");
		newGameButton!.clicked += () => {
			audioHelper.PlayClickSound();
			shellService.NavigateTo("NewGame", "reset");
		};
		
		var loadGameButton = Root.Q<Button>("load-game-button");
		loadGameButton!.clicked += () => {
			audioHelper.PlayClickSound();
			shellService.NavigateTo("LoadMenu");
		};
		
		var optionsButton = Root.Q<Button>("options-button");
		optionsButton.clicked += () => {
			audioHelper.PlayClickSound();
			shellService.NavigateTo("OptionsMenu");
		};
		
		var exitButton = Root.Q<Button>("exit-button");
		exitButton.clicked += () => {
			audioHelper.PlayClickSound();
			Application.Quit();
		};
		
		// Only New, Load and Continue depend on status: they are enabled only when the server is
		// available and the client is updated, while Save, Options and Exit stay usable.
		statusService.StatusAlert += () => {
			var gameSelectionEnabled = statusService.IsServerAvailable && statusService.IsClientUpdated;
			newGameButton!.SetEnabled(gameSelectionEnabled);
			loadGameButton!.SetEnabled(gameSelectionEnabled);
			ContinueGameButton!.SetEnabled(gameSelectionEnabled);
		};
    }
	
	public void Show(object? args)
	{
		// A player who is not signed in is sent to LoginMenu, and this menu is neither re-enabled
		// nor shown.
		if (!ClientAuthenticationService.IsSignedIn)
		{
			ShellService.NavigateTo("LoginMenu");
			return;
		}
		
		Root.SetEnabled(true);
		
		// Continue appears with a game in memory or, without one, when a most recent save path is
		// cached; Save appears only with a game in memory.
		if (ControllerService.GameState != null)
		{
			ContinueGameButton.style.display = DisplayStyle.Flex;
			SaveGameButton.style.display = DisplayStyle.Flex; 
		}
		else
		{
			if (SavedGameStore.CachedMostRecentSaveFilePath != null)
			{
				ContinueGameButton.style.display = DisplayStyle.Flex;
			}
			else
			{
				ContinueGameButton.style.display = DisplayStyle.None;
			}
			SaveGameButton.style.display = DisplayStyle.None;
		}

		// A null or empty news string hides the whole news panel instead of showing an empty
		// label.
		if (string.IsNullOrEmpty(StatusService.News))
		{
			NewsContainer.style.display = DisplayStyle.None;
		}
		else
		{
			NewsContainer.style.display = DisplayStyle.Flex;
			NewsLabel.text = StatusService.News;
		}
		
		// The base Show runs last, so the menu appears only after button and news visibility are
		// set.
		Show();
	}

	VisualElement IShellControl.Root => Root;
}
