namespace Telmetra.Thronedream.Core {
    // No code names a level: the values only come and go as numbers in the server's JSON.
    public enum AlternateElementsLevel {
    }
}
