/*
 * One cell's token stack. It relays mouse events for its tokens and rebuilds from the cell's token
 * views along with whether a location is present. It highlights and tints tokens by card ID, and
 * animates arrivals, plays, removals, departures, tint fades, pulses and particle bursts.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DG.Tweening;
using Telmetra.Thronedream.ViewModel.State;
using UnityEngine;

namespace Telmetra.Thronedream.View.Board
{
    /// <summary>
    /// The tokens standing in one board cell.
    /// </summary>
    public interface IBoardTokenStack
    {
        event Action<CardView> OnCardMouseEnter;
        event Action<CardView> OnCardMouseExit;
        event Action<CardView> OnCardMouseDown;

        void UpdateStack(bool hasLocation, IReadOnlyList<CardView> tokenViews);

        void UpdateTokenHighlight(int cardID, Color color);

        void UpdateTokenMaterialColor(int cardID, Color color);

        void ClearHighlights();

        void ClearMaterialColors();

        Rect GetTokenXZQuad(int cardID);

        /// <summary>
        /// Unlike the Task animations, this returns a DOTween Tween that the caller runs or
        /// combines itself.
        /// </summary>
        Tween AnimateTokenHavingLeft(int tokenIdx, float duration);

        /// <summary>
        /// Takes the source cell's offset, whether that cell has a location, its token count and
        /// the token's index there, so the arrival can start from the token's old place.
        /// </summary>
        Task AnimateLastTokenMovingHereAsync(Vector3 cellOffset, bool srcHasLocation, int srcNumTokens, int srcTokenIdx, bool isPlayerToken);

        Task AnimateLastTokenBeingPlayedHereAsync(bool isPlayerToken);

        Task AnimateTokenBeingRemovedAsync(int tokenIdx);

        Task AnimateTokenTintColorAsync(int cardID, Color startColor, Color endColor, float duration);

        Task AnimateTokenPulseHighlightAsync(int cardID, Color color);

        Task AnimateTokenConicalParticleBurstAsync(int cardID, Color color, bool isReversed);
    }
}
