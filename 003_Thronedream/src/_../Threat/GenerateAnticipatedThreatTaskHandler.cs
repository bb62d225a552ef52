/*
 * Runs threat card generation as an async task stored on the game state. StartTask builds a
 * reduced copy of the state and applies the start-of-turn threat increase to it. It then requests
 * the generation task and stores on the real state the advanced random, the advanced card type
 * sequence, the copy and the task. RestartTask rebuilds the task from the stored copy and
 * ExecuteTaskAsync awaits it, so both need StartTask to have run first. ExecuteTaskAsync then
 * records threat stats, clears the task fields, counts resource-costing effects, prunes invalid
 * effects from global conditions, and starts casting the card if the threat service allows it.
 */
using System.Threading.Tasks;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Cards.Effects;
using Telmetra.Thronedream.Model.Cards.Generation;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Zones;

namespace Telmetra.Thronedream.Model.Threat
{
    /// <summary>
    /// Generates a threat card and sets it as a field on the game state.
    /// </summary>
    internal class GenerateAnticipatedThreatTaskHandler : IGenerateAnticipatedThreatTaskHandler, IGenerativeAsyncTaskHandler
    {
        private readonly ICardService CardService;
        private readonly IEffectService EffectService;
        private readonly ICardGenerationService CardGenerationService;
        private readonly IThreatService ThreatService;
        /// <summary>
        /// These stats receive the negated threat values when the task completes.
        /// </summary>
        private readonly ThreatService.ThreatValueStat ThreatValueStat;
        private readonly ThreatService.ThreatValueAdditionalForActStat ThreatValueAdditionalForActStat;
    
        public GenerateAnticipatedThreatTaskHandler(
            ICardService cardService, 
            IEffectService effectService,
            ICardGenerationService cardGenerationService,
            IThreatService threatService,
            ThreatService.ThreatValueStat threatValueStat,
            ThreatService.ThreatValueAdditionalForActStat threatValueAdditionalForActStat)
        {
            CardService = cardService;
            EffectService = effectService;
            CardGenerationService = cardGenerationService;
            ThreatService = threatService;
            ThreatValueStat = threatValueStat;
            ThreatValueAdditionalForActStat = threatValueAdditionalForActStat;
        }
    
        public GameState StartTask(GameState state)
        {
            // Generation works on this reduced copy. The returned state keeps its own threat value
            // and takes only the random, the sequence and the task from the result.
            GameState enrichmentState = state.MinifyForEnrichmentTasks();
            // The threat card depends on the current threat value.
            enrichmentState = ThreatService.StartOfTurnThreatValueIncrease(enrichmentState);
    
            // The last argument is true here, while RestartTask passes its allowCachedResponse
            // flag in the same slot.
            var (task, random, threatCardTypeSequence) = CardGenerationService.GetGenerateThreatCardTask(enrichmentState, enrichmentState.Random, enrichmentState.ThreatCardTypeSequence, true);
            
            return state
                .WithRandom(random)
                .WithThreatCardTypeSequence(threatCardTypeSequence)
                .WithGenerateThreatCardTaskState(enrichmentState)
                .WithGenerateThreatCardTask(task);
        }
    
        public GameState RestartTask(GameState state, bool allowCachedResponse)
        {
            // Restarting from the stored copy rebuilds the request from the same inputs as the
            // first run.
            GameState taskState = state.GenerateThreatCardTaskState;
            // Make sure the task state is inheriting the current ID.
            taskState = taskState.WithSessionID(state.SessionID);
    
            // The random and sequence results are dropped because StartTask already wrote the
            // advanced values to the state.
            var (task, _, _) = CardGenerationService.GetGenerateThreatCardTask(taskState, taskState.Random, taskState.ThreatCardTypeSequence, allowCachedResponse);
    
            return state
                .WithGenerateThreatCardTask(task);
        }
    
        public async Task<GameState> ExecuteTaskAsync(GameState state)
        {
            ThreatCard threatCard = await state.GenerateThreatCardTask;
            ThreatValueStat.SetValue(-state.ThreatValue);
            ThreatValueAdditionalForActStat.SetValue(-state.ThreatValueAdditionalForAct);
            // Clears the task and its state copy from the state once the card has been obtained.
            state = state
                .WithGenerateThreatCardTaskState(null)
                .WithGenerateThreatCardTask(null);
    
            var resourceCostingEffects = EffectService.GetEffects<PayToRemoveFromPlayEffect>(state, threatCard.Card, false);
            if (resourceCostingEffects.Length > 0)
            {
                // Adds one to the running total for the dominant resource of each
                // PayToRemoveFromPlay cost. Two such effects with the same dominant resource add 2
                // to it.
                ResourceAmount newResources = state.NumResourceCostingEffectsInAllThreats;
                for (int i = 0; i < resourceCostingEffects.Length; i++)
                    newResources += new ResourceAmount(resourceCostingEffects[i].Cost.DominantResource, 1);
                state = state.WithNumResourceCostingEffectsInAllThreats(newResources);
            }
    
            if (threatCard.Card.CardType == CardType.GlobalCondition)
            {
                // Don't allow the card if it's no longer possible to cast.
                var effects = threatCard.Card.Effects;
                for (int i = 0; i < effects.Length; i++)
                {
                    // Make sure things like relics that are the subject of a curse are still on the game board.
                    if (effects[i] is ISpecificCardThreatEffect e)
                    {
                        var relevantCard = CardService.GetCard(state, e.SpecificCardID);
                        if (!e.IsEffectStillValid(state, relevantCard ))
                        {
                            // Remove the effect.
                            effects = effects.RemoveAt(i);
                            // RemoveAt shifts later effects down, so the index steps back to
                            // examine the effect that moved into slot i.
                            i--;
                        }
                    }
                }
                // When every effect was removed, the card is dropped and the state is returned
                // without casting. The resource count updated above is kept.
                if (effects.Length == 0)
                    return state;
                // effects is a separate immutable array, so a length that differs from the card's
                // own Effects shows that something was removed.
                if (effects.Length != threatCard.Card.Effects.Length)
                {
                    Card newCard = threatCard.Card.WithEffects(effects);
                    threatCard = threatCard.WithCard(newCard);
                }
            }
    
            // Only the updated state is kept from the casting call, and the second result is
            // ignored.
            if (ThreatService.CanPlayThreatCard(state, threatCard))
                (state, _) = ThreatService.StartCastingThreatCard(state, threatCard);
    
            return state;
        }
    }
}
