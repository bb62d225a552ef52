/*
 * Story entry for one battle. It stores the location, both sides' unit IDs, the destroyed unit IDs
 * and the result, and builds the sentence from them when GetDetails runs. Unit IDs are turned into
 * names and de-duplicated, so several units sharing a name are named once. The text lists the two
 * sides, then either a mutual-destruction line or the destroyed units followed by a draw, win or
 * loss line. The image is the location's.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Utility;

namespace Telmetra.Thronedream.Model.Story
{
    class CombatStoryElement : IStoryElement
    {
        public int LocationID { get; }
        public ImmutableArray<int> PlayerUnitIDs { get; }
        public ImmutableArray<int> EnemyUnitIDs { get; }
        public ImmutableArray<int> DestroyedUnitIDs { get; }
        public CombatResult Result { get; }
        public int TurnNumber { get; }

        [JsonIgnore]
        public string DivClass => "image-side-small";

        [JsonIgnore]
        public int PrimaryCardID => LocationID;

        /// <summary>
        /// Player units come first, then enemy units. Destroyed units are not added separately.
        /// </summary>
        [JsonIgnore]
        public IReadOnlyList<int> SecondaryCards => PlayerUnitIDs.Concat(EnemyUnitIDs).ToArray();

        [JsonIgnore]
        public IReadOnlyList<int> StoryCharacters => Array.Empty<int>();

        public CombatStoryElement(int locationID, ImmutableArray<int> playerUnitIDs, ImmutableArray<int> enemyUnitIDs, ImmutableArray<int> destroyedUnitIDs, CombatResult result, int turnNumber)
        {
            LocationID = locationID;
            PlayerUnitIDs = playerUnitIDs;
            EnemyUnitIDs = enemyUnitIDs;
            DestroyedUnitIDs = destroyedUnitIDs;
            Result = result;
            TurnNumber = turnNumber;
        }

        public (StoryElementType type, string text, string imagePath) GetDetails(GameState state, IServiceProvider serviceProvider)
        {
            IUserDataParameters userDataParameters = serviceProvider.GetRequiredService<IUserDataParameters>();
            ICardService cardService = serviceProvider.GetRequiredService<ICardService>();

            Card location = cardService.GetCard(state, LocationID);
            // Distinct runs on names, not IDs: two units both named "Spearmen" yield one entry,
            // and that entry count decides between the singular and list forms below.
            List<string> playerUnits = PlayerUnitIDs.Select(id => cardService.GetCard(state, id)).Select(u => u.Name).Distinct().ToList();
            List<string> enemyUnits = EnemyUnitIDs.Select(id => cardService.GetCard(state, id)).Select(u => u.Name).Distinct().ToList();
            List<string> destroyedUnits = DestroyedUnitIDs.Select(id => cardService.GetCard(state, id)).Select(u => u.Name).Distinct().ToList();

            string text = $"There was a battle at {location.Name} between ";

            // A single name is written alone. Two or more are joined by ToCommaSeparatedString
            // with "and", and each is passed through the().
            if (playerUnits.Count == 1)
            {
                text += playerUnits[0].the();
            }
            else
            {
                text += $"{playerUnits.Select(u => u.the()).ToCommaSeparatedString("and")}";
            }

            text += " and ";
            if (enemyUnits.Count == 1)
            {
                text += $"{enemyUnits[0].the()}. ";
            }
            else
            {
                text += $"{enemyUnits.Select(u => u.the()).ToCommaSeparatedString("and")}. ";
            }

            // Mutual skips the destroyed-unit list and the outcome line entirely.
            if (Result == CombatResult.Mutual)
            {
                text += "Both sides were completely destroyed.";
            }
            else
            {
                if (destroyedUnits.Count == 1)
                {
                    // This clause starts a sentence, so the single name goes through The() instead
                    // of the(), and the joined list is passed to UpperFirst().
                    text += $"{destroyedUnits[0].The()} were destroyed. ";
                }
                else
                {
                    text += $"{destroyedUnits.Select(u => u.the()).ToCommaSeparatedString("and").UpperFirst()} were destroyed. ";
                }

                // Any result other than Mutual, Draw or Win is reported as a defeat.
                if (Result == CombatResult.Draw)
                {
                    text += "There was no clear victor.";
                }
                else if (Result == CombatResult.Win)
                {
                    text += $"{state.PCName}'s forces were victorious.";
                }
                else
                {
                    text += $"{state.PCName}'s forces were defeated.";
                }
            }

            string imagePath = Path.Combine(userDataParameters.ImageCacheFolder, location.ImageID);

            return (StoryElementType.Combat, text, imagePath);
        }
    }
}
