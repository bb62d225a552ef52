/*
 * A player action that names a target card, optionally chosen for a source card. The state-aware
 * ToString looks up both cards to show their names, and falls back to the raw IDs if anything
 * throws.
 */
using Microsoft.Extensions.DependencyInjection;
using Telmetra.Thronedream.Model.Cards;

namespace Telmetra.Thronedream.Model.Actions
{
    public class SelectTargetCardAction : IGameAction
    {
        public readonly int SourceCardID;
        public readonly int TargetCardID;

        public SelectTargetCardAction(int sourceCardID, int targetCardID)
        {
            SourceCardID = sourceCardID;
            TargetCardID = targetCardID;
        }

        public override string ToString()
            => $"SelectTargetCardAction: {SourceCardID} -> {TargetCardID}";

        public string ToString(GameState state, IServiceProvider serviceProvider)
        {
            try
            {
                ICardService cardService = serviceProvider.GetRequiredService<ICardService>();
                // A negative source ID means there is no source card, so the text names only the
                // target.
                Card? sourceCard = SourceCardID >= 0 ? cardService.GetCard(state, SourceCardID) : null;
                Card? targetCard = cardService.GetCard(state, TargetCardID);
                if (sourceCard is not null)
                    return $"Select Target Card: \"{targetCard.Name}\" (from \"{sourceCard.Name}\")";
                else
                    return $"Select Target Card: \"{targetCard.Name}\"";
            }
            catch
            {
                // If a lookup or name access throws, the ID-only text from the plain ToString is
                // returned instead.
                return ToString();
            }
        }
    }
}
