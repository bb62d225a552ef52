/*
 * Moves image bytes between the local image cache folder and a GameState's ImageData map of
 * filename to base64 text. AddImageDataFromCacheAsync collects the image names the state refers to
 * and embeds the cached files. PopulateCacheWithImageDataAsync writes embedded images back to the
 * cache, and StripImageData empties the map. Every cache path goes through GetCachePath, which
 * keeps files inside the cache folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Immutable;

namespace Telmetra.Thronedream.Model.Persistence
{
    internal class ImagePersistence : IImagePersistence
    {
        private readonly IUserDataParameters UserDataParameters;

        public ImagePersistence(IUserDataParameters userDataParameters)
        {
            UserDataParameters = userDataParameters;
        }

        public async Task<GameState> AddImageDataFromCacheAsync(GameState state, CancellationToken token)
        {
            // The list may hold null, empty or repeated names, and the private overload filters
            // these out.
            var imageList = new List<string>() { state.PCImageID};

            // CardList, Story and StoryCharacters are used without null checks, while DraftedCards
            // and Event are checked first.
            for (int i = 0; i < state.CardList.Count; ++i)
            {
                imageList.Add(state.CardList[i].ImageID);
            }

            if (state.DraftedCards != null)
            {
                for (int i = 0; i < state.DraftedCards.Count; ++i)
                {
                    imageList.Add(state.DraftedCards[i].ImageID);
                }
            }

            if (state.Event != null)
            {
                imageList.Add(state.Event.ImageID);
                for (int i = 0; i < state.Event.Outcomes.Length; ++i)
                {
                    // Outcome ImageURL values are looked up as cache filenames, just like the
                    // ImageID values.
                    imageList.Add(state.Event.Outcomes[i].ImageURL);
                }
            }

            for (int i = 0; i < state.Story.Count; ++i)
            {
                // Only EventStoryElement entries in the story carry an image.
                if (state.Story[i] is Story.EventStoryElement storyElement)
                {
                    imageList.Add(storyElement.ImageID);
                }
            }

            for (int i = 0; i < state.StoryCharacters.Count; ++i)
            {
                imageList.Add(state.StoryCharacters[i].ImageID);
            }
            
            return await AddImageDataFromCacheAsync(state, imageList, token);
        }

        public async Task PopulateCacheWithImageDataAsync(GameState state, CancellationToken token)
        {
            // A state with no embedded images leaves the cache untouched.
            if (state.ImageData == null)
            {
                return;
            }

            if (!Directory.Exists(UserDataParameters.ImageCacheFolder))
            {
                Directory.CreateDirectory(UserDataParameters.ImageCacheFolder);
            }

            foreach (var kvp in state.ImageData)
            {
                var imagePath = GetCachePath(kvp.Key);
                // Files already in the cache are not overwritten, and names that resolve outside
                // the folder are skipped.
                if (imagePath != null && !File.Exists(imagePath))
                {
                    // Convert.FromBase64String throws FormatException on text that is not valid
                    // base64.
                    byte[] imageData = System.Convert.FromBase64String(kvp.Value);
                    await File.WriteAllBytesAsync(imagePath, imageData, token);
                }
            }
        }

        public GameState StripImageData(GameState state)
        {
            // The map is set to an empty dictionary, not null.
            return state.WithImageData(ImmutableDictionary<string, string>.Empty);
        }

        private async Task<GameState> AddImageDataFromCacheAsync(
            GameState state,
            IReadOnlyList<string> imageFilenames,
            CancellationToken token)
        {
            // Images already embedded are kept, and only missing ones are read from disk.
            ImmutableDictionary<string, string> imageData = state.ImageData ?? ImmutableDictionary<string, string>.Empty;

            foreach (var imageFilename in imageFilenames)
            {
                // The ContainsKey check also drops repeated names, because embedded entries are
                // added as the loop runs.
                if (!string.IsNullOrEmpty(imageFilename) && !imageData.ContainsKey(imageFilename))
                {
                    var imagePath = GetCachePath(imageFilename);
                    if (imagePath != null && File.Exists(imagePath))
                    {
                        string base64String = System.Convert.ToBase64String(await File.ReadAllBytesAsync(imagePath, token));
                        // SetItem returns a new dictionary, so the input state's map is not
                        // changed.
                        imageData = imageData.SetItem(imageFilename, base64String);
                    }
                }
            }

            return state.WithImageData(imageData);
        }

        private string GetCachePath(string imageFilename)
        {
            var cacheFolder = UserDataParameters.ImageCacheFolder;
            // An empty cache folder setting falls back to the current directory.
            var baseFolder = Path.GetFullPath(string.IsNullOrEmpty(cacheFolder) ? "." : cacheFolder);
            var imagePath = Path.GetFullPath(Path.Combine(baseFolder, imageFilename));
            // The trailing separator stops a sibling folder such as "cache2" from passing as
            // inside "cache".
            var prefix = baseFolder.EndsWith(Path.DirectorySeparatorChar.ToString())
                ? baseFolder
                : baseFolder + Path.DirectorySeparatorChar;
            // Example: base /data/cache with "../x.png" resolves to /data/x.png, which lacks the
            // prefix /data/cache/, so the result is null. A rooted filename also fails this check.
            return imagePath.StartsWith(prefix, System.StringComparison.Ordinal) ? imagePath : null;
        }
    }
}
