/*
 * Holds the narrative goal, style and tone guide, intro text and intro image URL, all readonly.
 */
using Newtonsoft.Json;

namespace Telmetra.Thronedream.Core.Operations {
    public class StoryIntro {

        public readonly string NarrativeGoal;
        public readonly string StyleToneGuide;
        public readonly string IntroText;
        public readonly string IntroImageURL;

        /// <summary>
        /// The JsonProperty attributes bind the JSON keys NarrativeGoal and StyleToneGuide to the
        /// differently named first two parameters. This lets Newtonsoft.Json fill them when
        /// deserializing through this constructor.
        /// </summary>
        public StoryIntro([JsonProperty(nameof(NarrativeGoal))] string overviewText,
                          [JsonProperty(nameof(StyleToneGuide))] string styleAndToneGuideText,
                          string introText, string introImageURL) {
            NarrativeGoal = overviewText;
            StyleToneGuide = styleAndToneGuideText;
            IntroText = introText;
            IntroImageURL = introImageURL;
        }

    }
}
