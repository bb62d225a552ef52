/*
 * Holds the difficulty and narrative style chosen for a new game, both as settable integers.
 */
namespace Telmetra.Thronedream.Main
{
    internal interface INewGameSettings
    {
        int Difficulty { get; set; }
        int NarrativeStyle { get; set; }
    }
}
