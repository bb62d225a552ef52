/*
 * Builds one board token: a game object with a visible, clickable quad, a hidden highlight child,
 * an idle particle child and a tooltip, all handed to a BoardTokenController. CreateToken runs the
 * setup helpers in a fixed order. Each helper adds components to the token object or creates a
 * child under it, and returns what the controller needs. Every token gets its own new Material
 * instances, built from the shared unlit shader, so changing one token's material leaves the
 * others unchanged. Nothing here positions or parents the token; the caller does that.
 */
using Telmetra.Thronedream.View.Mouse;
using Telmetra.Thronedream.View.Services;
using Telmetra.Thronedream.View.Tooltips;
using UnityEngine;

namespace Telmetra.Thronedream.View.Board
{
    /* IBoardTokenFactory */
    internal class BoardTokenFactory : IBoardTokenFactory
    {
        /// <summary>
        /// Not used by the factory itself; it is only passed through to each controller's
        /// Initialize.
        /// </summary>
        private readonly IBoardTextureCache BoardTextureCache;
        private readonly BoardViewParameters BoardViewParameters;
        private readonly Tooltips.Tooltips.CardTooltipControl CardTooltipControl;

        public BoardTokenFactory(
            IBoardTextureCache boardTextureCache,
            BoardViewParameters boardViewParameters,
            Tooltips.Tooltips.CardTooltipControl cardTooltipControl)
        {
            BoardTextureCache = boardTextureCache;
            BoardViewParameters = boardViewParameters;
            CardTooltipControl = cardTooltipControl;
        }

        /// <summary>
        /// The token starts at the world origin with no parent; callers such as BoardTokenStack
        /// must parent and place it.
        /// </summary>
        public BoardTokenController CreateToken()
        {
            var gameObject = new GameObject("Token");
            var controller = gameObject.AddComponent<BoardTokenController>();

            var imageMaterial = SetupTokenQuad(gameObject);
            var (highlightGO, highlightMaterial) = SetupTokenHighlight(gameObject);
            var particleSystem = SetupParticleSystem(gameObject);
            var tooltip = CardTooltipControl.AddTooltipTo(gameObject);

            controller.Initialize(
                BoardViewParameters,
                BoardTextureCache,
                imageMaterial,
                tooltip,
                highlightGO,
                highlightMaterial,
                particleSystem);

            return controller;
        }

        /// <summary>
        /// The same mesh feeds both the renderer and the MeshCollider, so mouse hits line up
        /// exactly with the visible quad.
        /// </summary>
        private Material SetupTokenQuad(GameObject gameObject)
        {
            var mesh = Utility.UnityHelper.GenerateXZQuad(
                Vector2.zero,
                BoardViewParameters.TokenSizeXZ,
                Vector2.zero,
                BoardViewParameters.TokenSizeXZ);

            var filter = gameObject.AddComponent<MeshFilter>();
            filter.mesh = mesh;

            var collider = gameObject.AddComponent<MeshCollider>();
            collider.sharedMesh = mesh;

            var material = new Material(BoardViewParameters.UnlitShader);
            // These properties and the keyword switch the unlit material to transparent alpha
            // blending (source alpha, one minus source alpha) with depth writes off, so
            // overlapping semi-transparent tokens blend rather than hide each other.
            material.SetFloat("_Surface", 1);
            material.SetFloat("_Blend", 0f);
            material.SetFloat("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
            material.SetFloat("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            material.SetFloat("_ZWrite", 0);
            material.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");

            var meshRenderer = gameObject.AddComponent<MeshRenderer>();
            meshRenderer.material = material;

            return material;
        }

        private (GameObject, Material) SetupTokenHighlight(GameObject gameObject)
        {
            var highlightGO = new GameObject("Highlight");
            highlightGO.transform.SetParent(gameObject.transform);
            // Offset 0.01 below the token so the highlight draws underneath it; it starts inactive
            // until the controller shows it.
            highlightGO.transform.localPosition = new Vector3(0f, -0.01f, 0f);
            highlightGO.transform.localScale = Vector3.one;
            highlightGO.SetActive(false);

            var mesh = Utility.UnityHelper.GenerateXZQuad(
                Vector2.zero,
                BoardViewParameters.TokenSizeXZ,
                Vector2.zero,
                Vector2.one);

            // The highlight gets no collider, so mouse events come only from the token quad
            // itself.
            var filter = highlightGO.AddComponent<MeshFilter>();
            filter.mesh = mesh;

            // Don't generate mesh collider for highlight

            var material = new Material(BoardViewParameters.UnlitShader);
            material.SetFloat("_Surface", 1);
            material.SetFloat("_Blend", 0f);
            material.SetFloat("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
            material.SetFloat("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            material.SetFloat("_ZWrite", 0);
            material.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
            material.mainTexture = Resources.Load<Texture2D>(BoardViewParameters.HighlightTextureResourcePath);

            var meshRenderer = highlightGO.AddComponent<MeshRenderer>();
            meshRenderer.material = material;

            return (highlightGO, material);
        }

        private ParticleSystem SetupParticleSystem(GameObject gameObject)
        {
            var particleGO = new GameObject("Particles");
            particleGO.transform.SetParent(gameObject.transform);
            particleGO.transform.localPosition = BoardViewParameters.TokenParticleSourceLocalPosition;

            var particleRenderer = particleGO.AddComponent<ParticleSystemRenderer>();
            // The shown offset of 100 gives render queue 3100, so particles draw after transparent
            // objects at lower queues, including the token quads.
            particleRenderer.material = Resources.Load<Material>(BoardViewParameters.ParticlesMaterialResourcePath);
            particleRenderer.material.renderQueue = 3000 + BoardViewParameters.RenderQueueOffsetForParticles;

            var particleSystem = particleGO.AddComponent<ParticleSystem>();
            // Stopping and clearing at once, with playOnAwake off, keeps the system silent until
            // the controller triggers it. Simulation speed reads the "AnimationSpeed" preference
            // (default 1) only here, so a later change to that preference does not affect tokens
            // already built.
            particleSystem.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = particleSystem.main;
            main.playOnAwake = false;
            main.simulationSpeed = PlayerPrefs.GetFloat("AnimationSpeed", 1f);

            return particleSystem;
        }
    }
}
