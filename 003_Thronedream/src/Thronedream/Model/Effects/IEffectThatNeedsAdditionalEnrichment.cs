/*
 * An effect that can produce another effect of the same kind from a string of artifact content.
 */
namespace Telmetra.Thronedream.Model.Effects;

public interface IEffectThatNeedsAdditionalEnrichment : IEffect
{
    IEffectThatNeedsAdditionalEnrichment WithAdditionalEnrichment(string artifactContent);
}
