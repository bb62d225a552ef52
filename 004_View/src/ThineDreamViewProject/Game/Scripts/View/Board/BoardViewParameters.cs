using UnityEngine;
using UnityEngine.Rendering;

namespace Telmetra.Thronedream.View.Board
{
    /// <summary>
    /// Fixed layout and asset settings for the board. The token footprint is TokenSizeXZ times
    /// TokenLocalScale: 1 x 0.75 scaled by 0.84 gives 0.84 x 0.63. The location area spans x -0.84
    /// to 0.84 and z -0.26 to 0.87. GetTokenPos fits the first and last token to the edges of these
    /// areas.
    /// </summary>
    internal class BoardViewParameters
    {
        // ===================================
        // Shared
        // ===================================

        // Unlit shader that supports transparency. This is the default shader.
        public Shader UnlitShader { get; } =
            Resources.Load<Material>("Board/MaterialWithUnlitShader").shader;
        /// <summary>
        /// Both shaders are loaded in the initializers. A missing material resource makes .shader
        /// throw a NullReferenceException when this class is constructed.
        /// </summary>
        public Shader ParticlesUnlitShader { get; } =
            Resources.Load<Material>("Board/MaterialWithParticlesUnlitShader").shader;

        // ===================================
        // Tokens
        // ===================================

        // How far apart each card in a stack is from its neighbor vertically. This is a fairly insignificant
        // amount, to avoid z-fighting between the cards.
        public float YSpacingBetweenLayers { get; } = 0.01f;

        // Default size of a card token in XZ plane. 
        public Vector2 TokenSizeXZ { get; } = new (1f, 0.75f);

        // Overall scale of a token. If we adjust this, the XZ area will shrink proportionally.
        public Vector3 TokenLocalScale { get; } = new (0.84f, 1f, 0.84f);

        // Rect showing where the token stack should be positioned when on a location.
        public Rect TokenStackAreaXZ { get; } = new(-0.84f, -0.26f, 1.68f, 1.13f);

        // Rect showing where the token stack should be positioned when in a start/under/over card cell.
        public Rect TokenStackAreaXZInEmptyCell { get; } = new(-0.84f, -0.84f, 1.68f, 1.68f);

        // Where we should place the source of token particles for an animation.
        public Vector3 TokenParticleSourceLocalPosition { get; } = new(0.174f, 0, 0.122f);

        // Where we should place the source of cell particles for an animation. (Top-left corner of an empty cell token stack)
        public Vector3 CellParticleSourceLocalPosition { get; } = new(-0.815f, 0, -0.385f);

        // A slight overhang for the cell highlight
        public Vector3 CellHighlightLocalScale { get; } = new(1.05f, 1f, 1.05f);

        // Texture for cell highlights
        public string HighlightTextureResourcePath { get; } = "Board/board_highlight";

        // Material for custom particle system
        public string ParticlesMaterialResourcePath { get; } = "Board/default_particle";

        // Render queue for all tokens should be 3000 (transparent) + this offset.
        public int RenderQueueOffsetForTokens { get; } = 3;

        // Render queue for all token particles should be 3000 (transparent) + this offset.
        public int RenderQueueOffsetForParticles { get; } = 100;

        // Max number of cards that should be in a cell. 
        // This is used to compute token position in animations (for tokens that no longer exist in the view model).
        public int MaxExpectedTokensInStack { get; } = 20;

    }
}
