/*
 * Game and view settings are read from and written straight to PlayerPrefs on every access, with a
 * default used whenever a key is unset.
 */
using Telmetra.Thronedream.View;
using Telmetra.Thronedream.View.Controls;
using UnityEngine;

namespace Telmetra.Thronedream.Main;

class UserSettings : INewGameSettings, IViewSettings
{
	public int Difficulty
	{
		// Both name sets are read: an unset key yields "Easy" and so 0, and unknown names give 2.
		// The setter writes only the five-level names, and any value outside 0–4 is stored as
		// "Adept".
		get => PlayerPrefs.GetString("Difficulty", "Easy")
			switch { "Easy" => 0, "Medium" => 2, "Hard" => 4, "Initiate" => 0, "Apprentice" => 1, "Adept" => 2, "Expert" => 3, "Master" => 4, _ => 2 };
		set => PlayerPrefs.SetString("Difficulty", value switch { 0 => "Initiate", 1 => "Apprentice", 2 => "Adept", 3 => "Expert", 4 => "Master", _ => "Adept" });
	}
	
	public int NarrativeStyle
	{
		// "Simple", the default, falls to 1. The setter writes only Minimum, Full or Simple, so
		// any value other than 0 or 2 reads back as 1.
		get => PlayerPrefs.GetString("NarrativeStyle", "Simple") switch { "Minimum" => 0, "Ambient" => 1, "Directed" => 2, "Full" => 2, _ => 1 };
		set => PlayerPrefs.SetString("NarrativeStyle", value switch { 0 => "Minimum", 2 => "Full", _ => "Simple" });
	}

	public bool AnimationsCanChangeMapZoom
	{
		get => PlayerPrefs.GetInt("AnimationsCanChangeMapZoom", 1) == 1;
		set => PlayerPrefs.SetInt("AnimationsCanChangeMapZoom", value ? 1 : 0);
	}

	public float EffectsVolume
	{
		get => PlayerPrefs.GetFloat("EffectsVolume", 1f);
		set => PlayerPrefs.SetFloat("EffectsVolume", value);
	}

	public float UISize
	{
		// Until the player sets a size, it scales with screen density, for example 144 dpi gives
		// 1.5.
		get => PlayerPrefs.GetFloat("UISize", Screen.dpi / 96f);
		set => PlayerPrefs.SetFloat("UISize", value);
	}

	public bool RenameCharacterCards
	{
		get => PlayerPrefs.GetInt("RenameCharacterCards", 1) == 1;
		set => PlayerPrefs.SetInt("RenameCharacterCards", value ? 1 : 0);
	}
}
