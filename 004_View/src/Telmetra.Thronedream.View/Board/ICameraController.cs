/*
 * Camera control: resetting the camera and projecting world points to logical raster positions. It
 * also makes awaitable moves that face the centroid of given points, optionally at a raster
 * position and distance, or only when not already in board view.
 */
using System.Threading.Tasks;
using UnityEngine;

namespace Telmetra.Thronedream.View.Board
{
    public interface ICameraController
    {
        void ResetCameraPosition();

        Vector2 GetLogicalRasterPos(Vector3 worldPoint);

        Task MoveCameraToFaceCentroidIfNotInBoardViewAsync(params Vector3[] targetPoints);

        Task MoveCameraToFaceCentroidAsync(Vector2 rasterCoords, params Vector3[] targetPoints);

        Task MoveCameraToFaceCentroidAsync(Vector2 rasterCoords, float distance, params Vector3[] targetPoints);
    }
}
