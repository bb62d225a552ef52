/*
 * Extends IEffectCore with a card ID, so callers can read the target card of any implementer
 * uniformly.
 */
namespace Telmetra.Thronedream.Core.Effects {
    public interface ISpecificCardEffectCore : IEffectCore {
        int SpecificCardID { get; }
    }
}
