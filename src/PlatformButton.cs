/*
 * Lets the player send a platform toward its other end. Trigger enter and exit track whether the
 * player is in range, and an input action performed while in range calls ActivatePlatform.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class PlatformButton : MonoBehaviour
{
    public MovingPlatform platformToActivate;
    private bool playerIsNear = false;

    public void OnInteract(InputAction.CallbackContext context)
    {
        if (context.performed && playerIsNear)
        {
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
