using System;
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
[RequireComponent(typeof(Animator))]
[RequireComponent(typeof(Rigidbody2D))]
public class RileyScript : MonoBehaviour
{
    public Transform playerTarget;

    /// <summary>
    /// Default offset puts the companion behind and above a right-facing player; x is mirrored on
    /// flip.
    /// </summary>
    public Vector3 offset = new Vector3(-0.75f, 1f, 0f);

    // Height offset range
    public float minHeightOffset = 0.8f;
    public float maxHeightOffset = 1.5f;

    public float followSpeed = 7f;
    public float bobSpeed = 2f;
    public float bobHeight = 0.2f;

    [Header("Death Settings")]
    public Sprite deadSprite;
    public float bounceForce = 5f;
    public float gravityMultiplier = 2f;

    [Tooltip("How much velocity is retained on bounce. 0 = no bounce, 1 = perfect bounce.")]
    [Range(0f, 1f)] public float bounciness = 0.6f;
    [Tooltip("Set this to the layer your ground objects are on.")]
    public LayerMask groundLayer;

    private Vector3 targetPosition;
    private float baseOffsetX;
    private bool wasFacingRight = true;
    private bool isCurrentlyFacingRight = true;

    private SpriteRenderer spriteRenderer;
    private Animator animator;
    private bool isDead = false;
    private Rigidbody2D rb;
    private Vector2 lastVelocity;

    void Start()
    {
        // Keeps the authored x so mirroring toggles its sign instead of accumulating.
        baseOffsetX = offset.x;
        spriteRenderer = GetComponent<SpriteRenderer>();
        animator = GetComponent<Animator>();

        rb = GetComponent<Rigidbody2D>();
        // Kinematic while alive so Update drives position; death switches it to Dynamic.
        rb.bodyType = RigidbodyType2D.Kinematic;
    }

    void OnEnable()
    {
        PlayerHealth.OnPlayerDied += HandlePlayerDied;
    }

    void OnDisable()
    {
        PlayerHealth.OnPlayerDied -= HandlePlayerDied;
    }

    void Update()
    {
        if (playerTarget == null || isDead) return;

        isCurrentlyFacingRight = playerTarget.localScale.x > 0;

        // Randomize height offset on flip
        if (isCurrentlyFacingRight != wasFacingRight)
        {
            // Flip detected, pick a new random height
            offset.y = UnityEngine.Random.Range(minHeightOffset, maxHeightOffset);
        }

        // Determine offset and sprite flip based on this frame's state
        if (isCurrentlyFacingRight)
        {
            offset.x = baseOffsetX;
            spriteRenderer.flipX = false;
        }
        else
        {
            offset.x = -baseOffsetX;
            spriteRenderer.flipX = true;
        }

        // 1. Calculate the target position from the player and the offset.
        Vector3 horizontalTarget = playerTarget.position + offset;

        // 2. Calculate the VERTICAL bob using a sine wave.
        float yPos = Mathf.Sin(Time.time * bobSpeed) * bobHeight;

        // 3. Combine the target position with the independent vertical bob.
        targetPosition = horizontalTarget + new Vector3(0, yPos, 0);

        // 4. Move towards the new, combined target position.
        transform.position = Vector3.Lerp(
            transform.position,
            targetPosition,
            Time.deltaTime * followSpeed
        );

        wasFacingRight = isCurrentlyFacingRight;

        float distance = Vector3.Distance(transform.position, targetPosition);
        // Distance to the target stands in for speed, so the animation calms as the companion
        // catches up.
        animator.SetFloat("speed", distance);
    }


    void FixedUpdate()
    {
        // When dead, we need to store the velocity from the physics system.
        if (isDead)
        {
            // Stores pre-impact velocity; in OnCollisionEnter2D the body velocity may already be
            // changed by the contact.
            lastVelocity = rb.linearVelocity;
        }
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        // This check ensures we ONLY bounce off walls/floor when dead.
        // It uses a bitwise operation to see if the collided object is on the right layer.
        if (isDead && (groundLayer.value & (1 << collision.gameObject.layer)) != 0)
        {
            // The contact point's normal tells us the angle of the surface we hit.
            Vector2 contactNormal = collision.contacts[0].normal;

            // Use Reflect() to calculate the new velocity based on the surface normal.
            Vector2 reflectedVelocity = Vector2.Reflect(lastVelocity, contactNormal);

            // Apply the new velocity, scaled by our bounciness setting.
            rb.linearVelocity = reflectedVelocity * bounciness;
        }
    }

    void HandlePlayerDied()
    {
        isDead = true;
        // Disabled so the animator does not overwrite the dead sprite.
        animator.enabled = false;
        if (deadSprite != null) { spriteRenderer.sprite = deadSprite; }

        if (rb != null)
        {
            rb.bodyType = RigidbodyType2D.Dynamic;
            rb.gravityScale = gravityMultiplier;

            if (isCurrentlyFacingRight)
            {
                rb.linearVelocity = new Vector2(bounceForce, -bounceForce);
            }
            else if (!isCurrentlyFacingRight)
            {
                rb.linearVelocity = new Vector2(-bounceForce, -bounceForce);
            }
        }
    }
}
