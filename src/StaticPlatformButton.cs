/*
 * Uses the same in-range interaction as the other button, plus a sprite showing whether the linked
 * platform is moving. Update polls IsMoving every frame, so the button lights while the platform
 * travels, whoever started it, and returns to idle once it arrives.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class StaticPlatformButton : MonoBehaviour
{
    public MovingPlatform platformToActivate;
    [Header("Button Sprites")]
    public Sprite idleSprite;    // Meant for UpButton
    public Sprite activeSprite;  // Meant for DownButton

    private bool playerIsNear = false;
    private SpriteRenderer spriteRenderer;

    void Start()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        spriteRenderer.sprite = idleSprite;
    }

    void Update()
    {
        // Visually highlight button based on linked platform's move state
        if (platformToActivate != null && platformToActivate.IsMoving())
        {
            spriteRenderer.sprite = activeSprite;
        }
        else
        {
            spriteRenderer.sprite = idleSprite;
        }
    }

    public void OnInteract(InputAction.CallbackContext context)
    {
        if (context.performed && playerIsNear)
        {
            // Pressing during a trip retargets the platform: from mid-trip it always heads to the
            // end point.
            platformToActivate.ActivatePlatform();
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("Player"))
        {
            playerIsNear = true;
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (other.CompareTag("Player"))
        {
            playerIsNear = false;
        }
    }
}
