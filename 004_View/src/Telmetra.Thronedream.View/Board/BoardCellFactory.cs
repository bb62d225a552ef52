/*
 * Builds the Unity object tree for one board cell and hands every piece to
 * BoardCellController.Initialize. CreateBoardCell makes the root object and attaches a
 * location-effects child, a transparent quad, three mesh colliders (full cell, left half, right
 * half), a hidden renderer on the right collider, two inactive highlight objects, a card tooltip
 * on each collider and a stopped particle system. The helpers depend on call order: the colliders
 * need the quad's mesh, and the right renderer and the highlights reuse the half meshes made for
 * the colliders. The factory keeps only its injected services, which every cell it builds shares.
 */
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Utility;
using Telmetra.Thronedream.View.Mouse;
using Telmetra.Thronedream.View.Services;
using Telmetra.Thronedream.View.Tooltips.Tooltips;
using UnityEngine;

namespace Telmetra.Thronedream.View.Board
{
	/// <summary>
	/// Each CreateBoardCell call yields a new, independent GameObject hierarchy, while the injected
	/// services and caches are the same instances for every cell.
	/// </summary>
	internal class BoardCellFactory : IBoardCellFactory
	{
		private readonly IBoardTokenFactory BoardTokenFactory;
		private readonly BoardViewParameters BoardViewParameters;
		private readonly IViewParameters ViewParameters;
		private readonly IImageCache ImageCache;
		private readonly IBoardTextureCache BoardTextureCache;
		private readonly IMouseHandlerService MouseHandlerService;
		private readonly CardTooltipControl CardTooltipControl;
		private readonly TextTooltipControl TextTooltipControl;
		private readonly ILocationEffectMarkerTextMaterialCache LocationEffectMarkerTextMaterialCache;

		/// <summary>
		/// Only stores the dependencies; no Unity objects are created until CreateBoardCell runs.
		/// </summary>
		public BoardCellFactory(
			IBoardTokenFactory boardTokenFactory,
			BoardViewParameters boardViewParameters,
			IViewParameters viewParameters,
			IImageCache imageCache,
			IBoardTextureCache boardTextureCache,
			IMouseHandlerService mouseHandlerService,
			CardTooltipControl cardTooltipControl,
			TextTooltipControl textTooltipControl,
			ILocationEffectMarkerTextMaterialCache locationEffectMarkerTextMaterialCache)
		{
			BoardTokenFactory = boardTokenFactory;
			BoardViewParameters = boardViewParameters;
			ViewParameters = viewParameters;
			ImageCache = imageCache;
			BoardTextureCache = boardTextureCache;
			MouseHandlerService = mouseHandlerService;
			CardTooltipControl = cardTooltipControl;
			TextTooltipControl = textTooltipControl;
			LocationEffectMarkerTextMaterialCache = locationEffectMarkerTextMaterialCache;
		}

		/// <summary>
		/// Every piece is created and parented first, and Initialize is called once at the end with
		/// all of them, so the controller never sees a partly built cell.
		/// </summary>
		public BoardCellController CreateBoardCell(BoardPos boardPosition)
		{
			var gameObject = new GameObject("BoardCell");
			var boardCell = gameObject.AddComponent<BoardCellController>();

			var locationEffectsController = LocationEffectsController.Create(
				BoardViewParameters,
				ImageCache,
				TextTooltipControl,
				LocationEffectMarkerTextMaterialCache);
			// Parenting under the root makes the effects follow the cell's transform and be
			// destroyed along with it.
			locationEffectsController.transform.SetParent(gameObject.transform);

			// The full mesh returned here is reused as the full collider's mesh, so this call has
			// to come before SetUpColliders.
			var (fullMesh, meshRenderer) = SetupCellQuad(gameObject);
			var (fullCollider, leftCollider, rightCollider) = SetUpColliders(gameObject, fullMesh);
			// Relies on the right collider's half mesh already being set, since the renderer
			// reuses it.
			var meshRendererForRightCollider = SetupRightMeshRenderer(rightCollider);

			var (leftHighlightMeshRenderer, rightHighlightMeshRenderer) = SetUpHighlights(
				gameObject,
				leftCollider.sharedMesh,
				rightCollider.sharedMesh);

			// There are 3 colliders for the cell: the full cell and the left and right sides.
			//
			// Add card tooltips for each.

			var fullTooltip     = CardTooltipControl.AddTooltipTo(fullCollider.gameObject);
			// Each collider sits on its own child GameObject, so each gets a separate tooltip that
			// the controller receives individually.
			var leftTooltip     = CardTooltipControl.AddTooltipTo(leftCollider.gameObject);
			var rightTooltip    = CardTooltipControl.AddTooltipTo(rightCollider.gameObject);

			var particleSystem = SetupParticleSystem(gameObject);

			boardCell.Initialize(
				BoardTokenFactory,
				BoardViewParameters,
				ViewParameters,
				BoardTextureCache,
				MouseHandlerService,
				locationEffectsController,
				meshRenderer,
				fullCollider,
				leftCollider,
				rightCollider,
				meshRendererForRightCollider,
				leftHighlightMeshRenderer,
				rightHighlightMeshRenderer,
				fullTooltip,
				leftTooltip,
				rightTooltip,
				particleSystem
			);

			return boardCell;
		}

		/// <summary>
		/// The quad spans -1 to 1 on X and Z, a 2 by 2 square in local units, with UVs running 0 to
		/// 1 across it.
		/// </summary>
		private (Mesh fullMesh, MeshRenderer meshRenderer) SetupCellQuad(GameObject gameObject)
		{
			var fullMesh = UnityHelper.GenerateXZQuad(new Vector2(-1, -1), new Vector2(1, 1), new Vector2(0, 0), new Vector2(1, 1));
			gameObject.AddComponent<MeshFilter>().mesh = fullMesh;

			var meshRenderer = gameObject.AddComponent<MeshRenderer>();
			var material = new Material(BoardViewParameters.UnlitShader);
			// Sets up the unlit shader for alpha blending: 5 and 10 are Unity's BlendMode SrcAlpha
			// and OneMinusSrcAlpha, and ZWrite 0 keeps the quad from writing depth.
			material.SetFloat("_Surface", 1);
			material.SetFloat("_Blend", 0);
			material.SetFloat("_SrcBlend", 5);
			material.SetFloat("_DstBlend", 10);
			material.SetFloat("_ZWrite", 0);
			// Unity's transparent queue starts at 3000, so 3001 draws the cell after the
			// highlights (3000) and before the right-half overlay (3002).
			material.renderQueue = 3001;
			material.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
			meshRenderer.material = material;

			return (fullMesh, meshRenderer);
		}

		/// <summary>
		/// The halves split the quad at X = 0 and split the UVs to match, so a texture on either
		/// half shows the matching half of the image.
		/// </summary>
		private (MeshCollider fullCollider, MeshCollider leftCollider, MeshCollider rightCollider) SetUpColliders(
			GameObject gameObject,
			Mesh fullMesh)
		{
			var fullColliderObject = new GameObject("FullCollider");
			fullColliderObject.transform.SetParent(gameObject.transform);
			// An identity local transform keeps each collider mesh exactly over the rendered quad.
			fullColliderObject.transform.localPosition = new Vector3(0, 0, 0);
			fullColliderObject.transform.localScale = new Vector3(1, 1, 1);
			var fullCollider = fullColliderObject.AddComponent<MeshCollider>();
			fullCollider.sharedMesh = fullMesh;

			var leftColliderObject = new GameObject("LeftCollider");
			leftColliderObject.transform.SetParent(gameObject.transform);
			leftColliderObject.transform.localPosition = new Vector3(0, 0, 0);
			leftColliderObject.transform.localScale = new Vector3(1, 1, 1);
			var leftCollider = leftColliderObject.AddComponent<MeshCollider>();
			// Left half: X from -1 to 0 maps to U from 0 to 0.5, so a point at X = -0.5 samples U
			// = 0.25.
			leftCollider.sharedMesh = UnityHelper.GenerateXZQuad(
				new Vector2(-1, -1),
				new Vector2(0, 1),
				new Vector2(0, 0),
				new Vector2(0.5f, 1));

			var rightColliderObject = new GameObject("RightCollider");
			rightColliderObject.transform.SetParent(gameObject.transform);
			rightColliderObject.transform.localPosition = new Vector3(0, 0, 0);
			rightColliderObject.transform.localScale = new Vector3(1, 1, 1);
			var rightCollider = rightColliderObject.AddComponent<MeshCollider>();
			// Right half: X from 0 to 1 maps to U from 0.5 to 1, the mirror of the left half.
			rightCollider.sharedMesh = UnityHelper.GenerateXZQuad(
				new Vector2(0, -1),
				new Vector2(1, 1),
				new Vector2(0.5f, 0),
				new Vector2(1, 1));

			return (fullCollider, leftCollider, rightCollider);
		}

		/// <summary>
		/// Adds a renderer to the right collider's own object and reuses its half mesh; queue 3002
		/// puts it above the full quad at 3001.
		/// </summary>
		private MeshRenderer SetupRightMeshRenderer(MeshCollider rightCollider)
		{
			var gameObject = rightCollider.gameObject;

			gameObject.AddComponent<MeshFilter>().mesh = rightCollider.sharedMesh;

			var material = new Material(BoardViewParameters.UnlitShader);
			material.SetFloat("_Surface", 1);
			material.SetFloat("_Blend", 0);
			material.SetFloat("_SrcBlend", 5);
			material.SetFloat("_DstBlend", 10);
			material.SetFloat("_ZWrite", 0);
			material.renderQueue = 3002;
			material.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");

			var meshRendererForRightCollider = gameObject.AddComponent<MeshRenderer>();
			meshRendererForRightCollider.enabled = false; // This is turned on later when necessary.
			meshRendererForRightCollider.material = material;

			return meshRendererForRightCollider;
		}

		/// <summary>
		/// Both highlights start inactive, sit 0.01 below the cell plane and are scaled by
		/// CellHighlightLocalScale, so they can show around the cell's edges without covering it.
		/// </summary>
		private (MeshRenderer left, MeshRenderer right) SetUpHighlights(
			GameObject gameObject,
			Mesh leftMesh,
			Mesh rightMesh)
		{
			var leftHighlightObject = new GameObject("Left Highlight");
			leftHighlightObject.transform.SetParent(gameObject.transform);
			leftHighlightObject.transform.localPosition = new Vector3(0, -0.01f, 0);
			leftHighlightObject.transform.localScale = BoardViewParameters.CellHighlightLocalScale;
			leftHighlightObject.AddComponent<MeshFilter>().mesh = leftMesh;
			leftHighlightObject.SetActive(false);
			var leftHighlightMaterial = new Material(BoardViewParameters.UnlitShader);
			leftHighlightMaterial.SetFloat("_Surface", 1);
			leftHighlightMaterial.SetFloat("_Blend", 0);
			leftHighlightMaterial.SetFloat("_SrcBlend", 5);
			leftHighlightMaterial.SetFloat("_DstBlend", 10);
			leftHighlightMaterial.SetFloat("_ZWrite", 0);
			// Queue 3000 draws the highlight before the cell quad at 3001, keeping it visually
			// behind the cell.
			leftHighlightMaterial.renderQueue = 3000;
			leftHighlightMaterial.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
			// Both halves load the same texture; because their meshes carry the split UVs, each
			// shows its own half of the image.
			leftHighlightMaterial.mainTexture = Resources.Load<Texture2D>(BoardViewParameters.HighlightTextureResourcePath);
			var leftHighlightMeshRenderer = leftHighlightObject.AddComponent<MeshRenderer>();
			leftHighlightMeshRenderer.material = leftHighlightMaterial;

			var rightHighlightObject = new GameObject("Right Highlight");
			rightHighlightObject.transform.SetParent(gameObject.transform);
			rightHighlightObject.transform.localPosition = new Vector3(0, -0.01f, 0);
			rightHighlightObject.transform.localScale = BoardViewParameters.CellHighlightLocalScale;
			rightHighlightObject.AddComponent<MeshFilter>().mesh = rightMesh;
			rightHighlightObject.SetActive(false);
			var rightHighlightMaterial = new Material(BoardViewParameters.UnlitShader);
			rightHighlightMaterial.SetFloat("_Surface", 1);
			rightHighlightMaterial.SetFloat("_Blend", 0);
			rightHighlightMaterial.SetFloat("_SrcBlend", 5);
			rightHighlightMaterial.SetFloat("_DstBlend", 10);
			rightHighlightMaterial.SetFloat("_ZWrite", 0);
			rightHighlightMaterial.renderQueue = 3000;
			rightHighlightMaterial.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
			rightHighlightMaterial.mainTexture = Resources.Load<Texture2D>(BoardViewParameters.HighlightTextureResourcePath);
			var rightHighlightMeshRenderer = rightHighlightObject.AddComponent<MeshRenderer>();
			rightHighlightMeshRenderer.material = rightHighlightMaterial;

			return (leftHighlightMeshRenderer, rightHighlightMeshRenderer);
		}

		/// <summary>
		/// Creates the cell's particle emitter at CellParticleSourceLocalPosition, idle until
		/// something plays it.
		/// </summary>
		private ParticleSystem SetupParticleSystem(GameObject gameObject)
		{
			var particleSystemGameObject = new GameObject("Particles");
			particleSystemGameObject.transform.SetParent(gameObject.transform);
			particleSystemGameObject.transform.localPosition = BoardViewParameters.CellParticleSourceLocalPosition;
			var particleSystemRenderer = particleSystemGameObject.AddComponent<ParticleSystemRenderer>();
			particleSystemRenderer.material = Resources.Load<Material>(BoardViewParameters.ParticlesMaterialResourcePath);
			// The queue is offset from the transparent base; for example an offset of 5 gives
			// 3005, drawing particles after all three cell layers (3000 to 3002).
			particleSystemRenderer.material.renderQueue =
				3000 + BoardViewParameters.RenderQueueOffsetForParticles;

			var particleSystem = particleSystemGameObject.AddComponent<ParticleSystem>();
			// Stopping and clearing right away, together with playOnAwake set to false, keeps the
			// new system from emitting until something calls Play.
			particleSystem.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
			var particleSystemMain = particleSystem.main;
			particleSystemMain.playOnAwake = false;
			// Simulation speed comes from the saved AnimationSpeed preference, falling back to 1
			// when none is stored; it is read only here, so a later change affects only cells
			// built afterwards.
			particleSystemMain.simulationSpeed = PlayerPrefs.GetFloat("AnimationSpeed", 1);

			return particleSystem;
		}
	}
}
