/*
 * Pairs a character ID with the trajectory planned for that character, as an immutable value.
 */
namespace Telmetra.Thronedream.Core.Operations {
    public class CharacterPlan {

        public readonly int CharacterID;

        public readonly CharacterTrajectory Trajectory;

        public CharacterPlan(int characterID, CharacterTrajectory trajectory) {
            CharacterID = characterID;
            Trajectory = trajectory;
        }

    }
}
