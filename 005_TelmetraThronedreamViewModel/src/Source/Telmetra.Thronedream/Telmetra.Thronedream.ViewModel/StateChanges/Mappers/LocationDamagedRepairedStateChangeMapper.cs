/*
 * Maps both location pillaging and location repair into one LocationModifyDamageViewStateChange
 * whose last argument is true for pillaging and false for repair. Unlike the typed mappers, it
 * derives from the non-generic base. It lists its two handled types in HandledTypes and checks the
 * concrete type itself.
 */
using Telmetra.Thronedream.Model;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Locations;
using Telmetra.Thronedream.Model.StateChanges;
using Telmetra.Thronedream.Model.Units;
using Telmetra.Thronedream.Model.Zones;
using System.Collections.Immutable;
using Telmetra.Thronedream.Model.Characters.Loyalty;
using Telmetra.Thronedream.StateChanges.Views;
using Telmetra.Thronedream.ViewModel.StateChanges.Views;

namespace Telmetra.Thronedream.ViewModel.StateChanges.Mappers
{
    class LocationDamagedRepairedStateChangeMapper : StateChangeMapper
    {
        public LocationDamagedRepairedStateChangeMapper() : base()
        {
            HandledTypes = ImmutableArray.Create(typeof(LocationPillagedStateChange), typeof(LocationRepairedStateChange));
        }

        /// <summary>
        /// Any change that is neither type returns null. The game-ended check reads
        /// PostChangeState, while the other mappers here read context.OldState.
        /// </summary>
        public override IViewStateChange? MapStateChange(IStateChange change, StateChangeContext context)
        {
            // If it's over, never flash
            bool flash = change.PostChangeState.Step != GameStep.GameEnded;

            if(change is LocationPillagedStateChange pillaged)
            {
                return new LocationModifyDamageViewStateChange(flash, pillaged.BoardPosition, true);
            }
            else if (change is LocationRepairedStateChange repaired)
            {
                return new LocationModifyDamageViewStateChange(flash, repaired.BoardPosition, false);
            }

            return null;
        }
    }
}
