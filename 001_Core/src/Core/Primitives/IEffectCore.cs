/*
 * Empty marker interface; implementing it adds no members to provide.
 */
namespace Telmetra.Thronedream.Core {
    public interface IEffectCore {
    }
}
