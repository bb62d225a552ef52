/*
 * Board cell view holding a location, the tokens on it and two highlight colours. The colours
 * change only through the With methods, which return a copy, so an existing CellView is never
 * altered after construction.
 */
using System.Collections.Immutable;
using UnityEngine;

namespace Telmetra.Thronedream.ViewModel.State
{
    public class CellView
    {
        public readonly LocationView Location;
        public readonly ImmutableList<CardView> Tokens;
        public Color LocationHighlightColor { get; private set; }
        public Color ConditionHighlightColor { get; private set; }

        public CellView(LocationView location, ImmutableList<CardView>? tokens, Color locationHighlightColor, Color conditionHighlightColor)
        {
            Location = location;
            // A null token list becomes the shared empty list, so Tokens is never null.
            Tokens = tokens ?? ImmutableList<CardView>.Empty;
            LocationHighlightColor = locationHighlightColor;
            ConditionHighlightColor = conditionHighlightColor;
        }

        private CellView(CellView cellView)
        {
            Location = cellView.Location;
            Tokens = cellView.Tokens;
            LocationHighlightColor = cellView.LocationHighlightColor;
            ConditionHighlightColor = cellView.ConditionHighlightColor;

        }

        public CellView WithLocationHighlightColor(Color color)
        {
            // When the colour already matches, this instance is returned without allocating.
            // Otherwise the private copy constructor duplicates the cell and the initializer
            // overwrites the one colour.
            if (LocationHighlightColor == color)
                return this;

            return new CellView(this) { LocationHighlightColor = color };
        }

        public CellView WithConditionHighlightColor(Color color)
        {
            if (ConditionHighlightColor == color)
                return this;

            return new CellView(this) { ConditionHighlightColor = color };
        }
    }
}
