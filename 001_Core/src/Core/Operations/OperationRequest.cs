/*
 * Generic envelope pairing a SessionTurn with a request payload of any type T, both readonly.
 */
namespace Telmetra.Thronedream.Core.Operations {
    public class OperationRequest<T> {

        public readonly SessionTurn SessionTurn;
        public readonly T Request;

        public OperationRequest(SessionTurn sessionTurn, T request) {
            SessionTurn = sessionTurn;
            Request = request;
        }

    }
}
