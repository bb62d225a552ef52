/*
 * An action that picks a drafted card by its index in the draft list and may give it a new name; a
 * null or empty NewName keeps the current name.
 */
using System;

namespace Telmetra.Thronedream.Model.Actions
{
    public class PickCardAction : IGameAction
    {
        public readonly int DraftedCardIdx;
        public readonly string NewName;

        public PickCardAction(int draftedCardIdx, string newName)
        {
            this.DraftedCardIdx = draftedCardIdx;
            this.NewName = newName;
        }

        public override string ToString()
        {
            return $"{nameof(PickCardAction)}: {this.DraftedCardIdx}, {(string.IsNullOrEmpty(this.NewName) ? "(Keep Name)" : this.NewName)}";
        }

        public string ToString(GameState state, IServiceProvider serviceProvider)
        {
            try
            {
                var card = state.DraftedCards[this.DraftedCardIdx];
                // A rename adds an arrow and the new name after the card's current name, as in
                // Pick Card (2) "Old" -> "New"; without a rename the label ends after the current
                // name.
                return $"Pick Card ({this.DraftedCardIdx}) \"{card.Name}\"{(string.IsNullOrEmpty(this.NewName) ? "" : $" -> \"{this.NewName}\"")}";
            }
            catch
            {
                // An out-of-range index or any other failure falls back to the index-only label.
                return this.ToString();
            }
        }
    }
}
