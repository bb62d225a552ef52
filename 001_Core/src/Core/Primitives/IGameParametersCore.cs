/*
 * Read-only integer game parameters supplied by implementers; the interface sets no ranges.
 */
namespace Telmetra.Thronedream.Core {
    public interface IGameParametersCore {

        int InitialResourceGenerationAmount { get; }

        int LocationDamageThresholdDivisor { get; }

        int InitialCharacterLoyalty { get; }
    }
}
