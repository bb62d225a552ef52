using System.Threading.Tasks;

namespace Telmetra.Thronedream.Model.Persistence {
    internal interface IGameStateLoader {
        /// <summary>Loads a saved game, upgrading older saves; null if the file is missing, too old or unreadable.</summary>
        Task<GameState> LoadAsync(string filePath);
    }
}
