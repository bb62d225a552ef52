/*
 * Drives one board cell in the Unity scene: it shows or hides the cell, textures a location card
 * and an optional condition card, switches which colliders and tooltips are live, and sets the two
 * highlight overlays. Initialize must run first, because it caches the renderer materials, wires
 * mouse handlers on the three colliders and creates the token stack whose card events are
 * forwarded outward. UpdateCell applies a whole CellView; the highlight setters build a changed
 * CellView and pass it back through UpdateCell. The animation methods tween materials, the
 * transform or the particle system with DOTween and return Tasks that finish when the tweens do,
 * while token work is handed to the stack.
 */
using DG.Tweening;
using Telmetra.Thronedream.Utility;
using Telmetra.Thronedream.View.Mouse;
using Telmetra.Thronedream.View.Services;
using Telmetra.Thronedream.View.Tooltips.Tooltips;
using Telmetra.Thronedream.ViewModel.State;
using System;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace Telmetra.Thronedream.View.Board
{
	internal class BoardCellController : MonoBehaviour
	{
		/// <summary>
		/// Last state applied by UpdateCell; null means the cell object is inactive, and the mouse
		/// handlers read it when an event fires, not when they are wired.
		/// </summary>
		public CellView CellView { get; private set; }
		/// <summary>
		/// Card events carry the card under the pointer: the location card for the full and left
		/// colliders, the condition card for the right one. The token stack's card events are also
		/// raised through them, while the cell events fire only for a cell with no location.
		/// </summary>
		public event Action<CardView> OnCardMouseEnter;
		public event Action<CardView> OnCardMouseExit;
		public event Action<CardView> OnCardMouseDown;
		public event Action OnCellMouseEnter;
		public event Action OnCellMouseExit;
		public event Action OnCellMouseDown;

		private IBoardTokenFactory BoardTokenFactory;
		private BoardViewParameters BoardViewParameters;
		private IViewParameters ViewParameters;
		private IBoardTextureCache BoardTextureCache;
		private LocationEffectsController LocationEffectsController;

		private MeshRenderer MeshRenderer;
		private MeshCollider FullCollider;
		private MeshCollider LeftCollider;
		private MeshCollider RightCollider;
		private MeshRenderer RightMeshRenderer;

		private CardTooltip FullTooltip;
		private CardTooltip LeftTooltip;
		private CardTooltip RightTooltip;

		private ParticleSystem ParticleSystem;
		/// <summary>
		/// Renderer.material returns a per-renderer instance, so tints and textures set here change
		/// only this cell; caching it keeps later calls on that same instance.
		/// </summary>
		private Material Material;
		/// <summary>
		/// Overlay material for the condition half, switched on only when that half needs a tint
		/// different from the main material's.
		/// </summary>
		private Material RightMaterial;

		private GameObject LeftHighlightGameObject;
		private Material LeftHighlightMaterial;
		private GameObject RightHighlightGameObject;
		private Material RightHighlightMaterial;

		/// <summary>
		/// Created in Initialize; handles every token on this cell, including their highlights,
		/// tints and animations.
		/// </summary>
		private IBoardTokenStack TokenStack;

		public void Initialize(IBoardTokenFactory boardTokenFactory,
			BoardViewParameters boardViewParameters,
			IViewParameters viewParameters,
			IBoardTextureCache boardTextureCache,
			IMouseHandlerService mouseHandlerService,
			LocationEffectsController locationEffectsController,
			MeshRenderer meshRenderer,
			MeshCollider fullCollider,
			MeshCollider leftCollider,
			MeshCollider rightCollider,
			MeshRenderer rightMeshRenderer,
			MeshRenderer leftHighlightRenderer,
			MeshRenderer rightHighlightRenderer,
			CardTooltip fullTooltip,
			CardTooltip leftTooltip,
			CardTooltip rightTooltip,
			ParticleSystem particleSystem)
		{
			BoardTokenFactory = boardTokenFactory;
			BoardViewParameters = boardViewParameters;
			ViewParameters = viewParameters;
			BoardTextureCache = boardTextureCache;
			MeshRenderer = meshRenderer;
			FullCollider = fullCollider;
			LeftCollider = leftCollider;
			RightCollider = rightCollider;
			RightMeshRenderer = rightMeshRenderer;
			FullTooltip = fullTooltip;
			LeftTooltip = leftTooltip;
			RightTooltip = rightTooltip;
			LocationEffectsController = locationEffectsController;
			ParticleSystem = particleSystem;

			Material = MeshRenderer.material;
			RightMaterial = RightMeshRenderer.material;

			LeftHighlightGameObject = leftHighlightRenderer.gameObject;
			LeftHighlightMaterial = leftHighlightRenderer.material;
			RightHighlightGameObject = rightHighlightRenderer.gameObject;
			RightHighlightMaterial = rightHighlightRenderer.material;

			InitializeMouseEvents(mouseHandlerService);

			// The stack gets this cell's gameObject and the same mouse service, so token hovering
			// goes through the same handler mechanism as the cell colliders.
			TokenStack = new BoardTokenStack(ViewParameters, BoardViewParameters, BoardTokenFactory, mouseHandlerService, gameObject);
			// Re-raising the stack's events through this controller's own events lets listeners
			// subscribe once per cell for both location and token cards.
			TokenStack.OnCardMouseEnter += c => OnCardMouseEnter?.Invoke(c);
			TokenStack.OnCardMouseExit += c => OnCardMouseExit?.Invoke(c);
			TokenStack.OnCardMouseDown += c => OnCardMouseDown?.Invoke(c);
		}

		/// <summary>
		/// Full and left colliders report Location.CardView, the right collider reports
		/// Location.ConditionView; with no location any collider raises the cell events, and with a
		/// null CellView nothing is raised.
		/// </summary>
		private void InitializeMouseEvents(IMouseHandlerService mouseHandlerService)
		{
			var fullHandler = mouseHandlerService.AddMouseHandler(FullCollider.gameObject);
			fullHandler.OnMouseEnter += () =>
			{
				if (CellView != null)
				{
					if (CellView.Location != null)
					{
						OnCardMouseEnter?.Invoke(CellView.Location.CardView);
					}
					else
					{
						OnCellMouseEnter?.Invoke();
					}
				}
			};
			fullHandler.OnMouseExit += () =>
			{
				if (CellView != null)
				{
					if (CellView.Location != null)
					{
						OnCardMouseExit?.Invoke(CellView.Location.CardView);
					}
					else
					{
						OnCellMouseExit?.Invoke();
					}
				}
			};
			fullHandler.OnMouseDown += () =>
			{
				if (CellView != null)
				{
					if (CellView.Location != null)
					{
						OnCardMouseDown?.Invoke(CellView.Location.CardView);
					}
					else
					{
						OnCellMouseDown?.Invoke();
					}
				}
			};

			var leftHandler = mouseHandlerService.AddMouseHandler(LeftCollider.gameObject);
			leftHandler.OnMouseEnter += () =>
			{
				if (CellView != null)
				{
					if (CellView.Location != null)
					{
						OnCardMouseEnter?.Invoke(CellView.Location.CardView);
					}
					else
					{
						OnCellMouseEnter?.Invoke();
					}
				}
			};
			leftHandler.OnMouseExit += () =>
			{
				if (CellView != null)
				{
					if (CellView.Location != null)
					{
						OnCardMouseExit?.Invoke(CellView.Location.CardView);
					}
					else
					{
						OnCellMouseExit?.Invoke();
					}
				}
			};
			leftHandler.OnMouseDown += () =>
			{
				if (CellView != null)
				{
					if (CellView.Location != null)
					{
						OnCardMouseDown?.Invoke(CellView.Location.CardView);
					}
					else
					{
						OnCellMouseDown?.Invoke();
					}
				}
			};

			// The right half reports the condition card rather than the location card.
			var rightHandler = mouseHandlerService.AddMouseHandler(RightCollider.gameObject);
			rightHandler.OnMouseEnter += () =>
			{
				if (CellView != null)
				{
					if (CellView.Location != null)
					{
						OnCardMouseEnter?.Invoke(CellView.Location.ConditionView);
					}
					else
					{
						OnCellMouseEnter?.Invoke();
					}
				}
			};
			rightHandler.OnMouseExit += () =>
			{
				if (CellView != null)
				{
					if (CellView.Location != null)
					{
						OnCardMouseExit?.Invoke(CellView.Location.ConditionView);
					}
					else
					{
						OnCellMouseExit?.Invoke();
					}
				}
			};
			rightHandler.OnMouseDown += () =>
			{
				if (CellView != null)
				{
					if (CellView.Location != null)
					{
						OnCardMouseDown?.Invoke(CellView.Location.ConditionView);
					}
					else
					{
						OnCellMouseDown?.Invoke();
					}
				}
			};
		}

		/// <summary>
		/// Three layouts follow from the view: no location (both card renderers off, no tooltips,
		/// effects hidden), a location alone (full collider and tooltip), or a location with a
		/// condition (split colliders and tooltips). A null view only deactivates the object,
		/// leaving all other state as it was.
		/// </summary>
		public void UpdateCell(CellView cellView)
		{
			CellView = cellView;

			if (cellView == null)
			{
				gameObject.SetActive(false);
			}
			else
			{
				gameObject.SetActive(true);

				// Cell Graphic
				if (cellView.Location == null)
				{
					MeshRenderer.enabled = false;
					// An empty cell accepts the mouse only while it has a non-clear location
					// highlight, so it can be picked while highlighted.
					FullCollider.gameObject.SetActive(cellView.LocationHighlightColor != Color.clear);
					RightMeshRenderer.enabled = false;
					LeftCollider.gameObject.SetActive(false);
					RightCollider.gameObject.SetActive(false);
					FullTooltip.SetCard(null);
					LeftTooltip.SetCard(null);
					RightTooltip.SetCard(null);
					LocationEffectsController.gameObject.SetActive(false);
				}
				else
				{
					MeshRenderer.enabled = true;
					// The main texture comes from the cache for the card and condition pair, the
					// same call later used for the right overlay.
					Material.mainTexture = BoardTextureCache.GetCachedCellTexture(cellView.Location.CardView, cellView.Location.ConditionView);
					if (cellView.Location.ConditionView == null)
					{
						FullCollider.gameObject.SetActive(true);
						LeftCollider.gameObject.SetActive(false);
						RightCollider.gameObject.SetActive(false);
						FullTooltip.SetCard(cellView.Location.CardView);
						RightMeshRenderer.enabled = false;
						LeftTooltip.SetCard(null);
						RightTooltip.SetCard(null);
						if (cellView.Location.CardView.IsExerted)
						{
							Material.SetColor("_BaseColor", StyleConstants.ExertedCardBoardTint);
						}
						else
						{
							Material.SetColor("_BaseColor", Color.white);
						}
					}
					else
					{
						FullCollider.gameObject.SetActive(false);
						LeftCollider.gameObject.SetActive(true);
						RightCollider.gameObject.SetActive(true);
						FullTooltip.SetCard(null);
						LeftTooltip.SetCard(cellView.Location.CardView);
						RightTooltip.SetCard(cellView.Location.ConditionView);
						// The main material follows the location card's exerted state; the overlay
						// is shown only when the condition's state differs. Example: card exerted,
						// condition not, gives a tinted main material and a white overlay; when
						// both states match the overlay stays off.
						if (cellView.Location.CardView.IsExerted)
						{
							Material.SetColor("_BaseColor", StyleConstants.ExertedCardBoardTint);
							if (cellView.Location.ConditionView.IsExerted)
							{
								RightMeshRenderer.enabled = false;
							}
							else
							{
								RightMeshRenderer.enabled = true;
								RightMaterial.mainTexture = BoardTextureCache.GetCachedCellTexture(CellView.Location.CardView, CellView.Location.ConditionView);
								RightMaterial.SetColor("_BaseColor", Color.white);
							}
						}
						else
						{
							Material.SetColor("_BaseColor", Color.white);
							if (cellView.Location.ConditionView.IsExerted)
							{
								RightMeshRenderer.enabled = true;
								RightMaterial.mainTexture = BoardTextureCache.GetCachedCellTexture(CellView.Location.CardView, CellView.Location.ConditionView);
								RightMaterial.SetColor("_BaseColor", StyleConstants.ExertedCardBoardTint);
							}
							else
							{
								RightMeshRenderer.enabled = false;
							}
						}

					}

					// Effects are refreshed on every update that has a location, after the card
					// graphic is set.
					LocationEffectsController.gameObject.SetActive(true);
					LocationEffectsController.UpdateEffects(cellView.Location.Effects);
				}

				// Cell Tokens
				TokenStack.UpdateStack(cellView.Location != null, cellView.Tokens);

				// Highlights
				if (cellView.Location != null && cellView.Location.ConditionView == null)
				{
					// With a single card both highlight halves use the location colour; otherwise,
					// with no location or with a condition, the left half follows the location
					// colour and the right half the condition colour.
					if(cellView.LocationHighlightColor == Color.clear)
					{
						LeftHighlightGameObject.SetActive(false);
						RightHighlightGameObject.SetActive(false);
					}
					else
					{
						LeftHighlightMaterial.color = cellView.LocationHighlightColor;
						LeftHighlightGameObject.SetActive(true);
						RightHighlightMaterial.color = cellView.LocationHighlightColor;
						RightHighlightGameObject.SetActive(true);
					}
				}
				else
				{
					if(cellView.LocationHighlightColor == Color.clear)
					{
						LeftHighlightGameObject.SetActive(false);
					}
					else
					{
						LeftHighlightMaterial.color = cellView.LocationHighlightColor;
						LeftHighlightGameObject.SetActive(true);
					}
					if(cellView.ConditionHighlightColor == Color.clear)
					{
						RightHighlightGameObject.SetActive(false);
					}
					else
					{
						RightHighlightMaterial.color = cellView.ConditionHighlightColor;
						RightHighlightGameObject.SetActive(true);
					}
				}
			}
		}

		/// <summary>
		/// Sets both highlight colours. With no current view, a view with a null location is built,
		/// so UpdateCell activates the cell; a clear colour then leaves it active but with no
		/// renderer or collider on.
		/// </summary>
		public void UpdateCellHighlight(Color color)
		{
			var cellView = CellView;
			if (cellView == null)
			{
				cellView = new(null, default, color, color);
			}
			else
			{
				cellView = cellView
					.WithLocationHighlightColor(color)
					.WithConditionHighlightColor(color);
			}
			UpdateCell(cellView);
		}

		/// <summary>
		/// Changes only the location colour; a new view built here gets a clear condition colour.
		/// </summary>
		public void UpdateLocationHighlight(Color color)
		{
			var cellView = CellView;
			if (cellView == null)
			{
				cellView = new(null, default, color, Color.clear);
			}
			else
			{
				cellView = cellView.WithLocationHighlightColor(color);
			}
			UpdateCell(cellView);
		}

		/// <summary>
		/// Needs CellView and its Location set, since both are dereferenced. With no condition the
		/// right overlay is also switched on with this colour, so both halves carry the tint.
		/// </summary>
		public void UpdateLocationMaterialColor(Color color)
		{
			if(CellView.Location.ConditionView == null)
			{
				RightMeshRenderer.enabled = true;
				RightMaterial.mainTexture = BoardTextureCache.GetCachedCellTexture(CellView.Location.CardView, CellView.Location.ConditionView);
				RightMaterial.SetColor("_BaseColor", color);
			}

			Material.SetColor("_BaseColor", color);
		}

		/// <summary>
		/// Changes only the condition colour; a new view built here gets a clear location colour.
		/// </summary>
		public void UpdateConditionHighlight(Color color)
		{
			var cellView = CellView;
			if (cellView == null)
			{
				cellView = new(null, default, Color.clear, color);
			}
			else
			{
				cellView = cellView.WithConditionHighlightColor(color);
			}
			UpdateCell(cellView);
		}

		/// <summary>
		/// Has no effect when there is no condition, but still needs CellView and its Location to
		/// be non-null.
		/// </summary>
		public void UpdateConditionMaterialColor(Color color)
		{
			if (CellView.Location.ConditionView != null)
			{
				RightMeshRenderer.enabled = true;
				RightMaterial.mainTexture = BoardTextureCache.GetCachedCellTexture(CellView.Location.CardView, CellView.Location.ConditionView);
				RightMaterial.SetColor("_BaseColor", color);
			}
		}

		/// <summary>
		/// Puts back the exert-based tints that UpdateCell would choose, without reassigning
		/// textures. Token tints are cleared even when the cell has no view.
		/// </summary>
		public void ResetMaterialColors()
		{
			if (CellView != null && CellView.Location != null)
			{
				if (CellView.Location.ConditionView == null)
				{
					if (CellView.Location.CardView.IsExerted)
					{
						Material.SetColor("_BaseColor", StyleConstants.ExertedCardBoardTint);
					}
					else
					{
						Material.SetColor("_BaseColor", Color.white);
					}
				}
				else
				{
					if (CellView.Location.CardView.IsExerted)
					{
						Material.SetColor("_BaseColor", StyleConstants.ExertedCardBoardTint);
						if (CellView.Location.ConditionView.IsExerted)
						{
							RightMeshRenderer.enabled = false;
						}
						else
						{
							RightMaterial.SetColor("_BaseColor", Color.white);
						}
					}
					else
					{
						Material.SetColor("_BaseColor", Color.white);
						if (CellView.Location.ConditionView.IsExerted)
						{
							RightMaterial.SetColor("_BaseColor", StyleConstants.ExertedCardBoardTint);
						}
						else
						{
							RightMeshRenderer.enabled = false;
						}
					}
				}
			}

			TokenStack.ClearMaterialColors();
		}

		public void UpdateCellTokenHighlight(int cardID, Color color)
		{
			TokenStack.UpdateTokenHighlight(cardID, color);
		}

		public void UpdateCellTokenMaterialColor(int cardID, Color color)
		{
			TokenStack.UpdateTokenMaterialColor(cardID, color);
		}

		/// <summary>
		/// UpdateCell is re-run only when a highlight colour is actually set, which avoids
		/// rebuilding an unhighlighted cell; token highlights are cleared whenever a view exists.
		/// </summary>
		public void ClearCellHighlights()
		{
			if (CellView != null)
			{
				if (CellView.LocationHighlightColor != Color.clear || CellView.ConditionHighlightColor != Color.clear)
				{
					UpdateCellHighlight(Color.clear);
				}

				TokenStack.ClearHighlights();
			}
		}

		public Rect GetTokenXZQuad(int cardID)
		{
			return TokenStack.GetTokenXZQuad(cardID);
		}

		/// <summary>
		/// The stack returns a tween, and this method awaits its completion.
		/// </summary>
		public async Task AnimateTokenHavingLeftAsync(int tokenIdx, float duration)
		{
			await TokenStack.AnimateTokenHavingLeft(tokenIdx, duration).WaitForCompletionAsync();
		}

		public async Task AnimateLastTokenMovingHereAsync(Vector3 cellOffset, bool srcHasLocation, int srcNumTokens, int srcTokenIdx, bool isPlayerToken)
		{
			await TokenStack.AnimateLastTokenMovingHereAsync(cellOffset, srcHasLocation, srcNumTokens, srcTokenIdx, isPlayerToken);
		}

		public async Task AnimateLastTokenBeingPlayedHereAsync(bool isPlayerToken)
		{
			await TokenStack.AnimateLastTokenBeingPlayedHereAsync(isPlayerToken);
		}

		/// <summary>
		/// Needs a location card to be shown: with From(), the cell starts raised by the configured
		/// height and drops to its current local position. For example, a height of 0.5 at y 0 runs
		/// from 0.5 down to 0, while the alpha fades from 0 to 1 over the same time.
		/// </summary>
		public async Task AnimateLocationBeingPlayedAsync()
		{
			var sequence = DOTween.Sequence();
			
			// Render queue 3100 draws this material after queue values below it during the fade;
			// it is set to 3001 once the sequence ends.
			Material.renderQueue = 3100;

			LocationEffectsController.gameObject.SetActive(false);

			float yOffset = ViewParameters.Animation_TokenBeingPlayed_Height;
			var targetPosition = transform.localPosition + new Vector3(0, yOffset, 0);
			float timeToPlay = ViewParameters.Animation_PlayerTokenBeingPlayed_Duration;
			sequence.Join(transform
				.DOLocalMove(targetPosition, timeToPlay)
				.From()
				.SetEase(Ease.InOutSine));

			Material.SetColor("_BaseColor", new Color(1, 1, 1, 0));
			sequence.Join(Material
				.DOColor(new Color(1, 1, 1, 1), "_BaseColor", timeToPlay)
				.SetEase(Ease.OutSine));

			await sequence.WaitForCompletionAsync();

			Material.renderQueue = 3001;

			LocationEffectsController.gameObject.SetActive(true);
		}

		/// <summary>
		/// Fades the new condition in on the right overlay, using newConditionView with the current
		/// location card. Afterwards the overlay and right collider are switched off, so the
		/// lasting display depends on a later UpdateCell.
		/// </summary>
		public async Task AnimateConditionBeingPlayedAsync(CardView newConditionView)
		{
			RightMeshRenderer.enabled = true;
			RightCollider.gameObject.SetActive(true);

			var timeToPlay = ViewParameters.Animation_PlayerTokenBeingPlayed_Duration;
			RightMaterial.mainTexture = BoardTextureCache.GetCachedCellTexture(CellView.Location.CardView, newConditionView);
			RightMaterial.SetColor("_BaseColor", new Color(1, 1, 1, 0));
			await RightMaterial
				.DOColor(new Color(1, 1, 1, 1), "_BaseColor", timeToPlay)
				.SetEase(Ease.OutSine)
				.WaitForCompletionAsync();

			RightMeshRenderer.enabled = false;
			RightCollider.gameObject.SetActive(false);
		}

		/// <summary>
		/// The overlay is first set to the condition's own tint so the condition half keeps its
		/// state while the main material tweens from white to the exerted tint.
		/// </summary>
		public async Task AnimateLocationBeingExertedAsync()
		{
			if (CellView.Location.ConditionView != null)
			{
				RightMeshRenderer.enabled = true;
				RightMaterial.mainTexture = BoardTextureCache.GetCachedCellTexture(CellView.Location.CardView, CellView.Location.ConditionView);
				if (CellView.Location.ConditionView.IsExerted)
				{
					RightMaterial.SetColor("_BaseColor", StyleConstants.ExertedCardBoardTint);
				}
				else
				{
					RightMaterial.SetColor("_BaseColor", Color.white);
				}
			}

			Material.SetColor("_BaseColor", Color.white);
			await Material
				.DOColor(StyleConstants.ExertedCardBoardTint, "_BaseColor", ViewParameters.Animation_BecomeExerted_Duration)
				.SetEase(Ease.OutSine)
				.WaitForCompletionAsync();
		}

		/// <summary>
		/// Requires a condition; only the overlay tweens, from white to the exerted tint.
		/// </summary>
		public async Task AnimateConditionBeingExertedAsync()
		{
			RightMeshRenderer.enabled = true;
			RightMaterial.mainTexture = BoardTextureCache.GetCachedCellTexture(CellView.Location.CardView, CellView.Location.ConditionView);
			RightMaterial.SetColor("_BaseColor", Color.white);
			await RightMaterial
				.DOColor(StyleConstants.ExertedCardBoardTint, "_BaseColor", ViewParameters.Animation_BecomeExerted_Duration)
				.SetEase(Ease.OutSine)
				.WaitForCompletionAsync();
		}

		/// <summary>
		/// Mirror of the exert animation: the overlay keeps the condition's tint while the main
		/// material tweens from the exerted tint back to white.
		/// </summary>
		public async Task AnimateLocationBeingUnexertedAsync()
		{
			if (CellView.Location.ConditionView != null)
			{
				RightMeshRenderer.enabled = true;
				RightMaterial.mainTexture = BoardTextureCache.GetCachedCellTexture(CellView.Location.CardView, CellView.Location.ConditionView);
				if (CellView.Location.ConditionView.IsExerted)
				{
					RightMaterial.SetColor("_BaseColor", StyleConstants.ExertedCardBoardTint);
				}
				else
				{
					RightMaterial.SetColor("_BaseColor", Color.white);
				}
			}

			Material.SetColor("_BaseColor", StyleConstants.ExertedCardBoardTint);
			await Material
				.DOColor(Color.white, "_BaseColor", ViewParameters.Animation_BecomeUnExerted_Duration)
				.SetEase(Ease.OutSine)
				.WaitForCompletionAsync();
		}

		/// <summary>
		/// Requires a condition; the overlay tweens from the exerted tint back to white.
		/// </summary>
		public async Task AnimateConditionBeingUnexertedAsync()
		{
			RightMeshRenderer.enabled = true;
			RightMaterial.mainTexture = BoardTextureCache.GetCachedCellTexture(CellView.Location.CardView, CellView.Location.ConditionView);
			RightMaterial.SetColor("_BaseColor", StyleConstants.ExertedCardBoardTint);
			await RightMaterial
				.DOColor(Color.white, "_BaseColor", ViewParameters.Animation_BecomeUnExerted_Duration)
				.SetEase(Ease.OutSine)
				.WaitForCompletionAsync();
		}

		public async Task AnimateTokenBeingRemovedAsync(int tokenIdx)
		{
			await TokenStack.AnimateTokenBeingRemovedAsync(tokenIdx);
		}

		public async Task AnimateTokenTintColorAsync(int cardID, Color startColor, Color endColor, float duration)
		{
			await TokenStack.AnimateTokenTintColorAsync(cardID, startColor, endColor, duration);
		}

		public async Task AnimateTokenPulseHighlightAsync(int cardID, Color color)
		{
			await TokenStack.AnimateTokenPulseHighlightAsync(cardID, color);
		}

		public async Task AnimateTokenConicalParticleBurstAsync(int cardID, Color color, bool isReversed)
		{
			await TokenStack.AnimateTokenConicalParticleBurstAsync(cardID, color, isReversed);
		}

		/// <summary>
		/// Both halves fade in from clear over 0.375 s, then Append starts the fade back to clear
		/// for another 0.375 s, 0.75 s in all. The highlight objects are left active with a clear
		/// colour.
		/// </summary>
		public async Task AnimatePulseHighlightAsync(Color color)
		{
			LeftHighlightMaterial.color = Color.clear;
			LeftHighlightGameObject.SetActive(true);
			RightHighlightMaterial.color = Color.clear;
			RightHighlightGameObject.SetActive(true);
			var sequence = DOTween.Sequence();
			sequence.Join(LeftHighlightMaterial.DOColor(color, "_BaseColor", 0.375f).SetEase(Ease.OutSine));
			sequence.Join(RightHighlightMaterial.DOColor(color, "_BaseColor", 0.375f).SetEase(Ease.OutSine));
			sequence.Append(LeftHighlightMaterial.DOColor(Color.clear, "_BaseColor", 0.375f).SetEase(Ease.InSine));
			sequence.Join(RightHighlightMaterial.DOColor(Color.clear, "_BaseColor", 0.375f).SetEase(Ease.InSine));
			await sequence.WaitForCompletionAsync();
		}

		/// <summary>
		/// Configures the cell's particle system for one short burst, then awaits
		/// PlayUntilDeadAsync. The module structs returned by the ParticleSystem properties write
		/// straight through to the system, so they need no reassignment.
		/// </summary>
		public async Task AnimateConicalParticleBurstAsync(Color color, bool isReversed)
		{
			var main = ParticleSystem.main;
			main.duration = 0.25f;
			main.loop = false;
			main.startSize = 0.1f;
			main.startLifetime = 0.5f;
			main.startColor = color;

			var shape = ParticleSystem.shape;
			shape.enabled = true;

			var velocity = ParticleSystem.velocityOverLifetime;

			var colorOverLifetime = ParticleSystem.colorOverLifetime;
			colorOverLifetime.enabled = true;

			var emission = ParticleSystem.emission;

			// Reversed: particles start on a 0.2 sphere shell raised 0.5 on y, and the negative
			// start speed sends them inward from that shell. Alpha rises from 0 to full over the
			// first 20% of their lifetime.
			if (isReversed)
			{
				main.startSpeed = -0.4f;
				main.gravityModifier = 0.25f;

				shape.shapeType = ParticleSystemShapeType.Sphere;
				shape.radius = 0.2f;
				shape.arc = 360;
				shape.radiusThickness = 0.0f;
				shape.position = new Vector3(0, 0.5f, 0);

				velocity.enabled = false;

				Gradient grad = new Gradient();
				grad.SetKeys(
					new GradientColorKey[] { new GradientColorKey(color, 0.0f), new GradientColorKey(color, 1.0f) },
					new GradientAlphaKey[] { new GradientAlphaKey(0.0f, 0.0f), new GradientAlphaKey(1.0f, 0.2f), new GradientAlphaKey(1.0f, 1.0f) }
				);
				colorOverLifetime.color = grad;
			}
			else
			{
				// Forward: particles start at a near-point sphere at the origin and rise at 0.5 on
				// y with a random x and z drift of up to 0.2. They stay opaque until 90% of their
				// lifetime, then fade out.
				main.startSpeed = 0.0f;
				main.gravityModifier = 0.015f;

				shape.shapeType = ParticleSystemShapeType.Sphere;
				shape.radius = 0.01f;
				shape.radiusThickness = 0.01f;
				shape.position = Vector3.zero;

				velocity.enabled = true;
				velocity.x = new ParticleSystem.MinMaxCurve(-0.2f * 1, 0.2f * 1);
				velocity.y = new ParticleSystem.MinMaxCurve(0.5f * 1, 0.5f * 1);
				velocity.z = new ParticleSystem.MinMaxCurve(-0.2f * 1, 0.2f * 1);

				Gradient grad = new Gradient();
				grad.SetKeys(
					new GradientColorKey[] { new GradientColorKey(color, 0.0f), new GradientColorKey(color, 1.0f) },
					new GradientAlphaKey[] { new GradientAlphaKey(1.0f, 0.0f), new GradientAlphaKey(1.0f, 0.9f), new GradientAlphaKey(0.0f, 1.0f) }
				);
				colorOverLifetime.color = grad;
			}

			emission.enabled = true;
			// 10 / 0.125 gives 80 particles per second; over the 0.25 s duration that is about 20
			// particles, each living 0.5 s.
			emission.rateOverTime = 10 / 0.125f;

			await ParticleSystem.PlayUntilDeadAsync();
		}
	}
}
