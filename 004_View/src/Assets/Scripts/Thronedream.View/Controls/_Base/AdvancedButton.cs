/*
 * Button whose assigned text has icon tags like <gold> swapped for sprite tags.
 */
using UnityEngine.UIElements;

namespace Telmetra.Thronedream.View.Controls;

[UxmlElement]
internal partial class AdvancedButton : Button
{
    public override string text
    {
        get => base.text;
        set => base.text = AdvancedLabel.EmbeddedIconTextMapper.MapText(value);
    }
}
