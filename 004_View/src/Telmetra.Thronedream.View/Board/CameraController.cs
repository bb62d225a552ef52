using DG.Tweening;
using Telmetra.Thronedream.Utility;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UIElements;

namespace Telmetra.Thronedream.View.Board;

public class CameraController : MonoBehaviour, ICameraController
{
    private static readonly Logger Logger = Logger<CameraController>.Instance;

    /// <summary>
    /// The units per second when the player zooms in or out
    /// </summary>
    private const float ZoomSpeed = 1f;

    /// <summary>
    /// The closest height the camera can zoom to from the board (along with the angle, this determines the distance)
    /// </summary>
    private const float MinHeight = 2f;

    /// <summary>
    /// The furthest height the camera can zoom to from the board (along with the angle, this determines the distance)
    /// </summary>
    private const float MaxHeight = 12f;

    // ----------- Non-constructor initialized fields -----------

    private Camera Camera;
    private IScalingService ScalingService;
    private IViewParameters ViewParameters;
    private IViewSettings ViewSettings;
    private Services.UIMouseService UIMouseService;
    private UIDocument UIDocument;

    /// <summary>
    /// Used to clamp camera movement so the camera doesn't center the aways from the middle of the board (and too far away).
    /// </summary>
    private float MinX;

    /// <summary>
    /// Used to clamp camera movement so the camera doesn't center the aways from the middle of the board (and too far away).
    /// </summary>
    private float MaxX;

    /// <summary>
    /// Used to clamp camera movement so the camera doesn't center the aways from the middle of the board (and too far away).
    /// </summary>
    private float MinZ;

    /// <summary>
    /// Used to clamp camera movement so the camera doesn't center the aways from the middle of the board (and too far away).
    /// </summary>
    private float MaxZ;

    /// <summary>
    /// If true, the camera will not respond to input.
    /// </summary>
    bool IsMovingCamera;

    // ----------- State of camera control -----------

    /// <summary>
    /// If true, the camera is currently being dragged with input
    /// </summary>
    private bool IsDragging = false;

    /// <summary>
    /// The point last recorded at mouse position, used for dragging the camera
    /// </summary>
    private Vector3 LastMousePosition;

    // ----------- Methods -----------

    void Start()
    {
        Camera = Camera.main;
    }

    void Update()
    {
        // While an animated move is running, drag and zoom input is ignored so it cannot fight the
        // tween.
        if (!IsMovingCamera)
        {
            HandleDrag();
            HandleZoom();
        }
    }

    internal void Initialize(
        IScalingService scalingService,
        IViewParameters viewParameters,
        IViewSettings viewSettings,
        Services.UIMouseService uiMouseService,
        UIDocument uiDocument)
    {
        ScalingService = scalingService;
        ViewParameters = viewParameters;
        ViewSettings = viewSettings;
        UIMouseService = uiMouseService;
        UIDocument = uiDocument;

        // The bounds clamp the camera's own X/Z, not the point it looks at. For example, BoardSize
        // (20, 10) allows X in [-10, 10] and Z in [-5, 5].
        MinX = -ViewParameters.BoardSize.x / 2;
        MaxX = ViewParameters.BoardSize.x / 2;
        MinZ = -ViewParameters.BoardSize.y / 2;
        MaxZ = ViewParameters.BoardSize.y / 2;
    }

    public void ResetCameraPosition()
    {
        // Rotation is reset first because the placement below works from the camera's current
        // forward, right and up vectors.
        Camera.main.transform.SetPositionAndRotation(
            position: new Vector3(0f, ViewParameters.StartingCameraDistance, 0f),
            rotation: Quaternion.Euler(x: ViewParameters.CameraRotationAroundX, y: 0f, z: 0f)
        );

        MoveCameraToFacePointImmediately(
            targetPoint: Vector3.zero,
            distance: ViewParameters.StartingCameraDistance,
            physicalRasterCoords: ViewParameters.BoardViewMidpointRaster);
    }

    public Vector2 GetPhysicalRasterPos(Vector3 worldPoint)
    {
        Vector3 unityPos = Camera.main.WorldToScreenPoint(worldPoint);
        Vector2 rasterPos = UnityHelper.ToPhysicalRasterCoords(unityPos);

        return rasterPos;
    }

    public Vector2 GetLogicalRasterPos(Vector3 worldPoint)
    {
        return ScalingService.InverseScale(GetPhysicalRasterPos(worldPoint));
    }

    public async Task MoveCameraToFaceCentroidIfNotInBoardViewAsync(params Vector3[] targetPoints)
    {
        // A null distance makes the move keep the camera's current height instead of zooming.
        await MoveCameraToFaceCentroidIfNotInRectAsync(
            rasterRect: ViewParameters.BoardViewRectRaster,
            rasterFocus: ViewParameters.BoardViewMidpointRaster,
            cameraDistance: ViewSettings.AnimationsCanChangeMapZoom ? ViewParameters.CameraDistanceOnAnimation : null,
            targetPoints: targetPoints
        );
    }

    private async Task MoveCameraToFaceCentroidIfNotInRectAsync(
        Rect rasterRect,
        Vector2 rasterFocus,
        float? cameraDistance,
        params Vector3[] targetPoints)
    {
        // With no target points the rect check passes, so the camera stays where it is.
        bool isInRect = true;
        for (int i = 0; i < targetPoints.Length; i++)
        {
            Vector3 unityPos = Camera.main.WorldToScreenPoint(targetPoints[i]);
            Vector2 rasterFocusPoint = UnityHelper.ToPhysicalRasterCoords(unityPos);

            // A single point outside the rect is enough to recentre on the centroid of all points.
            if (!rasterRect.Contains(rasterFocusPoint))
            {
                isInRect = false;
                break;
            }
        }

        if (!isInRect)
        {
            Vector3 position = Vector3.zero;
            for (int i = 0; i < targetPoints.Length; i++)
            {
                position += targetPoints[i];
            }
            Vector3 centroid = position / targetPoints.Length;

            await MoveCameraToFacePointAsync(
                targetPoint: centroid,
                rasterCoords: rasterFocus,
                distance: cameraDistance
            );
        }
    }

    public async Task MoveCameraToFaceCentroidAsync(Vector2 rasterCoords, params Vector3[] targetPoints)
    {
        // At least one point is needed, because the centroid divides by the count.
        Vector3 position = Vector3.zero;
        for (int i = 0; i < targetPoints.Length; i++)
        {
            position += targetPoints[i];
        }
        Vector3 centroid = position / targetPoints.Length;

        await MoveCameraToFacePointAsync(targetPoint: centroid, rasterCoords: rasterCoords);
    }

    public async Task MoveCameraToFaceCentroidAsync(Vector2 rasterCoords, float distance, params Vector3[] targetPoints)
    {
        Vector3 position = Vector3.zero;
        for (int i = 0; i < targetPoints.Length; i++)
        {
            position += targetPoints[i];
        }
        Vector3 centroid = position / targetPoints.Length;

        await MoveCameraToFacePointAsync(targetPoint: centroid, rasterCoords: rasterCoords, distance);
    }

    public void MoveCameraToFacePointImmediately(Vector3 targetPoint, float distance)
    {
        IsDragging = false;
        var mainCam = Camera.main;
        Vector3 cameraForward = mainCam.transform.forward;

        // Orientation is kept. The target ends up at screen centre, distance units ahead along
        // forward.
        mainCam.transform.position = targetPoint - cameraForward * distance;
    }

    public void MoveCameraToFacePointImmediately(Vector3 targetPoint, Vector2 physicalRasterCoords, float distance)
    {
        IsDragging = false;

        var mainCam = Camera.main;

        Vector2 unityScreenPoint = UnityHelper.ToPhysicalUnityCoords(physicalRasterCoords);
        // This is the offset from screen centre as a fraction of the screen, in [-0.5, 0.5]. A
        // point at three quarters of the width gives x = 0.25.
        Vector2 targetScreenPoint = new Vector2(unityScreenPoint.x / Screen.width, unityScreenPoint.y / Screen.height) - new Vector2(0.5f, 0.5f);

        // Get camera orientation vectors
        Vector3 cameraForward = mainCam.transform.forward;
        Vector3 cameraRight = mainCam.transform.right;
        Vector3 cameraUp = mainCam.transform.up;

        // Compute angles subtended by field of view
        float verticalFovRad = mainCam.fieldOfView * Mathf.Deg2Rad;
        // The horizontal FOV is derived from the vertical FOV and the aspect ratio. For example,
        // 60° vertical at 16:9 gives 2·atan(tan30°·1.778) ≈ 91.5°.
        float horizontalFovRad = 2f * Mathf.Atan(Mathf.Tan(verticalFovRad * 0.5f) * mainCam.aspect);

        // Compute angles for the off-screen point
        float horizontalAngle = targetScreenPoint.x * horizontalFovRad;
        // Each angle is taken as proportional to the screen offset times the full FOV on that
        // axis.
        float verticalAngle = targetScreenPoint.y * verticalFovRad;

        // Calculate direction from the camera to the angled point
        Vector3 directionToAngledPoint =
            Quaternion.AngleAxis(horizontalAngle * Mathf.Rad2Deg, cameraUp) *
            Quaternion.AngleAxis(verticalAngle * Mathf.Rad2Deg, -cameraRight) *
            cameraForward;

        float distanceToReachTarget;
        distanceToReachTarget = distance;

        // Update camera position to look at the target point while keeping the given distance
        Camera.main.transform.position = targetPoint - directionToAngledPoint * distanceToReachTarget;
    }

    private async Task MoveCameraToFacePointAsync(Vector3 targetPoint, Vector2 rasterCoords, float? distance = null)
    {
        IsDragging = false;
        // Input stays blocked until the tween below has finished.
        IsMovingCamera = true;
        var mainCam = Camera.main;

        Vector2 unityScreenPoint = UnityHelper.ToPhysicalUnityCoords(rasterCoords);
        Vector2 targetScreenPoint = new Vector2(unityScreenPoint.x / Screen.width, unityScreenPoint.y / Screen.height) - new Vector2(0.5f, 0.5f);

        // Get camera orientation vectors
        Vector3 cameraForward = mainCam.transform.forward;
        Vector3 cameraRight = mainCam.transform.right;
        Vector3 cameraUp = mainCam.transform.up;

        // Compute angles subtended by field of view
        float verticalFovRad = mainCam.fieldOfView * Mathf.Deg2Rad;
        float horizontalFovRad = 2f * Mathf.Atan(Mathf.Tan(verticalFovRad * 0.5f) * mainCam.aspect);

        // Compute angles for the off-screen point
        float horizontalAngle = targetScreenPoint.x * horizontalFovRad;
        float verticalAngle = targetScreenPoint.y * verticalFovRad;

        // Calculate direction from the camera to the angled point
        Vector3 directionToAngledPoint =
            Quaternion.AngleAxis(horizontalAngle * Mathf.Rad2Deg, cameraUp) *
            Quaternion.AngleAxis(verticalAngle * Mathf.Rad2Deg, -cameraRight) *
            cameraForward;

        // Calculate the distance along the camera direction to intersect the plane
        float distanceToReachTarget;
        if (!distance.HasValue)
        {
            float cameraHeight = mainCam.transform.position.y;
            // The distance is solved so the camera keeps its current height. With camera y = 10,
            // target y = 0 and direction y = -0.5, this gives 20, and the new y is 0 + 0.5·20 =
            // 10.
            distanceToReachTarget = (targetPoint.y - cameraHeight) / directionToAngledPoint.y;
        }
        else
        {
            distanceToReachTarget = distance.Value;
        }

        // Update camera position to look at the target point while keeping the calculated distance
        Vector3 newCameraPosition = targetPoint - directionToAngledPoint * distanceToReachTarget;
        float moveDistance = Vector3.Distance(Camera.main.transform.position, newCameraPosition);
        // The duration grows with the distance at 0.75 s per unit, so 8 units takes 6 s before
        // DOTween's global timeScale is applied.
        await Camera.main.transform.DOMove(newCameraPosition, moveDistance * 0.75f, false).SetEase(Ease.InOutSine).WaitForCompletionAsync();
        IsMovingCamera = false;
    }

    /// <summary>
    /// Handles camera panning via right-click drag.
    /// </summary>
    private void HandleDrag()
    {
        // A drag can only start off the UI. Release is checked without that condition, so letting
        // go over the UI still ends the drag.
        if (Input.GetMouseButtonDown(1) && !UIMouseService.IsPointerOverUI(UIDocument)) // Right-click initiates drag
        {
            IsDragging = true;
            LastMousePosition = Input.mousePosition;
        }

        if (Input.GetMouseButtonUp(1)) // Right-click released
        {
            IsDragging = false;
        }

        // Move camera parallel to the XZ-plane based on mouse movement
        if (IsDragging)
        {
            Vector3 currentMousePosition = Input.mousePosition;
            Ray oldRay = Camera.ScreenPointToRay(LastMousePosition);
            Ray newRay = Camera.ScreenPointToRay(currentMousePosition);
            Plane plane = new Plane(Vector3.up, 0f); // The plane that we will place axis vectors on

            // Both rays must hit the y = 0 plane. A ray above the horizon skips the move for this
            // frame.
            if (plane.Raycast(oldRay, out float oldDistance) && plane.Raycast(newRay, out float newDistance))
            {
                Vector3 aOld = oldRay.GetPoint(oldDistance);
                Vector3 aNew = newRay.GetPoint(newDistance);
                // Moving by old minus new keeps the ground point under the cursor fixed under it,
                // giving a grab-and-pull feel.
                Vector3 delta = aOld - aNew;

                Vector3 newCameraPosition = Camera.transform.position + delta;
                // Only X and Z are clamped, so dragging never changes height.
                newCameraPosition = new Vector3(
                    Mathf.Clamp(newCameraPosition.x, MinX, MaxX),
                    newCameraPosition.y,
                    Mathf.Clamp(newCameraPosition.z, MinZ, MaxZ)
                );
                Camera.transform.SetPositionAndRotation(newCameraPosition, Camera.transform.rotation);
            }

            // The position is recorded even when the raycast failed, so the next frame does not
            // jump.
            LastMousePosition = currentMousePosition;
        }
    }

    /// <summary>
    /// Handles camera zooming via scroll wheel.
    /// </summary>
    private void HandleZoom()
    {
        // Scrolling over the UI does not zoom the board.
        if (UIMouseService.IsPointerOverUI(UIDocument)) { return; }

        float scroll = Input.mouseScrollDelta.y;
        if (scroll == 0f) return;

        Ray ray = Camera.ScreenPointToRay(Input.mousePosition);

        // Find point of intersection between scroll wheel ray and scene
        Plane plane = new Plane(Vector3.up, 0f); // The plane that we will place axis vectors on
        if (plane.Raycast(ray, out float distance))
        {
            Vector3 clickPoint = ray.GetPoint(distance);

            // Calculate zoom direction, vector going from camera towards click point
            Vector3 direction = (clickPoint - Camera.transform.position).normalized;

            // Adjust the zoom distance based on scroll
            float zoomAmount = scroll * ZoomSpeed * 0.1f;
            // Each scroll unit changes the distance to the cursor's ground point by 10%. At
            // distance 10, +1 gives 9 and -1 gives 11.
            float newDistance = Vector3.Distance(Camera.transform.position, clickPoint) * (1f - zoomAmount);

            // Clamp distance to prevent excessive zooming
            newDistance = Mathf.Clamp(newDistance, MinHeight / Mathf.Sin(80 * Mathf.Deg2Rad), MaxHeight / Mathf.Sin(80 * Mathf.Deg2Rad));

            // Move the camera along the zoom direction
            Vector3 newCameraPosition = clickPoint - direction * newDistance;
            // After clamping, the camera may no longer lie on the ray through the cursor point.
            newCameraPosition = new Vector3(
                Mathf.Clamp(newCameraPosition.x, MinX, MaxX),
                newCameraPosition.y,
                Mathf.Clamp(newCameraPosition.z, MinZ, MaxZ)
            );
            Camera.transform.SetPositionAndRotation(newCameraPosition, Camera.transform.rotation);
        }
    }
}
