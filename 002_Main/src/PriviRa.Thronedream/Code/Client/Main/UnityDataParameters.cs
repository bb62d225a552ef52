/*
 * Builds the path of Unity's per-user data folder for this game, and of the Player.log file inside
 * it. The path follows the Windows AppData\LocalLow layout under the user profile.
 */
using System;
using System.IO;
using Telmetra.Thronedream.Model;

namespace Telmetra.Thronedream.Main;

internal class UnityDataParameters : IUnityDataParameters
{
    private const string Organization = "Telmetra Games";
    private const string ApplicationFolder = "Thronedream";
    private const string PlayerLogFileName = "Player.log";

    private readonly string LocalLowAppDataPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
        "AppData",
        "LocalLow");

    public string UnityFolder { get; private set; }
    public string PlayerLog { get; private set; }

    public UnityDataParameters()
    {
        UnityFolder = Path.Combine(LocalLowAppDataPath, Organization, ApplicationFolder);
        PlayerLog = Path.Combine(UnityFolder, PlayerLogFileName);
    }
}
