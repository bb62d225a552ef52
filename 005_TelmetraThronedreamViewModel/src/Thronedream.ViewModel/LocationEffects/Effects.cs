/*
 * Holds the shared pieces for location effect views: an element type that wraps an icon path, and
 * the non-generic factory base that the factories derive from. The base keeps an optional service
 * provider for subclasses and offers helpers that assemble a view's element list.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using Telmetra.Thronedream.Model;
using Telmetra.Thronedream.Model.Cards;
using Telmetra.Thronedream.Model.Effects;

namespace Telmetra.Thronedream.ViewModel.LocationEffects
{
    public class IconLocationEffectElement : ILocationEffectElement
    {
        public readonly string IconPath;

        public IconLocationEffectElement(string iconPath)
        {
            IconPath = iconPath;
        }
    }
    abstract class LocationEffectFactory : ILocationEffectFactory
    {
        protected readonly IServiceProvider ServiceProvider;

        public abstract LocationEffectView CreateLocationEffect(GameState state, Card location,
            IReadOnlyList<(Card Card, IEffect Effect)> cardEffects);
        
        public LocationEffectFactory(IServiceProvider serviceProvider = null)
        {
            ServiceProvider = serviceProvider;
        }

        /// <summary>
        /// Text comes first, then icons in argument order; null or empty text is left out, so ("3",
        /// "a") yields [text 3, icon a] and (null, "a") yields [icon a].
        /// </summary>
        protected ImmutableArray<ILocationEffectElement> CreateTextAndIcons(string text, params string[] iconPaths)
        {
            var elements = new List<ILocationEffectElement>();
            if (!string.IsNullOrEmpty(text))
            {
                elements.Add(new TextLocationEffectElement(text));
            }
            foreach (var path in iconPaths)
            {
                elements.Add(new IconLocationEffectElement(path));
            }
            
            return elements.ToImmutableArray();
        }
        protected ImmutableArray<ILocationEffectElement> CreateIcons(params string[] iconPaths)
        {
            return CreateTextAndIcons(null, iconPaths);
        }
        
    }

    
}
