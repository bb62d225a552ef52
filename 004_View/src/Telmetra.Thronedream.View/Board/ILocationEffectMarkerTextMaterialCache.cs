/*
 * Returns the Material for a location effect marker's text, looked up by effect index.
 */
using UnityEngine;

namespace Telmetra.Thronedream.View.Board
{
    public interface ILocationEffectMarkerTextMaterialCache
    {
        Material GetMaterial(int effectIndex);
    }
}
