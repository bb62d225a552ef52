/*
 * Runs the start-of-turn countdown over the cards in play as a resumable game step.
 * ProcessEffectCountdowns starts from state.StepIteration. When a card carries an InNTurnsEffect
 * or an IncrementingProbabilityEffect, it handles that effect, stores the step and the index to
 * resume from, and returns false. Initial unit immobility is handled inline without pausing. Only
 * after the whole list is walked does it reset the iteration to zero and report completion.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Cards.Effects;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Enrichment;
using Telmetra.Thronedream.Model.Units.Effects;
using Telmetra.Thronedream.Model.Zones;
using Telmetra.Utility;
using System;
using System.Collections.Immutable;

namespace Telmetra.Thronedream.Model.StartTurn
{
    internal class StartTurnService : IStartTurnService
    {
        private readonly IServiceProvider ServiceProvider;
        private readonly IZoneService ZoneService;
        private readonly IEffectService EffectService;
        private readonly IContextService ContextService;
        private readonly ICardService CardService;

        public StartTurnService(IServiceProvider serviceProvider, IZoneService zoneService, IEffectService effectService, IContextService contextService, ICardService cardService)
        {
            this.ServiceProvider = serviceProvider;
            this.ZoneService = zoneService;
            this.EffectService = effectService;
            this.ContextService = contextService;
            this.CardService = cardService;
        }

        /// <summary>
        /// Returns false after each paused effect, so the returned state must be passed back in
        /// until true comes back, or later cards are never processed.
        /// </summary>
        public (bool complete, GameState state) ProcessEffectCountdowns(GameState state)
        {
            ImmutableArray<Card> cards = this.ZoneService.GetCardsInPlay(state);
            // The in-play list is re-read on every call and the loop resumes at the saved index,
            // so earlier cards are not revisited in this pass.
            for (int i = state.StepIteration; i < cards.Length; i++)
            {
                Card card = cards[i];

                // A card with a turn countdown ticks it and pauses here, so that card's other
                // countdown checks below are skipped.
                InNTurnsEffect inNTurnsEffect = this.EffectService.GetEffect<InNTurnsEffect>(state, card);
                if (inNTurnsEffect != null)
                {
                    (state, card) = inNTurnsEffect.Tick(state, card, this.ServiceProvider);

                    // The resume index stays at i when the tick moved the card out of play, and
                    // moves past it otherwise.
                    state = state.WithStep(GameStep.EffectsCountdown).WithStepIteration(i + (card.Zone == CardZone.OutOfPlay ? 0 : 1));
                    return (false, state);
                }

                IncrementingProbabilityEffect incrementingProbabilityEffect = this.EffectService.GetEffect<IncrementingProbabilityEffect>(state, card);
                if (incrementingProbabilityEffect != null)
                {
                    // The roll comes from an immutable random, so state.Random stays as it was
                    // until the new generator is stored at the end of this branch.
                    ImmutableRandom newRandom = state.Random.NextDouble(out double rolledProbability);
                    // The test is strict. Example: a probability of 0.3 fires on a roll of 0.25
                    // but not on a roll of 0.3.
                    if (rolledProbability < incrementingProbabilityEffect.Probability)
                    {
                        bool logText = false;
                        // History text is logged unless every trigger effect can predict its
                        // targets and predicts either no cards or only this card. One effect that
                        // cannot predict, or that predicts another card or several cards, turns
                        // logging on.
                        foreach (IOnPlayEffect onPlayEffect in incrementingProbabilityEffect.OnTriggerEffects)
                        {
                            if (onPlayEffect is IPredictAffectedCardsOnPlay predictAffectedCardsOnPlay)
                            {
                                ImmutableArray<Card> affectedCards = predictAffectedCardsOnPlay.PredictAffectedCardsOnPlay(state, card, this.ServiceProvider);
                                // A prediction of nothing, or of just the source card itself, does
                                // not warrant a history line.
                                if (affectedCards.Length <= 1 && (affectedCards.Length != 1 || affectedCards[0] != card))
                                {
                                    continue;
                                }
                                else
                                {
                                    logText = true;
                                    break;
                                }
                            }
                            else
                            {
                                logText = true;
                                break;
                            }
                        }

                        if (logText)
                        {
                            state = this.ContextService.AddHistoryText(state, incrementingProbabilityEffect.HistoryText, null, card.ID);
                        }

                        // Trigger effects run in order, and GetUpdated refreshes the card from
                        // each result so the next effect sees the changes.
                        foreach (IOnPlayEffect onPlayEffect in incrementingProbabilityEffect.OnTriggerEffects)
                        {
                            (state, card) = this.CardService.GetUpdated(onPlayEffect.OnPlay(state, card, this.ServiceProvider), card);
                        }

                        // A fired effect is removed, so later runs of this step no longer find it
                        // on the card.
                        card = this.EffectService.RemoveEffect(card, incrementingProbabilityEffect);
                        state = this.CardService.Update(state, card);
                    }
                    else
                    {
                        // A miss raises the probability and keeps the effect, instead of removing
                        // it.
                        IncrementingProbabilityEffect updatedEffect = incrementingProbabilityEffect.WithIncrementedProbability();

                        card = this.EffectService.ReplaceEffect(card, incrementingProbabilityEffect, updatedEffect);
                        state = this.CardService.Update(state, card);

                        // The int cast truncates. Example: 0.35 becomes 35, and 0.999 becomes 99.
                        EffectProbabilityIncreasedStateChange stateChange = new EffectProbabilityIncreasedStateChange(state, card.ID, (int)(updatedEffect.Probability * 100));
                        state = state.AddStateChange(stateChange);
                    }

                    // The generator advanced by the roll is saved whether or not the effect fired,
                    // and the resume index follows the same out-of-play rule as above.
                    state = state.WithRandom(newRandom).WithStep(GameStep.EffectsCountdown).WithStepIteration(i + (card.Zone == CardZone.OutOfPlay ? 0 : 1));
                    return (false, state);
                }

                // Immobility counts down without pausing the step, so the loop goes on to later
                // cards in the same call.
                UnitInitiallyImmobileEffect unitInitiallyImmobileEffect = this.EffectService.GetEffect<UnitInitiallyImmobileEffect>(state, card);
                if (unitInitiallyImmobileEffect != null)
                {
                    // On its last turn the effect is removed with no state change; otherwise it
                    // loses one turn and the remaining count is recorded.
                    if (unitInitiallyImmobileEffect.NumTurns == 1)
                    {
                        card = this.EffectService.RemoveEffect(card, unitInitiallyImmobileEffect);
                    }
                    else
                    {
                        UnitInitiallyImmobileEffect updatedEffect = unitInitiallyImmobileEffect.WithOneLessTurn();

                        card = this.EffectService.ReplaceEffect(card, unitInitiallyImmobileEffect, updatedEffect);
                        state = this.CardService.Update(state, card);

                        InNTurnsEffectTickedStateChange stateChange = new InNTurnsEffectTickedStateChange(state, card.ID, updatedEffect.NumTurns);
                        state = state.AddStateChange(stateChange);
                    }

                    state = this.CardService.Update(state, card);
                }
            }

            // Resets the iteration so that a later run of this step starts from the first card.
            state = state.WithStepIteration(0);
            return (true, state);
        }
    }
}
