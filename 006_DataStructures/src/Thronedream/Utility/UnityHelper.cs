using System.Threading.Tasks;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UIElements;

namespace Telmetra.Thronedream.Utility
{
    /// <summary>
    /// Helpers over the engine's types: colours as rich-text hex, tweens and particles as tasks, screen/raster
    /// coordinates, border colours and board quads.
    /// </summary>
    public static class UnityHelper
    {
        /// <summary>
        /// The colour as "#RRGGBBAA", for rich-text colour tags.
        /// </summary>
        public static string ToHexString(this Color color)
        {
            return "#" + ColorUtility.ToHtmlStringRGBA(color);
        }

        public static Task WaitForCompletionAsync(this Tween tween)
        {
            return tween.AsyncWaitForCompletion();
        }

        public static void SetBorderColor(this VisualElement visualElement, Color color)
        {
            visualElement.style.borderTopColor = color;
            visualElement.style.borderRightColor = color;
            visualElement.style.borderBottomColor = color;
            visualElement.style.borderLeftColor = color;
        }

        /// <summary>
        /// Whether the element (the one picked, null over no UI) lies inside the parent.
        /// </summary>
        public static bool IsChildOf(this VisualElement? element, VisualElement parent)
        {
            return element != null && parent.Contains(element);
        }

        /// <summary>
        /// From Unity's screen coordinates (origin bottom-left) to raster coordinates (origin top-left).
        /// </summary>
        public static Vector2 ToPhysicalRasterCoords(this Vector2 unityCoords)
        {
            return new Vector2(unityCoords.x, Screen.height - unityCoords.y);
        }

        public static Vector2 ToPhysicalRasterCoords(this Vector3 unityCoords)
        {
            return new Vector2(unityCoords.x, Screen.height - unityCoords.y);
        }

        /// <summary>
        /// From raster coordinates (origin top-left) to Unity's screen coordinates (origin bottom-left).
        /// </summary>
        public static Vector2 ToPhysicalUnityCoords(this Vector2 rasterCoords)
        {
            return new Vector2(rasterCoords.x, Screen.height - rasterCoords.y);
        }

        /// <summary>
        /// Plays the particle system and completes once it has no live particles left.
        /// </summary>
        public static async Task PlayUntilDeadAsync(this ParticleSystem particleSystem)
        {
            particleSystem.Play();

            while (particleSystem.IsAlive(true))
            {
                await Task.Yield();
            }
        }

        /// <summary>
        /// A quad lying on the XZ plane from min to max (x and z), facing up, textured from uvMin to uvMax.
        /// </summary>
        public static Mesh GenerateXZQuad(Vector2 min, Vector2 max, Vector2 uvMin, Vector2 uvMax)
        {
            var mesh = new Mesh
            {
                vertices = new[]
                {
                    new Vector3(min.x, 0f, min.y),
                    new Vector3(min.x, 0f, max.y),
                    new Vector3(max.x, 0f, max.y),
                    new Vector3(max.x, 0f, min.y),
                },
                uv = new[]
                {
                    new Vector2(uvMin.x, uvMin.y),
                    new Vector2(uvMin.x, uvMax.y),
                    new Vector2(uvMax.x, uvMax.y),
                    new Vector2(uvMax.x, uvMin.y),
                },
                triangles = new[] { 0, 1, 2, 0, 2, 3 },
            };

            mesh.RecalculateNormals();
            mesh.RecalculateBounds();

            return mesh;
        }
    }
}
