using UnityEngine;

public class CursorManager : MonoBehaviour
{
    // Assign your cursor image here in the Inspector
    [SerializeField] private Texture2D cursorTexture;

    // This is the "hotspot" - the pixel in your image that will act as the click point.
    // For a crosshair, you want this to be the exact center.
    private Vector2 cursorHotspot;

    void Start()
    {
        // Calculate the center of the assigned cursor texture to use as the hotspot.
        cursorHotspot = new Vector2(cursorTexture.width / 2, cursorTexture.height / 2);

        // Set the cursor to our custom texture when this object becomes active.
        Cursor.SetCursor(cursorTexture, cursorHotspot, CursorMode.Auto);
    }

    void OnDisable()
    {
        // It's good practice to reset the cursor when the object is disabled
        // (e.g., when loading a new scene or if the character dies).
        Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
    }
}
