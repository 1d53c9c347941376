/*
 * Shows or blocks a passage: locking turns on the door's sprite and collider, and unlocking turns
 * both off. Each change plays its optional clip through the required AudioSource. Awake finds both
 * parts and starts the door open, so it stays passable until something calls LockDoor.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class ArenaDoor : MonoBehaviour
{
    [Header("Effects")]
    public AudioClip lockSound;
    public AudioClip unlockSound;

    private AudioSource audioSource;
    private Collider2D doorCollider;
    private SpriteRenderer spriteRenderer;

    void Awake()
    {
        audioSource = GetComponent<AudioSource>();
        // Both parts are searched in children as well, so they may sit on a child object; if
        // either is missing, the component turns itself off.
        doorCollider = GetComponentInChildren<Collider2D>();
        spriteRenderer = GetComponentInChildren<SpriteRenderer>();
        if (spriteRenderer == null || doorCollider == null) { Debug.LogError("ArenaDoor is missing a required component (SpriteRenderer or Collider2D).", gameObject); enabled = false; return; }
        SetDoorState(false);
    }

    public void LockDoor()
    {
        SetDoorState(true);
        if (lockSound != null && audioSource != null) audioSource.PlayOneShot(lockSound);
    }

    public void UnlockDoor()
    {
        SetDoorState(false);
        if (unlockSound != null && audioSource != null) audioSource.PlayOneShot(unlockSound);
    }

    /// <summary>
    /// True makes the door visible and solid; false makes it hidden and passable.
    /// </summary>
    private void SetDoorState(bool isLocked)
    {
        if (spriteRenderer != null) spriteRenderer.enabled = isLocked;
        if (doorCollider != null) doorCollider.enabled = isLocked;
    }
}
