/*
 * A screen the shell can show with arguments and hide, built on a UI Toolkit root element.
 */
using UnityEngine.UIElements;

namespace Telmetra.Thronedream.Main.Shell
{
    internal interface IShellControl
    {
        VisualElement Root { get; }

        void Show(object args);
        void Hide();
    }
}
