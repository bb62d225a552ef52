/*
 * Three resource kinds; Gold is zero and so the default value.
 */
namespace Telmetra.Thronedream.Core {
    public enum Resource {
        Gold,
        Supplies,
        Influence
    }
}
