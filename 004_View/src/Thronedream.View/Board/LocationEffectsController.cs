/*
 * Lays out one marker per location effect in a single row that must fit a fixed width.
 * UpdateEffects chooses an element width, gets each marker's start offset from GetPositions, and
 * then reuses or creates markers. It scales each marker by the element width and lets the marker
 * rebuild its own elements. A marker's width is its element count times the base width, because
 * the marker places elements one unit apart before scaling. Markers beyond the effect count are
 * deactivated.
 */
using Telmetra.Thronedream.View.Services;
using Telmetra.Thronedream.View.Tooltips.Tooltips;
using Telmetra.Thronedream.ViewModel.LocationEffects;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Telmetra.Thronedream.View.Board;

/// <summary>
/// Manages the placement Location Effect marker(s).
/// </summary>
internal class LocationEffectsController : MonoBehaviour
{
    private readonly List<LocationEffectMarkerController> Markers = new List<LocationEffectMarkerController>();
    private BoardViewParameters BoardViewParameters;
    private IImageCache ImageCache;
    private TextTooltipControl TextTooltipControl;
    private ILocationEffectMarkerTextMaterialCache LocationEffectMarkerTextMaterialCache;

    public static LocationEffectsController Create(BoardViewParameters boardViewParameters, IImageCache imageCache, TextTooltipControl textTooltipControl, ILocationEffectMarkerTextMaterialCache locationEffectMarkerTextMaterialCache)
    {
        LocationEffectsController controller = new GameObject("Effects").AddComponent<LocationEffectsController>();
        controller.BoardViewParameters = boardViewParameters;
        controller.ImageCache = imageCache;
        controller.TextTooltipControl = textTooltipControl;
        controller.LocationEffectMarkerTextMaterialCache = locationEffectMarkerTextMaterialCache;

        return controller;
    }

    public void UpdateEffects(IReadOnlyList<LocationEffectView> effects)
    {
        // After the shift is applied, the row spans x = -0.85 to 0.85.
        float baseWidth = 0.2f;
        float spacing = 0.1f;
        float allowedWidth = 1.7f;
        float shift = -0.85f;
        // Only element widths are summed, not spacing. At 0.2 each, 8 elements total 1.6 and stay
        // full size, while 9 total 1.8, pass 1.71 and shrink to 0.15 (1.35).
        if (effects.Sum(e => e.Elements.Length * baseWidth) > allowedWidth + 0.01f) // Mathematical error is a thing.
        {
            // Make icons smaller so that everything fits
            baseWidth = 0.15f;
            spacing = 0.075f;
        }

        // Icon quads span local z 0 to baseWidth once scaled, so subtracting half the width
        // centres the row on z = -0.666. At width 0.2 this gives -0.766.
        float z = -0.666f - (baseWidth * 0.5f);
        // For example, an effect with 3 elements at base 0.2 is 0.6 wide.
        List<float> widths = effects.Select(e => e.Elements.Length * baseWidth).ToList();
        List<float> positions = GetPositions(
            widths: widths,
            spacing: spacing,
            availableSpace: allowedWidth
        );
        for (int i = 0; i < effects.Count; i++)
        {
            // New markers are parented here so their localPosition is relative to this object.
            if (Markers.Count <= i)
            {
                LocationEffectMarkerController newMarkerPlacer = LocationEffectMarkerController.Create(BoardViewParameters, ImageCache, TextTooltipControl, LocationEffectMarkerTextMaterialCache);
                newMarkerPlacer.transform.SetParent(transform);
                Markers.Add(newMarkerPlacer);
            }
            else
            {
                Markers[i].gameObject.SetActive(true);
            }

            // Scaling X and Z by baseWidth shrinks each one-unit element cell to baseWidth.
            Markers[i].transform.localScale = new Vector3(baseWidth, 1, baseWidth);
            Markers[i].UpdateMarker(effects[i], i);
            // Offsets from GetPositions start at 0, so adding -0.85 moves them onto the centred
            // row. The y of 0.01 lifts markers just above the parent's plane.
            Markers[i].transform.localPosition = new Vector3(positions[i] + shift, 0.01f, z);
        }
        for (int i = effects.Count; i < Markers.Count; i++)
        {
            Markers[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Calculates the start position (offset) of each element, such that they are spaced evenly and centered within <paramref name="availableSpace"/>
    /// </summary>
    public List<float> GetPositions(IReadOnlyList<float> widths, float spacing, float availableSpace)
    {
        // Null or empty input returns an empty list.
        if (widths == null || widths.Count == 0)
        {
            return new List<float>();
        }

        float totalWidth = widths.Sum();
        float totalMinimumSpacing = spacing * (widths.Count - 1);
        float totalMinimumGap = totalWidth + totalMinimumSpacing;

        // For widths [0.4, 0.4] with spacing 0.1 in 1.7: the row needs 0.9, the offset is 0.4, and
        // positions are 0.4 and 0.9. A single element always takes this branch, even one wider
        // than the space, which gives a negative offset.
        if (totalMinimumGap <= availableSpace || widths.Count == 1)
        {
            // Simple case: Elements fit with minimum spacing
            float offset = (availableSpace - totalMinimumGap) / 2f; // Center them
            List<float> positions = new List<float>();

            float currentPosition = offset;
            for (int i = 0; i < widths.Count; i++)
            {
                positions.Add(currentPosition);
                currentPosition += widths[i] + spacing;
            }
            return positions;
        }
        else if (totalWidth <= availableSpace)
        {
            // Evenly distribute the remaining space as spacing
            float newSpacing = (availableSpace - totalWidth) / (widths.Count - 1);
            List<float> positions = new List<float>();

            float currentPosition = 0f;
            foreach (float width in widths)
            {
                positions.Add(currentPosition);
                currentPosition += width + newSpacing;
            }
            return positions;
        }
        else
        {
            // Evenly distribute the middle items within available space
            List<float> positions = new List<float> { 0f }; // First item at the start
            // The item sizes alone overflow, so middle offsets are compressed by factor and items
            // overlap. Widths [0.6, 0.6, 0.6] in 1.7 give a factor of 1.2/1.1 and positions 0,
            // 0.55, 1.1.
            float availableSpaceForEvenDistribution = totalWidth - widths[widths.Count - 1];
            float factor = availableSpaceForEvenDistribution / (availableSpace - widths[widths.Count - 1]);
            float currentPosition = widths[0];
            for (int i = 1; i < widths.Count - 1; i++)
            {
                positions.Add(currentPosition / factor);
                currentPosition += widths[i];
            }
            positions.Add(availableSpace - widths[widths.Count - 1]); // Last item at the end
            return positions;
        }
    }
}
