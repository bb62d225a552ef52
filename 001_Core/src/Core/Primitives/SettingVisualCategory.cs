/*
 * Its only member, AncientMedieval, is zero, so default values land on it.
 */
namespace Telmetra.Thronedream.Core {
    public enum SettingVisualCategory {
        AncientMedieval
    }
}
