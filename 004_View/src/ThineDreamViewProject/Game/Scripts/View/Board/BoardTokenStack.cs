/*
 * Keeps a pool of token controllers under one board cell, one active controller per card view,
 * laid out diagonally across the cell's stack area. UpdateStack must run first. It stores
 * HasLocation and TokenViews, which every other method reads, grows the pool through the factory,
 * reuses existing controllers and hides the extras. Slot i of TokenControllers always shows
 * TokenViews[i]. Card-ID lookups act on the first match. The animation methods build DOTween
 * sequences from the same layout function, await them, and then restore each token's final state.
 */
using DG.Tweening;
using Telmetra.Thronedream.Utility;
using Telmetra.Thronedream.View.Mouse;
using Telmetra.Thronedream.ViewModel.State;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace Telmetra.Thronedream.View.Board
{
    /* IBoardTokenStack */
    internal class BoardTokenStack : IBoardTokenStack
    {
        private readonly IViewParameters ViewParameters;
        private readonly BoardViewParameters BoardViewParameters;
        private readonly IBoardTokenFactory BoardTokenFactory;
        private readonly IMouseHandlerService MouseHandlerService;
        private readonly GameObject BoardCellGO;

        /// <summary>
        /// Chooses between the on-location stack area and the empty-cell stack area in GetTokenPos.
        /// </summary>
        private bool HasLocation;
        /// <summary>
        /// Null until UpdateStack runs, so any other method called before that will throw.
        /// </summary>
        private IReadOnlyList<CardView> TokenViews;
        /// <summary>
        /// Only ever grows. Controllers past TokenViews.Count stay in the list but are inactive.
        /// </summary>
        private readonly List<BoardTokenController> TokenControllers = new();

        public event Action<CardView>? OnCardMouseEnter;
        public event Action<CardView>? OnCardMouseExit;
        public event Action<CardView>? OnCardMouseDown;

        public BoardTokenStack(
            IViewParameters viewParameters,
            BoardViewParameters boardViewParameters,
            IBoardTokenFactory boardTokenFactory,
            IMouseHandlerService mouseHandlerService,
            GameObject boardCellGO)
        {
            ViewParameters = viewParameters;
            BoardViewParameters = boardViewParameters;
            BoardTokenFactory = boardTokenFactory;
            MouseHandlerService = mouseHandlerService;
            BoardCellGO = boardCellGO;
        }

        public void UpdateStack(bool hasLocation, IReadOnlyList<CardView> tokenViews)
        {
            HasLocation = hasLocation;
            TokenViews = tokenViews;

            // For each token view, grab or create new token controller.
            for (int i = 0; i < tokenViews.Count; i++)
            {
                if (i >= TokenControllers.Count)
                {
                    // The copied index ties each handler to its slot. The handlers read TokenViews
                    // when the event fires, so they report whichever card occupies that slot after
                    // later updates.
                    int index = i;
                    var controller = BoardTokenFactory.CreateToken();
                    controller.transform.SetParent(BoardCellGO.transform);
                    // This initial position is overwritten by GetTokenPos a few lines below.
                    controller.transform.localPosition =
                        new Vector3(0, (i + 1) * BoardViewParameters.YSpacingBetweenLayers, 0);
                    controller.transform.localScale = BoardViewParameters.TokenLocalScale;

                    var mouseHandler = MouseHandlerService.AddMouseHandler(controller.gameObject);
                    mouseHandler.OnMouseEnter += () => OnCardMouseEnter?.Invoke(TokenViews[index]);
                    mouseHandler.OnMouseExit += () => OnCardMouseExit?.Invoke(TokenViews[index]);
                    mouseHandler.OnMouseDown += () => OnCardMouseDown?.Invoke(TokenViews[index]);

                    TokenControllers.Add(controller);
                }
                else
                {
                    TokenControllers[i].gameObject.SetActive(true);
                }

                // Every active token is placed again on each update, since the count change alters
                // every slot's position.
                TokenControllers[i].transform.localPosition = GetTokenPos(hasLocation, tokenViews.Count, i);
                TokenControllers[i].UpdateToken(TokenViews[i], i);
            }

            // Surplus controllers are hidden, not destroyed, so a later larger stack reuses them.
            for (int i = tokenViews.Count; i < TokenControllers.Count; i++)
            {
                TokenControllers[i].gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Does nothing if no token has the card ID.
        /// </summary>
        public void UpdateTokenHighlight(int cardID, Color color)
        {
            for (int i = 0; i < TokenViews.Count; i++)
            {
                if (TokenViews[i].CardID == cardID)
                {
                    TokenControllers[i].SetHighlight(color);
                    return;
                }
            }
        }

        public void UpdateTokenMaterialColor(int cardID, Color color)
        {
            for (int i = 0; i < TokenViews.Count; i++)
            {
                if (TokenViews[i].CardID == cardID)
                {
                    TokenControllers[i].SetMaterialColor(color);
                    return;
                }
            }
        }

        /// <summary>
        /// Only tokens in the current view list are cleared; hidden pooled ones keep their state.
        /// </summary>
        public void ClearHighlights()
        {
            for (int i = 0; i < TokenViews.Count; i++)
            {
                TokenControllers[i].SetHighlight(Color.clear);
            }
        }

        public void ClearMaterialColors()
        {
            for (int i = 0; i < TokenViews.Count; i++)
            {
                TokenControllers[i].ResetMaterialColor();
            }
        }

        /// <summary>
        /// Width and depth are the scaled token size; with the shown parameters that is 0.84 ×
        /// 0.63. Unlike the animation lookups, a missing card throws.
        /// </summary>
        public Rect GetTokenXZQuad(int cardID)
        {
            for (int i = 0; i < TokenViews.Count; i++)
            {
                if (TokenViews[i].CardID == cardID)
                {
                    var pos = GetTokenPos(HasLocation, TokenViews.Count, i);
                    return new Rect(
                        pos.x,
                        pos.z,
                        BoardViewParameters.TokenLocalScale.x * BoardViewParameters.TokenSizeXZ.x,
                        BoardViewParameters.TokenLocalScale.z * BoardViewParameters.TokenSizeXZ.y);
                }
            }

            throw new ArgumentException($"Card ID {cardID} not found in token stack");
        }

        /// <summary>
        /// The leaving token is hidden at once, and the others slide to their slots in a layout one
        /// token smaller. For example, with 4 tokens and tokenIdx 1, token 0 stays at slot 0 while
        /// tokens 2 and 3 move to slots 1 and 2 of a 3-token layout. TokenViews is not changed
        /// here.
        /// </summary>
        public Tween AnimateTokenHavingLeft(int tokenIdx, float duration)
        {
            var sequence = DOTween.Sequence();

            for (int i = 0; i < TokenViews.Count; i++)
            {
                if (i == tokenIdx)
                {
                    TokenControllers[i].gameObject.SetActive(false);
                }
                else
                {
                    int newCount = TokenViews.Count - 1;
                    int newIdx = i + (i > tokenIdx ? -1 : 0);
                    var toPos = GetTokenPos(HasLocation, newCount, newIdx);
                    sequence.Join(TokenControllers[i].transform.DOLocalMove(toPos, duration).SetEase(Ease.InOutSine));
                }
            }

            return sequence;
        }

        /// <summary>
        /// Expects TokenViews to already end with the arriving card. Its start point is computed in
        /// the source cell's layout and shifted by cellOffset. From() jumps it there and tweens it
        /// back to its current local position. While it moves, it gets index
        /// MaxExpectedTokensInStack; UpdateToken afterwards restores its real index.
        /// </summary>
        public async Task AnimateLastTokenMovingHereAsync(Vector3 cellOffset, bool srcHasLocation, int srcNumTokens, int srcTokenIdx, bool isPlayerToken)
        {
            var animation = AnimateDownardTokensShuffle();

            TokenControllers[TokenViews.Count - 1].SetTokenIndexInStack(BoardViewParameters.MaxExpectedTokensInStack);

            var fromPos = GetTokenPos(srcHasLocation, srcNumTokens, srcTokenIdx) + cellOffset;
            float dur = isPlayerToken
                ? ViewParameters.Animation_PlayerTokenMovement_Duration
                : ViewParameters.Animation_TokenMovement_Duration;
            animation.Join(TokenControllers[TokenViews.Count - 1].transform.DOLocalMove(fromPos, dur).From().SetEase(Ease.InOutSine));

            await animation.WaitForCompletionAsync();
            TokenControllers[TokenViews.Count - 1].UpdateToken(TokenViews.Last(), TokenViews.Count - 1);
        }

        /// <summary>
        /// The new last token drops from Animation_TokenBeingPlayed_Height above its slot while
        /// fading from 0 to 1. The other tokens shuffle in the same way as when a token moves here.
        /// </summary>
        public async Task AnimateLastTokenBeingPlayedHereAsync(bool isPlayerToken)
        {
            var animation = AnimateDownardTokensShuffle();

            TokenControllers[TokenViews.Count - 1].SetTokenIndexInStack(BoardViewParameters.MaxExpectedTokensInStack);

            var toPos = TokenControllers[TokenViews.Count - 1].transform.localPosition +
                new Vector3(0, ViewParameters.Animation_TokenBeingPlayed_Height, 0);
            float dur = isPlayerToken
                ? ViewParameters.Animation_PlayerTokenMovement_Duration
                : ViewParameters.Animation_TokenMovement_Duration;
            animation.Join(TokenControllers[TokenViews.Count - 1].transform.DOLocalMove(toPos, dur).From().SetEase(Ease.InOutSine));
            animation.Join(TokenControllers[TokenViews.Count - 1].AnimateOpacity(0, 1, dur));

            await animation.WaitForCompletionAsync();
            TokenControllers[TokenViews.Count - 1].UpdateToken(TokenViews.Last(), TokenViews.Count - 1);
        }

        public async Task AnimateTokenBeingRemovedAsync(int tokenIdx)
        {
            var animation = DOTween.Sequence();

            var toScale = new Vector3(0.75f, 1f, 0.75f); // Relative to (0.84, 1, 0.84)
            float dur = ViewParameters.Animation_TokenRemoved_Duration;
            animation.Join(TokenControllers[tokenIdx].transform.DOScale(toScale, dur).SetEase(Ease.InSine));
            animation.Join(TokenControllers[tokenIdx].AnimateOpacity(1, 0, dur));

            await animation.WaitForCompletionAsync();

            // Resets to the default token scale after the shrink, so a reused controller starts
            // full size; the token is not hidden here.
            TokenControllers[tokenIdx].transform.localScale = new Vector3(0.84f, 1f, 0.84f);
        }

        public async Task AnimateTokenTintColorAsync(int cardID, Color startColor, Color endColor, float duration)
        {
            for (int i = 0; i < TokenViews.Count; i++)
            {
                if (TokenViews[i].CardID == cardID)
                {
                    // Only the first token with this card ID animates, and the task completes when
                    // its tint tween completes.
                    await TokenControllers[i].AnimateTintColor(startColor, endColor, duration).WaitForCompletionAsync();
                    return;
                }
            }

            // Allow this to fail silently. This can happen if the tooltip controller tries to animate a token that doesn't exist.
        }

        public async Task AnimateTokenPulseHighlightAsync(int cardID, Color color)
        {
            for (int i = 0; i < TokenViews.Count; i++)
            {
                if (TokenViews[i].CardID == cardID)
                {
                    await TokenControllers[i].AnimatePulseHighlight(color).WaitForCompletionAsync();
                    return;
                }
            }

            // Allow this to fail silently. This can happen if the tooltip controller tries to animate a token that doesn't exist.
        }

        public async Task AnimateTokenConicalParticleBurstAsync(int cardID, Color color, bool isReversed)
        {
            for (int i = 0; i < TokenViews.Count; i++)
            {
                if (TokenViews[i].CardID == cardID)
                {
                    await TokenControllers[i].AnimateConicalParticleBurstAsync(color, isReversed);
                    return;
                }
            }

            // Allow this to fail silently. This can happen if the tooltip controller tries to animate a token that doesn't exist.
        }


        /// <summary>
        /// Spreads tokens evenly along a diagonal of the chosen area, from the left and far-Z edge
        /// for index 0 to the right and near-Z edge for the last index. Example: on a location with
        /// 3 tokens, token size 0.84 × 0.63 gives xIncr = (1.68 − 0.84) / 2 = 0.42 and yIncr =
        /// (1.13 − 0.63) / 2 = 0.25. Index 1 then sits at x = −0.42, y = 0.02 and z = −0.26 + 1.13
        /// − 0.63 − 0.25 = −0.01.
        /// </summary>
        private Vector3 GetTokenPos(bool hasLocation, int numTokens, int tokenIdx)
        {
            float xOffset;
            float xAreaSize;
            float yOffset;
            float yAreaSize;

            // Handles the single-token case by using the positions as if there are three tokens
            if (numTokens == 1)
            {
                // Avoids dividing by zero in the increments below and centres a lone token,
                // including its layer height.
                numTokens = 3;
                tokenIdx = 1;
            }

            float tokenX = BoardViewParameters.TokenSizeXZ.x * BoardViewParameters.TokenLocalScale.x;
            float tokenZ = BoardViewParameters.TokenSizeXZ.y * BoardViewParameters.TokenLocalScale.z;

            if (!hasLocation)
            {
                xOffset = BoardViewParameters.TokenStackAreaXZInEmptyCell.x;
                xAreaSize = BoardViewParameters.TokenStackAreaXZInEmptyCell.width;
                yOffset = BoardViewParameters.TokenStackAreaXZInEmptyCell.y;
                yAreaSize = BoardViewParameters.TokenStackAreaXZInEmptyCell.height;
            }
            else
            {
                xOffset = BoardViewParameters.TokenStackAreaXZ.x;
                xAreaSize = BoardViewParameters.TokenStackAreaXZ.width;
                yOffset = BoardViewParameters.TokenStackAreaXZ.y;
                yAreaSize = BoardViewParameters.TokenStackAreaXZ.height;
            }

            float xIncr = (xAreaSize - tokenX) / (numTokens - 1);
            float x = xOffset + xIncr * tokenIdx;

            float y = (tokenIdx + 1) * BoardViewParameters.YSpacingBetweenLayers;

            float yIncr = (yAreaSize - tokenZ) / (numTokens - 1);
            float z = yOffset + yAreaSize - tokenZ - yIncr * tokenIdx;

            return new Vector3(x, y, z);
        }

        /// <summary>
        /// Every token except the last tweens From its slot in a layout one token smaller, so
        /// existing tokens appear to slide aside for the newcomer. Going from 1 to 2 tokens, the
        /// old token starts from the centred single-token position.
        /// </summary>
        private Sequence AnimateDownardTokensShuffle()
        {
            var sequence = DOTween.Sequence();

            int newIdx = TokenViews.Count - 1;
            for (int i = 0; i < newIdx; i++)
            {
                var fromPos = GetTokenPos(HasLocation, newIdx, i);
                float dur = ViewParameters.Animation_TokenArrivingShuffle_Duration;
                var animation = TokenControllers[i].transform.DOLocalMove(fromPos, dur).From().SetEase(Ease.InOutSine);
                sequence.Join(animation);
            }

            return sequence;
        }
    }
}
