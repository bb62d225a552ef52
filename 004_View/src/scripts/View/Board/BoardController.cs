/*
 * Builds and drives the 3D game board. Initialize stores the services, then lays down a line grid
 * and a large clickable surface, then allocates a grid of cell slots that stay empty until first
 * needed. EnsureCellExists creates each BoardCellController lazily, parents and positions it, and
 * forwards its mouse events as this controller's events with the cell's BoardPos attached. The
 * update, highlight and animate methods route through that method, so any position can be
 * addressed without prior setup, while the clear and reset loops skip slots never created. The
 * play, move and remove animations first await the camera, then play a sound, then update and
 * animate the cell.
 */
using System;
using System.Threading.Tasks;
using DG.Tweening;
using Telmetra.Thronedream.Core;
using Telmetra.Thronedream.Utility;
using Telmetra.Thronedream.View.Mouse;
using Telmetra.Thronedream.View.Services;
using Telmetra.Thronedream.View.Tooltips.Tooltips;
using Telmetra.Thronedream.ViewModel.State;
using UnityEngine;

namespace Telmetra.Thronedream.View.Board
{
    internal class BoardController : MonoBehaviour, IBoardController
    {
        /// <summary>
        /// Width in world units of every grid line drawn by CreateLineGrid.
        /// </summary>
        private const float LineWidth = 0.015f;

        private IAudioService AudioService;
        private IBoardTokenFactory BoardTokenFactory;
        private IBoardCellFactory BoardCellFactory;
        private BoardViewParameters BoardViewParameters;
        private IViewParameters ViewParameters;
        private ICameraController CameraController;
        private IImageCache ImageCache;
        private IBoardTextureCache BoardTextureCache;
        private IMouseHandlerService MouseHandlerService;
        private CardTooltipControl CardTooltipControl;
        private TextTooltipControl TextTooltipControl;

        /// <summary>
        /// Cell count per axis, copied from ViewParameters in Initialize; the first array dimension
        /// and the grid loops use x, the second y.
        /// </summary>
        private Vector2Int BoardSize;
        /// <summary>
        /// Indexed [Row, Column]; entries stay null until EnsureCellExists fills them, and the
        /// clear and reset loops skip the nulls.
        /// </summary>
        private BoardCellController[,] BoardCellControllers;

        public event Action EmptySpaceClicked;
        public event Action<CardView> CardClicked;
        public event Action<CardView> OnCardMouseEnter;
        public event Action<CardView> OnCardMouseExit;
        public event Action<BoardPos> OnCellMouseEnter;
        public event Action<BoardPos> OnCellMouseExit;
        public event Action<BoardPos> OnCellMouseDown;

        /// <summary>
        /// Must run before any other member: CreateLineGrid reads BoardSize, so it is set first,
        /// and until the array is allocated every cell lookup fails with a null reference.
        /// </summary>
        public void Initialize(IAudioService audioService, IBoardTokenFactory tokenFactory, IBoardCellFactory cellFactory, BoardViewParameters boardViewParameters, IViewParameters viewParameters, ICameraController cameraController, IImageCache imageCache, IBoardTextureCache boardTextureCache, IMouseHandlerService mouseHandlerService, CardTooltipControl cardTooltipControl, TextTooltipControl textTooltipControl)
        {
            AudioService = audioService;
            BoardTokenFactory = tokenFactory;
            BoardCellFactory = cellFactory;
            BoardViewParameters = boardViewParameters;
            ViewParameters = viewParameters;
            CameraController = cameraController;
            ImageCache = imageCache;
            BoardTextureCache = boardTextureCache;
            MouseHandlerService = mouseHandlerService;
            CardTooltipControl = cardTooltipControl;
            TextTooltipControl = textTooltipControl;
            BoardSize = ViewParameters.BoardSize;

            CreateLineGrid();
            CreateBoardSurface();

            BoardCellControllers = new BoardCellController[BoardSize.x, BoardSize.y];
        }

        public void Show()
        {
            transform.gameObject.SetActive(true);
        }

        public void Hide()
        {
            transform.gameObject.SetActive(false);
        }

        /// <summary>
        /// Cells are blanked with a null view rather than destroyed, so later updates reuse the
        /// same controllers and their event wiring.
        /// </summary>
        public void ResetBoard()
        {
            CameraController.ResetCameraPosition();
            ClearCellAndTokenHighlights();
            ClearBoard();
        }


        /// <summary>
        /// Row and column counts come from the view state, not BoardSize, so the view must fit
        /// inside BoardSize or EnsureCellExists throws IndexOutOfRangeException.
        /// </summary>
        public void UpdateBoard(ViewState viewState)
        {
            for (int r = 0; r < viewState.BoardView.Rows; r++)
            {
                for (int c = 0; c < viewState.BoardView.Columns; c++)
                {
                    var cellView = viewState.BoardView[r, c];
                    UpdateCell(cellView, new BoardPos(r, c));
                }
            }
        }

        /// <summary>
        /// Each highlight and material-color method creates the cell if needed, so a highlight can
        /// land on a position that has no content yet.
        /// </summary>
        public void HighlightCell(BoardPos pos, Color color)
        {
            EnsureCellExists(pos);
            BoardCellControllers[pos.Row, pos.Column].UpdateCellHighlight(color);
        }

        public void HighlightCellLocation(BoardPos pos, Color color)
        {
            var controller = EnsureCellExists(pos);
            controller.UpdateLocationHighlight(color);
        }

        public void UpdateCellLocationMaterialColor(BoardPos pos, Color color)
        {
            var controller = EnsureCellExists(pos);
            controller.UpdateLocationMaterialColor(color);
        }

        public void HighlightCellCondition(BoardPos pos, Color color)
        {
            var controller = EnsureCellExists(pos);
            controller.UpdateConditionHighlight(color);
        }

        public void UpdateCellConditionMaterialColor(BoardPos pos, Color color)
        {
            var controller = EnsureCellExists(pos);
            controller.UpdateConditionMaterialColor(color);
        }

        public void HighlightCellToken(BoardPos pos, int cardID, Color color)
        {
            EnsureCellExists(pos);
            BoardCellControllers[pos.Row, pos.Column].UpdateCellTokenHighlight(cardID, color);
        }

        public void UpdateCellTokenMaterialColor(BoardPos pos, int cardID, Color color)
        {
            EnsureCellExists(pos);
            BoardCellControllers[pos.Row, pos.Column].UpdateCellTokenMaterialColor(cardID, color);
        }

        /// <summary>
        /// Passing null to UpdateCell empties the cell while keeping its controller in the array.
        /// </summary>
        public void ClearBoard()
        {
            for (int r = 0; r < BoardSize.x; r++)
            {
                for (int c = 0; c < BoardSize.y; c++)
                {
                    if (BoardCellControllers[r, c] != null)
                    {
                        BoardCellControllers[r, c].UpdateCell(null);
                    }
                }
            }
        }

        public void ClearCellAndTokenHighlights()
        {
            for (int r = 0; r < BoardSize.x; r++)
            {
                for (int c = 0; c < BoardSize.y; c++)
                {
                    if (BoardCellControllers[r, c] != null)
                    {
                        BoardCellControllers[r, c].ClearCellHighlights();
                    }
                }
            }
        }

        public void ResetCellMaterialColors()
        {
            for (int r = 0; r < BoardSize.x; r++)
            {
                for (int c = 0; c < BoardSize.y; c++)
                {
                    if (BoardCellControllers[r, c] != null)
                    {
                        BoardCellControllers[r, c].ResetMaterialColors();
                    }
                }
            }
        }

        /// <summary>
        /// Gives the same board-local position EnsureCellExists gives a cell: column maps to X and
        /// row to Z, centred by integer halves of BoardSize and lifted 0.01. With an 8 by 8 board,
        /// row 0 column 0 gives (-4, 0.01, 4) and row 7 column 7 gives (3, 0.01, -3); a size of 7
        /// halves to 3.
        /// </summary>
        public Vector3 GetWorldPoint(BoardPos pos)
        {
            return new Vector3(pos.Column - BoardSize.x / 2, 0.01f, BoardSize.y / 2 - pos.Row);
        }

        /// <summary>
        /// The cell footprint is 0.8 wide and centred on the point; with a condition the location
        /// keeps only its left 0.35, and GetConditionXZQuad takes 0.35 starting at the centre. For
        /// a point at (-4, 4), the location with a condition spans x -4.4 to -4.05 and the
        /// condition spans -4 to -3.65, both covering z 3.6 to 4.4.
        /// </summary>
        public Rect GetLocationXZQuad(BoardPos pos, bool hasCondition)
        {
            var p = GetWorldPoint(pos);

            if (hasCondition)
            {
                return new Rect(p.x - 0.4f, p.z - 0.4f, 0.35f, 0.8f);
            }
            else
            {
                return new Rect(p.x - 0.4f, p.z - 0.4f, 0.8f, 0.8f);
            }
        }

        public Rect GetConditionXZQuad(BoardPos pos)
        {
            var p = GetWorldPoint(pos);
            return new Rect(p.x, p.z - 0.4f, 0.35f, 0.8f);
        }

        /// <summary>
        /// Maps the cell's local token rectangle into board coordinates by scaling with the cell's
        /// localScale (0.48 from EnsureCellExists) and offsetting by the cell point. A token quad
        /// at (0.5, 0.5) of size 1 by 1 in the cell at (-4, 4) becomes x -3.76, z 4.24, 0.48 by
        /// 0.48.
        /// </summary>
        public Rect GetTokenXZQuad(BoardPos pos, int tokenID)
        {
            var controller = EnsureCellExists(pos);

            var p = GetWorldPoint(pos);
            var q = controller.GetTokenXZQuad(tokenID);
            return new Rect(p.x + q.x * controller.transform.localScale.x, p.z + q.y * controller.transform.localScale.z, q.width * controller.transform.localScale.x, q.height * controller.transform.localScale.z);
        }

        /// <summary>
        /// Both cells are created first, and the camera move is awaited before any sound or motion.
        /// The leave and arrival animations then run together, and the method finishes when both
        /// complete. postMoveTargetView must hold at least one token, since its last token is taken
        /// as the one that moved, and preMoveSourceView must be non-null.
        /// </summary>
        public async Task AnimateTokenMovementAsync(BoardPos sourcePos, CellView preMoveSourceView, int srcTokenIdx,
                                                    BoardPos targetPos, CellView postMoveTargetView)
        {
            BoardCellController sourceCell = EnsureCellExists(sourcePos);
            BoardCellController targetCell = EnsureCellExists(targetPos);

            await CameraController.MoveCameraToFaceCentroidIfNotInBoardViewAsync(new[] { GetWorldPoint(sourcePos), GetWorldPoint(targetPos) });

            AudioService.PlayEffect("Audio/Effects/card_moved");
            // This is the source cell's position in the target cell's local space, the point from
            // which the arriving token animates.
            var targetPosInSourceSpace = targetCell.transform.InverseTransformPoint(sourceCell.transform.position);

            // Started without awaiting so the source stack reshuffles while the token travels.
            var animateLeaveTask = sourceCell.AnimateTokenHavingLeftAsync(srcTokenIdx, ViewParameters.Animation_TokenLeftShuffle_Duration);

            // The target is updated before its arrival animation, so the moved token already
            // exists there as the last token to animate.
            targetCell.UpdateCell(postMoveTargetView);

            var animateArrivalTask = targetCell.AnimateLastTokenMovingHereAsync(targetPosInSourceSpace, preMoveSourceView.Location != null,
                                                                                            preMoveSourceView.Tokens.Count, srcTokenIdx, postMoveTargetView.Tokens[^1].IsPlayer);

            await Task.WhenAll(animateLeaveTask, animateArrivalTask);
        }

        /// <summary>
        /// Updates the cell before animating, so the newly played token is already present as the
        /// last one; the view must contain at least one token.
        /// </summary>
        public async Task AnimateTokenBeingPlayedAsync(BoardPos targetPos, CellView postPlayTargetView)
        {
            BoardCellController targetCell = EnsureCellExists(targetPos);

            await CameraController.MoveCameraToFaceCentroidIfNotInBoardViewAsync(new[] { GetWorldPoint(targetPos) });

            AudioService.PlayEffect("Audio/Effects/card_to_board");

            targetCell.UpdateCell(postPlayTargetView);
            await targetCell.AnimateLastTokenBeingPlayedHereAsync(postPlayTargetView.Tokens[^1].IsPlayer);
        }

        public async Task AnimateLocationBeingPlayedAsync(BoardPos targetPos, CellView postPlayTargetView)
        {
            BoardCellController targetCell = EnsureCellExists(targetPos);

            await CameraController.MoveCameraToFaceCentroidIfNotInBoardViewAsync(new[] { GetWorldPoint(targetPos) });

            AudioService.PlayEffect("Audio/Effects/card_to_board");

            targetCell.UpdateCell(postPlayTargetView);
            await targetCell.AnimateLocationBeingPlayedAsync();
        }

        /// <summary>
        /// Unlike the other play animations, the condition is animated first and the cell is
        /// updated afterwards; postPlayTargetView.Location must be non-null.
        /// </summary>
        public async Task AnimateConditionBeingPlayedAsync(BoardPos targetPos, CellView postPlayTargetView)
        {
            BoardCellController targetCell = EnsureCellExists(targetPos);

            await CameraController.MoveCameraToFaceCentroidIfNotInBoardViewAsync(new[] { GetWorldPoint(targetPos) });

            AudioService.PlayEffect("Audio/Effects/card_to_board");

            await targetCell.AnimateConditionBeingPlayedAsync(postPlayTargetView.Location.ConditionView);
            targetCell.UpdateCell(postPlayTargetView);
        }

        /// <summary>
        /// Removal and the reshuffle of the remaining tokens run one after the other, unlike the
        /// concurrent pair in AnimateTokenMovementAsync.
        /// </summary>
        public async Task AnimateTokenBeingRemovedAsync(BoardPos sourcePos, int srcTokenIdx, CardType cardType)
        {
            BoardCellController sourceCell = EnsureCellExists(sourcePos);

            await CameraController.MoveCameraToFaceCentroidIfNotInBoardViewAsync(new[] { GetWorldPoint(sourcePos) });

            // Units and characters have their own sounds; every other card type falls to the last
            // branch.
            if (cardType == CardType.Unit)
            {
                AudioService.PlayEffect("Audio/Effects/unit_destroyed");
            }
            else if (cardType == CardType.Character)
            {
                AudioService.PlayEffect("Audio/Effects/character_removed");
            }
            else
            {
                AudioService.PlayEffect("Audio/Effects/threat_local_condition_removed");
            }

            await sourceCell.AnimateTokenBeingRemovedAsync(srcTokenIdx);
            await sourceCell.AnimateTokenHavingLeftAsync(srcTokenIdx, ViewParameters.Animation_TokenLeftShuffleOnTokenRemoval_Duration);
        }

        /// <summary>
        /// Tints from white to the exerted tint, and AnimateTokenBeingUnExertedAsync reverses the
        /// two colors with its own duration. These effect methods skip the camera move and sound
        /// that the play animations use.
        /// </summary>
        public Task AnimateTokenBeingExertedAsync(BoardPos pos, int tokenCardID)
        {
            return EnsureCellExists(pos).AnimateTokenTintColorAsync(tokenCardID, Color.white, StyleConstants.ExertedCardBoardTint, ViewParameters.Animation_BecomeExerted_Duration);
        }

        public Task AnimateTokenBeingUnExertedAsync(BoardPos pos, int tokenCardID)
        {
            return EnsureCellExists(pos).AnimateTokenTintColorAsync(tokenCardID, StyleConstants.ExertedCardBoardTint, Color.white, ViewParameters.Animation_BecomeUnExerted_Duration);
        }

        public Task AnimateLocationBeingExertedAsync(BoardPos pos)
        {
            return EnsureCellExists(pos).AnimateLocationBeingExertedAsync();
        }

        public Task AnimateLocationBeingUnExertedAsync(BoardPos pos)
        {
            return EnsureCellExists(pos).AnimateLocationBeingUnexertedAsync();
        }

        public Task AnimateConditionBeingExertedAsync(BoardPos pos)
        {
            return EnsureCellExists(pos).AnimateConditionBeingExertedAsync();
        }

        public Task AnimateConditionBeingUnExertedAsync(BoardPos pos)
        {
            return EnsureCellExists(pos).AnimateConditionBeingUnexertedAsync();
        }

        public Task AnimateTokenPulseHighlightAsync(BoardPos pos, int tokenCardID, Color color)
        {
            return EnsureCellExists(pos).AnimateTokenPulseHighlightAsync(tokenCardID, color);
        }

        public Task AnimateTokenConicalParticleBurstAsync(BoardPos pos, int tokenCardID, Color color, bool isReversed)
        {
            return EnsureCellExists(pos).AnimateTokenConicalParticleBurstAsync(tokenCardID, color, isReversed);
        }

        public Task AnimateCellPulseHighlightAsync(BoardPos pos, Color color)
        {
            return EnsureCellExists(pos).AnimatePulseHighlightAsync(color);
        }

        public Task AnimateCellConicalParticleBurstAsync(BoardPos pos, Color color, bool isReversed)
        {
            return EnsureCellExists(pos).AnimateConicalParticleBurstAsync(color, isReversed);
        }

        private void UpdateCell(CellView cellView, BoardPos pos)
        {
            EnsureCellExists(pos);
            BoardCellControllers[pos.Row, pos.Column].UpdateCell(cellView);
        }

        /// <summary>
        /// Returns the controller at pos and creates it on first use; a position outside the array
        /// bounds throws IndexOutOfRangeException.
        /// </summary>
        private BoardCellController EnsureCellExists(BoardPos pos)
        {
            BoardCellController controller = BoardCellControllers[pos.Row, pos.Column];

            if (controller == null)
            {
                controller = BoardCellFactory.CreateBoardCell(pos);
                // Handlers are attached only at creation, so each cell forwards each event once;
                // the cell lambdas capture pos so subscribers learn which cell fired.
                controller.OnCardMouseEnter += (c) => OnCardMouseEnter?.Invoke(c);
                controller.OnCardMouseExit += (c) => OnCardMouseExit?.Invoke(c);
                controller.OnCardMouseDown += (c) => CardClicked?.Invoke(c);

                controller.OnCellMouseEnter += () => OnCellMouseEnter?.Invoke(pos);
                controller.OnCellMouseExit += () => OnCellMouseExit?.Invoke(pos);
                controller.OnCellMouseDown += () => OnCellMouseDown?.Invoke(pos);

                controller.transform.SetParent(transform);
                // Same formula as GetWorldPoint, so position queries match where the cell is
                // placed under this transform.
                controller.transform.localPosition = new Vector3(pos.Column - BoardSize.x / 2, 0.01f, BoardSize.y / 2 - pos.Row);
                // GetTokenXZQuad reads this scale back to convert token rectangles.
                controller.transform.localScale = new Vector3(0.48f, 0.48f, 0.48f);
                // The cell receives an empty view right away, so it displays correctly before any
                // real update.
                controller.UpdateCell(new CellView(null, null, Color.clear, Color.clear)); // Cause initial UI to display properly before an update later.

                BoardCellControllers[pos.Row, pos.Column] = controller;
            }

            return controller;
        }

        /// <summary>
        /// One shared material serves all lines. For a BoardSize.x of 8, c runs from -4 to 3,
        /// giving lines at x = -4.5 through 2.5 that run along Z from -4.5 to 2.5 when BoardSize.y
        /// is 8; the second loop does the same with the axes swapped. Lines sit at height 0.001,
        /// between the surface at 0 and the cells at 0.01.
        /// </summary>
        private void CreateLineGrid()
        {
            var gridLinesGameObject = new GameObject("Line Grid");
            gridLinesGameObject.transform.SetParent(transform);

            var material = new Material(BoardViewParameters.ParticlesUnlitShader);
            for (int c = -BoardSize.x / 2; c < BoardSize.x / 2; c++)
            {
                var lineGameObject = new GameObject("Line");
                lineGameObject.transform.SetParent(gridLinesGameObject.transform);

                var lineRenderer = lineGameObject.AddComponent<LineRenderer>();
                lineRenderer.material = material;

                lineRenderer.positionCount = 2;
                lineRenderer.startWidth = LineWidth;
                lineRenderer.endWidth = LineWidth;
                lineRenderer.startColor = StyleConstants.BoardGridColor;
                lineRenderer.endColor = StyleConstants.BoardGridColor;

                lineRenderer.SetPosition(0, new Vector3(c - 0.5f, 0.001f, -BoardSize.y / 2 - 0.5f));
                lineRenderer.SetPosition(1, new Vector3(c - 0.5f, 0.001f, BoardSize.y / 2 - 1.5f));
            }

            for (int r = -BoardSize.y / 2; r < BoardSize.y / 2; r++)
            {
                var lineGameObject = new GameObject("Line");
                lineGameObject.transform.SetParent(gridLinesGameObject.transform);

                var lineRenderer = lineGameObject.AddComponent<LineRenderer>();
                lineRenderer.material = material;

                lineRenderer.positionCount = 2;
                lineRenderer.startWidth = LineWidth;
                lineRenderer.endWidth = LineWidth;
                lineRenderer.startColor = StyleConstants.BoardGridColor;
                lineRenderer.endColor = StyleConstants.BoardGridColor;

                lineRenderer.SetPosition(0, new Vector3(-BoardSize.x / 2 - 0.5f, 0.001f, r - 0.5f));
                lineRenderer.SetPosition(1, new Vector3(BoardSize.x / 2 - 1.5f, 0.001f, r - 0.5f));
            }
        }

        private void CreateBoardSurface()
        {
            var surfaceGameObject = new GameObject("Surface");
            surfaceGameObject.transform.SetParent(transform);
            var surfaceMeshFilter = surfaceGameObject.AddComponent<MeshFilter>();
            var surfaceMeshRenderer = surfaceGameObject.AddComponent<MeshRenderer>();
            var quadMesh = new Mesh();

            quadMesh.name = "Quad";

            // A 200 by 200 flat quad centred on the board; the UVs span 25 texture repeats per
            // side, so one repeat covers 8 units.
            var vertices = new Vector3[]
            {
                new Vector3(-100f, 0.0f, -100.0f),
                new Vector3(100f, 0.0f, -100.0f),
                new Vector3(-100f, 0.0f, 100.0f),
                new Vector3(100f, 0.0f, 100.0f)
            };
            quadMesh.vertices = vertices;

            // The winding 0, 2, 1 and 1, 2, 3 is clockwise seen from above, which Unity treats as
            // the front face, so the plane faces up.
            var tris = new int[]
            {
                0, 2, 1,
                1, 2, 3
            };
            quadMesh.triangles = tris;

            var uvs = new Vector2[]
            {
                new Vector2(0, 0),
                new Vector2(25, 0),
                new Vector2(0, 25),
                new Vector2(25, 25)
            };
            quadMesh.uv = uvs;
            quadMesh.RecalculateBounds();
            quadMesh.RecalculateNormals();

            surfaceMeshFilter.mesh = quadMesh;

            var boardTexture = Resources.Load<Texture2D>("Board/default_board_texture");

            var material = new Material(BoardViewParameters.UnlitShader);
            material.mainTexture = boardTexture;
            // Multiplies the texture down to a quarter of its brightness.
            material.color = new Color(0.25f, 0.25f, 0.25f);

            surfaceMeshRenderer.material = material;

            // The collider shares the mesh so the mouse handler can register clicks on the
            // surface; clicks reaching it are reported as EmptySpaceClicked.
            var surfaceMeshCollider = surfaceGameObject.AddComponent<MeshCollider>();
            surfaceMeshCollider.sharedMesh = quadMesh;

            var mouseHandler = MouseHandlerService.AddMouseHandler(surfaceGameObject);
            mouseHandler.OnMouseDown += () => EmptySpaceClicked?.Invoke();
        }
    }
}
