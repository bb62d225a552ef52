/*
 * Generic envelope pairing an available credit count with a result value of type T, both readonly.
 */
namespace Telmetra.Thronedream.Core.Operations {
    public class OperationResponse<T> {

        public readonly int AvailableCredits;
        public readonly T Value;

        public OperationResponse(int availableCredits, T value) {
            AvailableCredits = availableCredits;
            Value = value;
        }

    }
}
