/*
 * Maps a change in a unit's damage into a view change with a flash flag, the unit's board position
 * and ID read from the old state, and whether damage increased.
 */
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Units;
using Telmetra.Thronedream.Model.Zones;
using Telmetra.Thronedream.ViewModel.StateChanges.Views;

namespace Telmetra.Thronedream.ViewModel.StateChanges.Mappers
{
    class UnitModifyDamageStateChangeMapper : StateChangeMapper<UnitModifyDamageStateChange>
    {
        private readonly ICardService CardService;

        public UnitModifyDamageStateChangeMapper(ICardService cardService)
        {
            CardService = cardService;
        }

        protected override IViewStateChange? MapStateChange(UnitModifyDamageStateChange change, StateChangeContext context)
        {
            var card = CardService.GetCard(context.OldState, change.CardID);

            // Flashing needs both conditions, so a damage change followed by a
            // CardRemovedFromPlayStateChange does not flash. DamageDelta > 0 marks an increase, so
            // a zero or negative delta is reported as a decrease.
            return new UnitModifyDamageViewStateChange(
                context.OldState.Step != Model.GameStep.GameEnded                                                                             // Don't flash at the end of the game
                && ( context.NextChange == null || !(context.NextChange is UnitModifyDamageStateChange) && !(context.NextChange is CardRemovedFromPlayStateChange) ),  // Don't flash if something is about to happen anyway
                card.BoardPosition, 
                change.CardID, 
                change.DamageDelta > 0
            );
        }
   }
}
