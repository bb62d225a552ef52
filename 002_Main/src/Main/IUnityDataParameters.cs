/*
 * Gives the paths of the Unity data folder and the player log.
 */
namespace Telmetra.Thronedream.Main
{
    internal interface IUnityDataParameters
    {
        string UnityFolder { get; }
        string PlayerLog { get; }
    }
}
