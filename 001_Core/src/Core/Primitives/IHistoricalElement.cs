/*
 * Empty marker interface; it declares no members for implementers to provide.
 */
namespace Telmetra.Thronedream.Core {
    public interface IHistoricalElement {
    }
}
