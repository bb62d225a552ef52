/*
 * Holds an act's narrative goal and its intro title, text and image URL as read-only strings.
 */
using Telmetra.Thronedream.Core.ActGoals;

namespace Telmetra.Thronedream.Core.Operations {
    public class ActOverview {

        public readonly string NarrativeGoal;

        public readonly string IntroTitle;
        public readonly string IntroText;
        public readonly string IntroImageURL;

        public ActOverview(string narrativeGoal, string introTitle, string introText, string introImageURL) {
            NarrativeGoal = narrativeGoal;
            IntroTitle = introTitle;
            IntroText = introText;
            IntroImageURL = introImageURL;
        }

        /// <summary>
        /// Returns a new instance with only the image URL replaced; this one stays unchanged
        /// because its fields are readonly.
        /// </summary>
        public ActOverview WithIntroImageURL(string introImageURL) {
            return new ActOverview(NarrativeGoal, IntroTitle, IntroText, introImageURL);
        }

    }
}
