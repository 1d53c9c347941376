/*
 * Moves a kinematic body between two points whenever ActivatePlatform is called. FixedUpdate steps
 * the body toward targetPosition and records Velocity. Update compares the transform with that
 * target to switch the sprite, looping sound and smoke. IsAudioPlaying serves as the moving flag
 * that IsMoving reports and that the fade coroutine watches. Players touching the platform are
 * parented to it so they ride along.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(Rigidbody2D))]
public class MovingPlatform : MonoBehaviour
{
    [Header("Movement")]
    public Transform startPoint;
    public Transform endPoint;
    public float speed = 2f;

    [Header("Sprites")]
    public Sprite idleSprite;
    public Sprite movingSprite;

    [Header("Audio")]
    public AudioClip elevatorSound;
    public float fadeDuration = 1f;
    private AudioSource audioSource;
    /// <summary>
    /// Set in the first frame the platform is away from its target and cleared in the frame it
    /// arrives, so start and stop effects each play once per trip.
    /// </summary>
    private bool IsAudioPlaying;

    [Header("Particle FX")]
    public ParticleSystem smokeFX;

    private Vector3 targetPosition;
    private SpriteRenderer spriteRenderer;
    private Rigidbody2D rb;
    private Vector2 lastPosition;

    public Vector2 Velocity { get; private set; }

    void Start()
    {
        IsAudioPlaying = false;
        audioSource = GetComponent<AudioSource>();
        spriteRenderer = GetComponent<SpriteRenderer>();
        rb = GetComponent<Rigidbody2D>();
        // Kinematic, so MovePosition drives it and collisions cannot push it off its path.
        rb.bodyType = RigidbodyType2D.Kinematic;

        transform.position = startPoint.position;
        // The target starts equal to the start point, so the platform rests until activated.
        targetPosition = startPoint.position;
        lastPosition = rb.position;
    }

    void Update()
    {
        // --- Visual + Audio Logic ---
        if (transform.position == targetPosition)
        {
            spriteRenderer.sprite = idleSprite;
            if (IsAudioPlaying)
            {
                // Smoke plays on arrival as well as on departure.
                smokeFX.Play();
                IsAudioPlaying = false;
                StartCoroutine(FadeOutSound());
            }
        }
        else
        {
            if (!IsAudioPlaying)
            {
                smokeFX.Play();
                audioSource.clip = elevatorSound;
                audioSource.loop = true;
                audioSource.Play();
                IsAudioPlaying = true;
            }
            spriteRenderer.sprite = movingSprite;
        }
    }

    void FixedUpdate()
    {
        // --- Physics Movement ---
        Vector3 nextPosition = Vector3.MoveTowards(rb.position, targetPosition, speed * Time.fixedDeltaTime);
        // Each physics tick moves at most speed * fixedDeltaTime. At speed 2 and 0.02 s that is
        // 0.04 units, so a 4-unit trip takes 100 ticks, about 2 s.
        rb.MovePosition(nextPosition);

        // Track velocity so other objects (like the player) can ride it
        Velocity = (rb.position - lastPosition) / Time.fixedDeltaTime;
        lastPosition = rb.position;
    }

    public void ActivatePlatform()
    {
        // The Vector2 casts compare only x and y. From the end point it heads back to the start.
        // From anywhere else, including mid-trip, it heads to the end.
        if ((Vector2)transform.position == (Vector2)endPoint.position)
        {
            targetPosition = startPoint.position;
        }
        else
        {
            targetPosition = endPoint.position;
        }
    }

    // --- Player Parenting ---
    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.gameObject.CompareTag("Player"))
        {
            // Parent player to platform so they move with it
            collision.transform.SetParent(transform);
        }
    }

    private void OnCollisionExit2D(Collision2D collision)
    {
        if (collision.gameObject.CompareTag("Player"))
        {
            // Un-parent player when they step off
            collision.transform.SetParent(null);
        }
    }

    IEnumerator FadeOutSound()
    {
        float startVolume = audioSource.volume;
        // Volume drops by startVolume/fadeDuration per second, reaching zero in about fadeDuration
        // seconds, then is restored for the next trip; a trip that starts meanwhile ends the fade
        // and keeps its sound.
        while (audioSource.volume > 0 && !IsAudioPlaying)
        {
            audioSource.volume -= startVolume * Time.deltaTime / fadeDuration;
            yield return null;
        }
        // The sound stops only if no new trip began during the fade, but the volume is restored
        // either way.
        if (!IsAudioPlaying) audioSource.Stop();
        audioSource.volume = startVolume;
    }

    public bool IsMoving()
    {
        return IsAudioPlaying;
    }
}
