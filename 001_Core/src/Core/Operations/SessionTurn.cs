/*
 * Identifies a point in a session by its string ID and turn number, both readonly.
 */
namespace Telmetra.Thronedream.Core.Operations {
    public class SessionTurn {

        public readonly string SessionID;
        public readonly int NumTurn;

        public SessionTurn(string sessionID, int numTurn) {
            SessionID = sessionID;
            NumTurn = numTurn;
        }

    }
}
