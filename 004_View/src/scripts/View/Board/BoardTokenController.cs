/*
 * Displays one card token on a board cell and runs its visual effects. Initialize receives the
 * material, highlight object and particle system created elsewhere, and it must come before any
 * other call. UpdateToken then binds a CardView: it hides the object for null, or else sets the
 * texture, exerted tint, render order and tooltip. The tint and tween methods share the material's
 * _BaseColor, so the exerted tint, manual material colors and opacity fades overwrite one another.
 * The conical burst reconfigures the same particle system on every call before playing it.
 */
using System.Threading.Tasks;
using DG.Tweening;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Utility;
using Telmetra.Thronedream.View.Services;
using Telmetra.Thronedream.View.Tooltips.Tooltips;
using Telmetra.Thronedream.ViewModel.State;
using UnityEngine;

namespace Telmetra.Thronedream.View.Board
{
    internal class BoardTokenController : MonoBehaviour
    {
        private BoardViewParameters BoardViewParameters;
        private IBoardTextureCache BoardTextureCache;

        private Material Material;

        private CardTooltip Tooltip;

        private GameObject HighlightGameObject;
        private Material HighlightMaterial;

        private ParticleSystem ParticleSystem;

        private CardView TokenView;

        public void Initialize(BoardViewParameters boardViewParameters, IBoardTextureCache boardTextureCache, Material material, CardTooltip tooltip, GameObject highlightGameObject, Material highlightMaterial, ParticleSystem particleSystem)
        {
            BoardViewParameters = boardViewParameters;
            BoardTextureCache = boardTextureCache;
            Material = material;

            Tooltip = tooltip;

            HighlightGameObject = highlightGameObject;
            HighlightMaterial = highlightMaterial;

            ParticleSystem = particleSystem;
        }

        /// <summary>
        /// The stack index sets the draw order, so tokens higher in the stack draw over lower ones.
        /// </summary>
        public void UpdateToken(CardView tokenView, int tokenIdxInStack)
        {
            this.TokenView = tokenView;

            if (tokenView == null)
            {
                gameObject.name = "Token";
                gameObject.SetActive(false);
            }
            else
            {
                gameObject.name = "Token - " + tokenView.Name;
                gameObject.SetActive(true);

                Material.mainTexture = BoardTextureCache.GetCachedTokenTexture(tokenView);

                if (tokenView.IsExerted)
                {
                    Material.SetColor("_BaseColor", StyleConstants.ExertedCardBoardTint);
                }
                else
                {
                    Material.SetColor("_BaseColor", Color.white);
                }

                SetTokenIndexInStack(tokenIdxInStack);

                Tooltip.SetCard(tokenView);
            }
        }

        public void SetTokenIndexInStack(int tokenIdxInStack)
        {
            // 3000 is the start of Unity's transparent queue. Each stack index takes two slots, so
            // the highlight draws just under its own token. With an offset of 10, index 2 gives
            // highlight 3014 and token 3015, and index 3 gives 3016 and 3017.
            int renderQueue = 3000 + BoardViewParameters.RenderQueueOffsetForTokens + (tokenIdxInStack * 2);
            HighlightMaterial.renderQueue = renderQueue;
            Material.renderQueue = renderQueue + 1;
        }

        /// <summary>
        /// Color.clear means no highlight and hides the object; the previous highlight color stays
        /// on the material.
        /// </summary>
        public void SetHighlight(Color color)
        {
            if (color != Color.clear)
            {
                HighlightMaterial.color = color;
                HighlightGameObject.SetActive(true);
            }
            else
            {
                HighlightGameObject.SetActive(false);
            }
        }

        public void SetMaterialColor(Color color)
        {
            Material.SetColor("_BaseColor", color);
        }

        /// <summary>
        /// Restores the tint UpdateToken chose; it reads TokenView.IsExerted, so UpdateToken must
        /// have been given a non-null view first.
        /// </summary>
        public void ResetMaterialColor()
        {
            if (TokenView.IsExerted)
            {
                Material.SetColor("_BaseColor", StyleConstants.ExertedCardBoardTint);
            }
            else
            {
                Material.SetColor("_BaseColor", Color.white);
            }
        }

        /// <summary>
        /// Keeps the current RGB and fades only the alpha; the start value is applied at once, so
        /// the tween never begins from the old alpha.
        /// </summary>
        public Tween AnimateOpacity(float startOpacity, float endOpacity, float duration)
        {
            var color = Material.GetColor("_BaseColor");
            var startColor = new Color(color.r, color.g, color.b, startOpacity);
            var endColor = new Color(color.r, color.g, color.b, endOpacity);

            Material.SetColor("_BaseColor", startColor);
            return Material.DOColor(endColor, "_BaseColor", duration).SetEase(Ease.OutSine);
        }

        public Tween AnimateTintColor(Color startColor, Color targetColor, float duration)
        {
            Material.SetColor("_BaseColor", startColor);
            return Material.DOColor(targetColor, "_BaseColor", duration).SetEase(Ease.OutSine);
        }

        /// <summary>
        /// Fades the highlight in over 0.375 seconds and out over another 0.375, 0.75 seconds in
        /// total; afterwards the highlight object remains active at a clear color.
        /// </summary>
        public Tween AnimatePulseHighlight(Color color)
        {
            HighlightMaterial.color = Color.clear;
            HighlightGameObject.SetActive(true);

            var animSequence = DOTween.Sequence();
            animSequence.Join(HighlightMaterial.DOColor(color, "_BaseColor", 0.375f).SetEase(Ease.OutSine));
            animSequence.Append(HighlightMaterial.DOColor(Color.clear, "_BaseColor", 0.375f).SetEase(Ease.InSine));

            return animSequence;
        }

        /// <summary>
        /// Each call overwrites the particle modules, and arc is set only in the reversed branch,
        /// so that value carries over into later normal bursts. Emitting 80 per second for 0.25
        /// seconds yields about 20 particles, each living 0.5 seconds.
        /// </summary>
        public async Task AnimateConicalParticleBurstAsync(Color color, bool isReversed)
        {
            var mainModule = ParticleSystem.main;
            mainModule.duration = 0.25f;
            mainModule.loop = false;
            mainModule.startSize = 0.1f;
            mainModule.startLifetime = 0.5f;
            mainModule.startColor = color;

            var shapeModule = ParticleSystem.shape;
            shapeModule.enabled = true;

            var velocityModule = ParticleSystem.velocityOverLifetime;

            var colorOverLifetimeModule = ParticleSystem.colorOverLifetime;
            colorOverLifetimeModule.enabled = true;

            // In reversed mode, particles start on the surface of a 0.1 sphere half a unit up.
            // Their negative speed moves them toward its centre, gravity pulls them down, and they
            // fade in over the first fifth of their life.
            if (isReversed)
            {
                mainModule.startSpeed = -0.2f;
                mainModule.gravityModifier = 0.25f;

                shapeModule.shapeType = ParticleSystemShapeType.Sphere;
                shapeModule.radius = 0.1f;
                shapeModule.arc = 360f;
                shapeModule.radiusThickness = 0f;
                shapeModule.position = new Vector3(0f, 0.5f, 0f);

                velocityModule.enabled = false;

                var colorGradient = new Gradient();
                colorGradient.SetKeys(
                    new GradientColorKey[] { new GradientColorKey(color, 0.0f), new GradientColorKey(color, 1.0f) },
                    new GradientAlphaKey[] { new GradientAlphaKey(0.0f, 0.0f), new GradientAlphaKey(1.0f, 0.2f), new GradientAlphaKey(1.0f, 1.0f) });
                colorOverLifetimeModule.color = colorGradient;
            }

            else // Normal
            {
                // In normal mode, particles start near the origin and rise at 0.5 with up to 0.1
                // of sideways drift, then fade out in the last tenth of their life.
                mainModule.startSpeed = 0.0f;
                mainModule.gravityModifier = 0.015f;

                shapeModule.shapeType = ParticleSystemShapeType.Sphere;
                shapeModule.radius = 0.01f;
                shapeModule.radiusThickness = 0.01f;
                shapeModule.position = Vector3.zero;

                velocityModule.enabled = true;
                velocityModule.x = new ParticleSystem.MinMaxCurve(-0.1f, 0.1f);
                velocityModule.y = new ParticleSystem.MinMaxCurve(0.5f, 0.5f);
                velocityModule.z = new ParticleSystem.MinMaxCurve(-0.1f, 0.1f);

                var colorGradient = new Gradient();

                colorGradient.SetKeys(
                    new GradientColorKey[] { new GradientColorKey(color, 0.0f), new GradientColorKey(color, 1.0f) },
                    new GradientAlphaKey[] { new GradientAlphaKey(1.0f, 0.0f), new GradientAlphaKey(1.0f, 0.9f), new GradientAlphaKey(0.0f, 1.0f) });
                colorOverLifetimeModule.color = colorGradient;
            }

            var emissionModule = ParticleSystem.emission;
            emissionModule.enabled = true;
            emissionModule.rateOverTime = 80;

            await UnityHelper.PlayUntilDeadAsync(ParticleSystem);
        }
    }
}
