/*
 * Base for UI pieces: it clones a UXML asset from Resources "Documents/" or creates an empty
 * element, and toggles visibility through the root's display style.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace Telmetra.Thronedream.View.Controls
{
    public class UIControl
    {
        public VisualElement Root { get; protected set; }

        public bool IsVisible => Root.style.display == DisplayStyle.Flex;

        public UIControl(string uxmlPath, string nameOfRoot = null)
        {
            var visualTreeAsset = Resources.Load<VisualTreeAsset>("Documents/" + uxmlPath);
            // When nameOfRoot is given, Root becomes that named descendant; userData then points
            // back to this control.
            Root = visualTreeAsset.CloneTree();

            if(nameOfRoot != null) {
                Root = Root.Q<VisualElement>(nameOfRoot);
            }

            Root.userData = this;
        }

        public UIControl()
        {
            Root = new VisualElement { userData = this };
        }

        public virtual void Show()
        {
            Root.style.display = DisplayStyle.Flex;
        }

        public virtual void Hide()
        {
            Root.style.display = DisplayStyle.None;
        }

        public void Remove()
        {
            Root.RemoveFromHierarchy();
        }
    }
}
