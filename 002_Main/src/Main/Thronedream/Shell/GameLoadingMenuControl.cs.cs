/*
 * A loading screen registers itself with the shell as "GameLoadingMenu" and keeps a spinner
 * turning while it exists.
 */
using Telmetra.Thronedream.View.Controls;
using UnityEngine;
using UnityEngine.UIElements;

namespace Telmetra.Thronedream.Main.Shell;

class GameLoadingMenuControl : UIControl, IShellControl
{
	public GameLoadingMenuControl(IShellService shellService) : base("GameLoadingMenu", "game-loading-menu-control")
	{
		shellService.RegisterControl("GameLoadingMenu", this);

		var loadingSpinner = Root.Q<VisualElement>("loading-spinner");
		// Each tick adds 5 degrees about every 16 ms, so one full turn takes 72 ticks, about 1.15
		// seconds.
		loadingSpinner.schedule.Execute(() => {
			loadingSpinner.transform.rotation = Quaternion.Euler(0, 0, loadingSpinner.transform.rotation.eulerAngles.z + 5);
		}).Every(16);
    }
	
	public void Show(object? args) => Show();

	VisualElement IShellControl.Root => Root;
}
