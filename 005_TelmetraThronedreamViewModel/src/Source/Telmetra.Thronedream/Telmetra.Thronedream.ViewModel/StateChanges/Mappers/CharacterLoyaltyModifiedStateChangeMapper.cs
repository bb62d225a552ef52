/*
 * Maps a loyalty change on a character into a view change carrying a flash flag, the character ID,
 * its board position from the old state, and whether loyalty went up.
 */
using Telmetra.Thronedream.Model.Characters.Loyalty;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.StateChanges.Views;
using Telmetra.Thronedream.Model;

namespace Telmetra.Thronedream.ViewModel.StateChanges.Mappers
{
    class CharacterLoyaltyModifiedStateChangeMapper : StateChangeMapper<CharacterLoyaltyModifiedStateChange>
    {
        private readonly ICardService CardService;

        public CharacterLoyaltyModifiedStateChangeMapper(ICardService cardService)
        {
            CardService = cardService;
        }

        protected override IViewStateChange? MapStateChange(CharacterLoyaltyModifiedStateChange change, StateChangeContext context)
        {
            var card = CardService.GetCard(context.OldState, change.CharacterID);

            // Amount > 0 marks an increase, so an amount of zero is reported the same way as a
            // decrease.
            return new CharacterLoyaltyModifiedViewStateChange(
                context.OldState.Step != GameStep.GameEnded,  // Don't flash at the end of the game
                change.CharacterID,
                card.BoardPosition,
                change.Amount > 0
            );
        }
    }
}
