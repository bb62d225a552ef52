/*
 * A player action that records a card, the index of one of its abilities in the list GetAbilities
 * returns, and an optional board position. The state-aware ToString rebuilds that list from the
 * given state to find the ability's name, so the index is read against that state. It falls back
 * to raw numbers if any step throws.
 */
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Abilities;
using Telmetra.Thronedream.Model.Cards;

namespace Telmetra.Thronedream.Model.Actions
{
    public class UseAbilityAction : IGameAction
    {
        public readonly int CardID;
        public readonly int AbilityIdx;
        public readonly BoardPos? BoardPosition;

        public UseAbilityAction(int cardID, int abilityIdx, BoardPos? boardPosition)
        {
            CardID = cardID;
            AbilityIdx = abilityIdx;
            BoardPosition = boardPosition;
        }

        public override string ToString()
            => $"UseAbilityAction: {CardID} {AbilityIdx} {BoardPosition}";

        public string ToString(GameState state, IServiceProvider serviceProvider)
        {
            try
            {
                ICardService cardService = serviceProvider.GetRequiredService<ICardService>();
                IAbilityService abilityService = serviceProvider.GetRequiredService<IAbilityService>();
                Card sourceCard = cardService.GetCard(state, CardID);
                var availableAbilities = abilityService.GetAbilities(state, sourceCard);
                // An index outside the rebuilt list throws, and the catch below then returns the
                // plain text.
                var ability = availableAbilities[AbilityIdx];
                // Both null and BoardPos.Undefined mean no position, so no "at" part is added.
                if (BoardPosition == null || BoardPosition == BoardPos.Undefined)
                    return $"Use Ability \"{sourceCard.Name}\":\"{ability.Name}\"";
                else
                    return $"Use Ability \"{sourceCard.Name}\":\"{ability.Name}\" at {BoardPosition}";
            }
            catch
            {
                return ToString();
            }
        }
    }
}
