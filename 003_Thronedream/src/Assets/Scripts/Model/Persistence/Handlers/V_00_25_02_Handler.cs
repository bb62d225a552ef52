/*
 * Upgrades a 0.25.2 save to 0.26.0 by turning each card-played history element's single
 * OtherCardID into an OtherCardIDs array. A regex finds the elements in the raw JSON text. Each
 * match is rewritten through JsonHelper, and a StringBuilder rebuilds the string from the
 * untouched text between matches and the rewritten elements.
 */
using Telmetra.Utility;
using System.Collections.Immutable;
using System.Linq;
using Newtonsoft.Json;
using System.Text;
using System.Text.RegularExpressions;

namespace Telmetra.Thronedream.Model.Persistence.Handlers
{
    internal class V_00_25_02_Handler : IVersionHandler
    {
        public Version SourceVersion => new Version(0, 25, 2);
        public Version TargetVersion => new Version(0, 26, 0);

        /// <summary>
        /// A match runs from an opening brace, across brace-free text, to the exact $type entry,
        /// then lazily to the first closing brace after it. Singleline lets the dot cross line
        /// breaks.
        /// </summary>
        private static readonly Regex CardPlayedHistoricalElementClassRegex = new Regex(
            "\\{[^{}]+?\"\\$type\": \"Telmetra\\.Thronedream\\.Core\\.History\\.CardPlayedHistoricalElement, Core\",.+?\\}",
            RegexOptions.Compiled | RegexOptions.Singleline);

        public string Process(string json)
        {
            var builder = new StringBuilder();

            MatchCollection matches = CardPlayedHistoricalElementClassRegex.Matches(json);

            // Marks where the previous match ended, so the unmatched text in between is copied
            // verbatim.
            int lastEndPos = 0;
            foreach(Match match in matches)
            {
                builder.Append(json.Substring(lastEndPos, match.Index - lastEndPos));

                var oldJson = match.Value;

                // -1 stands for an absent OtherCardID. Example: OtherCardID 7 gives OtherCardIDs
                // [7], and no OtherCardID gives [].
                int oldValue = JsonHelper.GetPropertyValue(oldJson, "OtherCardID", -1);
                string newJson;
                if (oldValue == -1)
                {
                    // The match is parsed as a standalone JSON object, so it must be a complete
                    // object.
                    newJson = JsonHelper.AddProperty(oldJson, "OtherCardIDs", new int[0]);
                }
                else
                {
                    newJson = JsonHelper.RemoveProperty(oldJson, "OtherCardID");
                    newJson = JsonHelper.AddProperty(newJson, "OtherCardIDs", new int[] { oldValue });
                }

                builder.Append(newJson);

                lastEndPos = match.Index + match.Length;
            }
            // Appends the text after the last match. With no matches this copies the whole input.
            builder.Append(json.Substring(lastEndPos));
            return builder.ToString();
        }
    }
}
