/*
 * Turns model exert and unexert changes into view changes by looking each card up in the
 * pre-change game state and branching on its card type. A single exerted card yields one view
 * change whose kind depends on that type. A batch of unexerted cards is sorted into four lists and
 * returned as one combined change. Any other change type returns null.
 */
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Cards.Effects;
using Telmetra.Thronedream.Model.StateChanges;
using Telmetra.Thronedream.ViewModel.State;
using Telmetra.Thronedream.ViewModel.StateChanges.Views;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;

namespace Telmetra.Thronedream.ViewModel.StateChanges.Mappers
{
    internal class CardExertedUnexertedStateChangesMapper : StateChangeMapper
    {
        readonly ICardService CardService;

        public CardExertedUnexertedStateChangesMapper(ICardService cardService)
        {
            CardService = cardService;

            // Both model change types are listed here because this class derives from the
            // non-generic base; MapStateChange below tests for each of them.
            HandledTypes = ImmutableArray.Create(typeof(CardExertedStateChange),
                                                 typeof(CardsUnexertedStateChange));
        }

        public override IViewStateChange MapStateChange(IStateChange change, StateChangeContext context)
        {
            if(change is CardExertedStateChange ce)
            {
                // The card is read from the old state, so its type, position and ID are as they
                // were before the change was applied.
                var card = CardService.GetCard(context.OldState, ce.CardID);
                
                switch (card.CardType)
                {
                    case Core.CardType.Location:
                        return new LocationBecomesExertedStateChange(card.BoardPosition);
                    case Core.CardType.LocalCondition:
                        return new ConditionBecomesExertedStateChange(card.BoardPosition);
                    case Core.CardType.GlobalCondition:
                        return new GlobalConditionBecomesExertedStateChange(card.ID);
                    // Character shares the default branch, so any card type not listed above is
                    // shown as a token.
                    case Core.CardType.Character:
                    default:
                        return new TokenBecomesExertedStateChange(
                            card.BoardPosition,
                            card.ID);
                }
            }
            else if(change is CardsUnexertedStateChange cu)
            {
                // Each card lands in exactly one list, and input order is kept within each list.
                // For example, IDs for a location, a character and another location give two
                // locations, one token, and no conditions or globals.
                var locations = new List<Core.BoardPos>();
                var conditions = new List<Core.BoardPos>();
                var globals = new List<int>();
                var tokens = new List<(Core.BoardPos position, int cardID)>();
                // An empty CardIDs list still returns a change, with all four lists empty.
                for(int i = 0; i < cu.CardIDs.Count; i++)
                {
                    var card = CardService.GetCard(context.OldState, cu.CardIDs[i]);

                    switch (card.CardType)
                    {
                        case Core.CardType.Location:
                            locations.Add(card.BoardPosition);
                            break;
                        case Core.CardType.LocalCondition:
                            conditions.Add(card.BoardPosition);
                            break;
                        case Core.CardType.GlobalCondition:
                            globals.Add(card.ID);
                            break;
                        case Core.CardType.Character:
                        default:
                            tokens.Add((card.BoardPosition, card.ID));
                            break;
                    }
                }

                return new CardsBecomeUnexertedViewStateChange(locations, conditions, globals, tokens);
            }
            else
            {
                // A change of any other type maps to null here.
                return null;
            }
        }
    }
}
