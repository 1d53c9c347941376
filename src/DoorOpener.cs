/*
 * A one-shot switch. While an object tagged Player is inside its trigger collider, the first
 * performed interact input unlocks each assigned LockedDoor. If a clip is set, it also plays that
 * clip and tints the sprite green, and then the component disables itself. The trigger callbacks
 * keep playerIsNear current, and hasBeenTriggered stops a second use.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

[RequireComponent(typeof(Collider2D), typeof(AudioSource), typeof(SpriteRenderer))]
public class DoorOpener : MonoBehaviour
{
    [Header("References")]
    public List<LockedDoor> doorsToOpen = new List<LockedDoor>();
    public AudioClip interactSound;

    private AudioSource audioSource;
    private bool playerIsNear = false;
    private bool hasBeenTriggered = false;
    private SpriteRenderer spriteRenderer;

    void Awake()
    {
        
        spriteRenderer = GetComponent<SpriteRenderer>();
        audioSource = GetComponent<AudioSource>();
        // Trigger callbacks only fire when the collider is a trigger; otherwise playerIsNear never
        // becomes true and the switch cannot be used.
        if (!GetComponent<Collider2D>().isTrigger) Debug.LogWarning("The collider on the DoorOpener is not set to 'Is Trigger'.", gameObject);
    }

    // Called by Unity's Input System
    public void OnInteract(InputAction.CallbackContext context)
    {
        if (context.performed && playerIsNear && !hasBeenTriggered)
        {
            // Set before the doors are handled, so the press counts as used even when the list is
            // empty; null entries are skipped.
            hasBeenTriggered = true;
            if (doorsToOpen.Count > 0)
            {
                foreach (var door in doorsToOpen)
                {
                    if (door != null) door.UnlockDoor();
                }
            }
            else { Debug.LogWarning("No doors are assigned to this DoorOpener trigger.", gameObject); }
            if (audioSource != null && interactSound != null) { audioSource.PlayOneShot(interactSound); spriteRenderer.color =  Color.green;}
            this.enabled = false; // Disable this script after it's used
        }
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag("Player")) playerIsNear = true;
    }

    void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.CompareTag("Player")) playerIsNear = false;
    }
}
