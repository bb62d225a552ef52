/*
 * Defines the display data for location effects. A view holds a list of elements, a tooltip and a
 * muted flag that defaults to false; a text element wraps a single string. Both are set once in
 * their constructors and cannot change afterwards.
 */
using System.Collections.Immutable;

namespace Telmetra.Thronedream.ViewModel.LocationEffects
{
    public class LocationEffectView
    {
        public readonly ImmutableArray<ILocationEffectElement> Elements;
        public readonly string Tooltip;
        public readonly bool IsMuted;

        public LocationEffectView(ImmutableArray<ILocationEffectElement> elements, string tooltip, bool isMuted = false)
        {
            Elements = elements;
            Tooltip = tooltip;
            IsMuted = isMuted;
        }
    }
    public class TextLocationEffectElement : ILocationEffectElement
    {
        public readonly string Text;

        public TextLocationEffectElement(string text)
        {
            Text = text;
        }
    }
}
