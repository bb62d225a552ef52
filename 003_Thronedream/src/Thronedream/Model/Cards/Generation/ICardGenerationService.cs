using System.Collections.Immutable;
using Telmetra.Thronedream.Model.Cards.Generation.Synthesis;
using Telmetra.Thronedream.Model.Characters;
using Telmetra.Thronedream.Model.Threat;
using Telmetra.Utility;

namespace Telmetra.Thronedream.Model.Cards.Generation;

/// <summary>A service that manages the generation of the card set (or replacement card set).</summary>
internal interface ICardGenerationService
{
    /// <summary>Returns a generation task for the initial position and threat card.</summary>
    (Task<(Card Card, ImmutableArray<StoryCharacter> InitialCharacters)>, ImmutableRandom Random) GetGenerateInitialPositionTask(GameState state, ImmutableRandom random, bool allowCachedResponse);

    /// <summary>Returns a generation task for the initial planning cards.</summary>
    (Task<ImmutableArray<Card>>, ImmutableRandom random, CardTypeSequence sequence) GetGeneratePlanningCardsTask(GameState state, ImmutableRandom random, CardTypeSequence draftPlan, bool allowCachedResponse);
    
    /// <summary>Returns a generation task for a set of cards.</summary>
    (Task<ImmutableArray<Card>>, ImmutableRandom random, CardTypeSequence sequence) GetGenerateCardsTask(GameState state, ImmutableRandom random, CardTypeSequence sequence, int numCards, double minCardValue, double maxCardValue, bool allowCachedResponse);

    /// <summary>Generates a set of planning cards that approximate a starting card set but don't use enrichment.</summary>
    Task<ImmutableArray<Card>> GenerateDemoPlanningCards(GameState state, int count, bool allowCachedResponse);
    
    /// <summary>Returns a task for generating a threat card.</summary>
    (Task<ThreatCard>, ImmutableRandom random, CardTypeSequence sequence) GetGenerateThreatCardTask(GameState state, ImmutableRandom random, CardTypeSequence threatCardTypeSequence, bool allowCachedResponse);

    /// <summary>Fixes generated planning or threat cards by adding key fields, setting aside tangent goals, and correcting planning cards that would give away the ending.</summary>
    Card FixPlanningCard(GameState state, Card card);
}
