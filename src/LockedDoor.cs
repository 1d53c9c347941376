using UnityEngine;

// Force Unity to add an AudioSource to the object automatically if missing
[RequireComponent(typeof(AudioSource))]
public class LockedDoor : MonoBehaviour
{
    [Header("Effects")]
    public AudioClip unlockSound;

    private AudioSource audioSource;
    private Collider2D doorCollider;
    private SpriteRenderer spriteRenderer;

    /// <summary>
    /// Collider and sprite may sit on child objects, hence the child lookups.
    /// </summary>
    private void Awake()
    {
        // Automatically grab components from this object and its children
        audioSource = GetComponent<AudioSource>();
        doorCollider = GetComponentInChildren<Collider2D>();
        spriteRenderer = GetComponentInChildren<SpriteRenderer>();

        // Ensure game starts in locked state
        SetDoorState(true);
    }
    /// <summary>
    /// Unlocking hides the door and removes its collider rather than destroying it, so the audio
    /// source stays alive to play the sound.
    /// </summary>
    public void UnlockDoor()
    {
        SetDoorState(false);

        // Play unlock audio effect
        if (unlockSound != null && audioSource != null)
        {
            audioSource.PlayOneShot(unlockSound);
        }
    }

    private void SetDoorState(bool isLocked)
    {
        if (spriteRenderer != null) spriteRenderer.enabled = isLocked;
        if (doorCollider != null) doorCollider.enabled = isLocked;
    }
}
