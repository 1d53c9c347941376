/*
 * Moves a camera target toward the mouse's world position, keeps it within maxDistance of this
 * object, and eases it there each frame.
 */
using UnityEngine;

public class CameraTargetController : MonoBehaviour
{
    [Header("References")]
    public Transform cameraTarget;

    [Header("Settings")]
    [Tooltip("How camera can move from the player.")]
    public float maxDistance = 5f;
    [Tooltip("How smoothly camera follows the cursor.")]
    public float smoothing = 5f;

    private Camera mainCamera;

    void Start()
    {
        mainCamera = Camera.main;
    }

    void Update()
    {
        if (cameraTarget == null) return;

        Vector3 mousePosition = mainCamera.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, mainCamera.transform.position.z - transform.position.z));
        // The point is flattened onto this object's plane so that the offset stays
        // two-dimensional.
        mousePosition.z = transform.position.z;

        // Calculate direction and clamp distance
        Vector3 directionFromPlayer = mousePosition - transform.position;
        // Example: a cursor 8 units right with maxDistance 5 gives an offset of 5; the Lerp then
        // closes smoothing times deltaTime of the gap, about 8% at 60 fps.
        Vector3 clampedOffset = Vector3.ClampMagnitude(directionFromPlayer, maxDistance);

        Vector3 desiredTargetPosition = transform.position + clampedOffset;
        cameraTarget.position = Vector3.Lerp(cameraTarget.position, desiredTargetPosition, smoothing * Time.deltaTime);
    }
}
