/*
 * Keeps one TextMeshPro material per effect index. Each is copied from the default font asset's
 * material on first request and reused after that. Its render queue is Transparent + 2 + index,
 * which matches the icon materials of that effect.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Telmetra.Thronedream.View.Board;

/// <summary>
/// A cache to avoid creating new materials for TextMeshPro 
/// </summary>
internal class LocationEffectMarkerTextMaterialCache : ILocationEffectMarkerTextMaterialCache
{

    private readonly Dictionary<int, Material> Materials = new Dictionary<int, Material>();
    public Material GetMaterial(int effectIndex)
    {
        if (!Materials.TryGetValue(effectIndex, out Material mat))
        {
            mat = new Material(TMP_Settings.defaultFontAsset.material)
            {
                renderQueue = (int)UnityEngine.Rendering.RenderQueue.Transparent + 2 + effectIndex
            };
            Materials.Add(effectIndex, mat);
        }

        return mat;
    }
}
