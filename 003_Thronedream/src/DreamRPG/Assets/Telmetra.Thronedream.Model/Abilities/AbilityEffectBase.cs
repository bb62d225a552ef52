/*
 * Base class for card ability effects. It stores the history text given at construction and lets
 * any ability trigger unless a subclass overrides CanTrigger. Exertion, cost, the trigger itself
 * and enrichment are left to subclasses. Subclasses call AddHistoryText from OnTrigger to log the
 * stored text through the context service, and the caller must keep the state that comes back.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Effects;
using Telmetra.Thronedream.Model.Enrichment;
using Microsoft.Extensions.DependencyInjection;

namespace Telmetra.Thronedream.Model.Abilities
{
    public abstract class AbilityEffectBase : EffectBase, IAbilityEffect
    {
        public abstract bool ExertsCard { get; }
        public string HistoryText { get; private set; }
        public abstract ResourceAmount Cost { get; }

        public AbilityEffectBase(double value, string historyText)
            : base(value)
        {
            HistoryText = historyText;
        }

        public virtual bool CanTrigger(GameState state, Card card, IServiceProvider serviceProvider)
            => true;

        public abstract GameState OnTrigger(GameState state, Card card, IServiceProvider serviceProvider);

        protected GameState AddHistoryText(GameState state, Card? card, IServiceProvider serviceProvider, string? internalText = null, params (string textToReplace, string replacement)[] placeholderSubstitutions)
        {
            IContextService contextService = serviceProvider.GetRequiredService<IContextService>();
            // A null card is sent as ID -1, so history entries with no card still get logged.
            state = contextService.AddHistoryText(state, HistoryText, internalText, card is null ? -1 : card.ID, placeholderSubstitutions);
            return state;
        }

        public abstract IEffectThatNeedsAdditionalEnrichment WithAdditionalEnrichment(string artifactContent);
    }
}
