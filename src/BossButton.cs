/*
 * Turns on an assigned boss object when the player, standing inside this trigger, performs the
 * interact action. The trigger callbacks track the player's presence in playerIsNear, and
 * hasBeenTriggered limits activation to one success.
 */
using UnityEngine;
using UnityEngine.InputSystem; // Required for new Input System
using UnityEngine.UI;

[RequireComponent(typeof(Collider2D), typeof(AudioSource), typeof(SpriteRenderer))]
public class BossButton : MonoBehaviour
{
    [Header("References")]
    public GameObject bossToActivate; // Drag your Boss GameObject here
    public AudioClip interactSound;   // Drag your 8-bit click sound here
    private AudioSource audioSource;
    

    private bool playerIsNear = false;
    private bool hasBeenTriggered = false;

    private SpriteRenderer spriteRenderer;

    private void Awake()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        audioSource = GetComponent<AudioSource>();

    }

    // This function is called by the Unity Input System
    public void OnInteract(InputAction.CallbackContext context)
    {
        // Only the performed phase counts, so the start and cancel callbacks from the same action
        // do nothing.
        if (context.performed && playerIsNear && !hasBeenTriggered)
        {
            if (bossToActivate != null)
            {
                
                bossToActivate.SetActive(true);
                audioSource.PlayOneShot(interactSound);
                spriteRenderer.color = Color.green;
                
            }
            // The button locks even when no boss is assigned, so a missing reference cannot be
            // retried.
            hasBeenTriggered = true;
            this.enabled = false;
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag("Player"))
        {
            playerIsNear = true;
        }
    }
    private void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.CompareTag("Player"))
        {
            playerIsNear = false;
        }
    }
}
