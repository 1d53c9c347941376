/*
 * Drives a flying enemy through a loop: it chases the player, stops to charge with shake,
 * particles and sound, dashes in a fixed direction, then drifts through a cooldown back to
 * chasing. Update does nothing until the player comes within 25 units, then runs the current
 * state's update, which calls SwitchState to change state and reset the shared stateTimer.
 * SwitchState does each state's one-time entry work. Hits arrive through TakeDamage, which flashes
 * the sprite, knocks the drone back and calls Die at zero health.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


[RequireComponent(typeof(Rigidbody2D), typeof(Animator), typeof(AudioSource))]
public class AssaultDrone : MonoBehaviour, IDamageable
{
    private enum State { Chasing, Charging, Dashing, Cooldown }
    private State currentState;
    private int currentHealth;

    [Header("References")]
    public Transform player;
    private Rigidbody2D rb;
    private SpriteRenderer spriteRenderer;
    private Animator animator;
    private AudioSource audioSource;
    public LayerMask obstacleLayer;


    [Header("Health & Stats")]
    public int maxHealth = 8;
    public int contactDamage = 3;
    public float knockbackForce = 10f;

    [Header("Movement")]
    public float flySpeed = 5f;
    public float stoppingDistance = 6f;
    public float dampingSpeed = 5f;

    [Header("Charge Attack")]
    public float chargeDelay = 0.75f; // Warning time
    public float chargeSpeed = 18f;    // Dash force
    public float postChargeCooldown = 2f; // Time before next state
    public float dashAimHeightOffset = 2f; // Tweak this to make the aim higher
    public float deathAnimationDuration = 1.5f;

    [Header("Effects")]
    public ParticleSystem chargeParticleEffect;
    public ParticleSystem dashParticleEffect;
    public AudioClip chargeSound;
    public AudioClip dashSound;
    public AudioClip deathSound;
    public GameObject deathExplosionPrefab;

    /// <summary>
    /// Stays false until the player first comes within 25 units; after that only HandlePlayerDeath
    /// clears it.
    /// </summary>
    private bool isActive = false;
    /// <summary>
    /// Set only by Die; it stops Update, collision handling, further TakeDamage calls and the
    /// colour reset in FlashWhite.
    /// </summary>
    private bool isDying = false;
    private Vector2 dashDirection;
    /// <summary>
    /// Seconds spent in the current state; SwitchState zeroes it, and the Charging, Dashing and
    /// Cooldown updates add Time.deltaTime to it.
    /// </summary>
    private float stateTimer;
    private Color originalColor;


    /// <summary>
    /// Each entry rolls on its own at death, so several items can drop at once.
    /// </summary>
    public List<LootItem> lootTable = new List<LootItem>();

    // Handle player death
    void OnEnable()
    {
        // Paired with the unsubscribe in OnDisable; Die disables this component, which also
        // removes the handler.
        PlayerHealth.OnPlayerDied += HandlePlayerDeath;
    }

    void OnDisable()
    {
        PlayerHealth.OnPlayerDied -= HandlePlayerDeath;
    }

    void HandlePlayerDeath()
    {
        isActive = false;
        // With player null, Update returns at its first check, so the drone stays idle until
        // player is assigned again.
        player = null;
        // Stop the drone in its tracks
        if (rb != null) rb.linearVelocity = Vector2.zero;
        if (animator != null) animator.SetBool("isMoving", false);
    }


    void Start()
    {
        rb = GetComponent<Rigidbody2D>();
        spriteRenderer = GetComponent<SpriteRenderer>();
        animator = GetComponent<Animator>();
        audioSource = GetComponent<AudioSource>();
        currentHealth = maxHealth;
        rb.gravityScale = 0f;
        SwitchState(State.Chasing);

        originalColor = spriteRenderer.color;
    }

    void Update()
    {
        if (player == null || isDying) return;

        // --- Activation Logic ---
        if (!isActive)
        {
            // The 25-unit range is fixed here; once it is crossed, the drone stays active even if
            // the player moves away.
            if (Vector2.Distance(player.position, transform.position) < 25f)
            {
                isActive = true;
            }
            else
            {
                return; // Do nothing if player is too far away
            }
        }

        switch (currentState)
        {
            case State.Chasing: UpdateChasingState(); break;
            case State.Charging: UpdateChargingState(); break;
            case State.Dashing: UpdateDashingState(); break;
            case State.Cooldown: UpdateCooldownState(); break;
        }
        // isMoving is true only for Chasing and Dashing, so the animation idles while the drone
        // charges and cools down.
        animator.SetBool("isMoving", currentState == State.Chasing || currentState == State.Dashing);
    }

    private void SwitchState(State newState)
    {
        currentState = newState;
        stateTimer = 0f;

        if (newState == State.Chasing)
        {
            if (chargeParticleEffect != null) chargeParticleEffect.Stop();
            if (dashParticleEffect != null) dashParticleEffect.Stop();
        }
        else if (newState == State.Charging)
        {
            // Zeroing velocity holds the drone still so that ShakeEffect jitters it in place for
            // the whole chargeDelay.
            rb.linearVelocity = Vector2.zero;

            if (chargeSound != null) audioSource.PlayOneShot(chargeSound);

            StartCoroutine(ShakeEffect(chargeDelay, 0.1f));

            if (chargeParticleEffect != null) chargeParticleEffect.Play();
        }
        else if (newState == State.Dashing)
        {
            // We add an offset to the player's Y position to aim for the "head/torso"
            Vector3 targetPosition = player.position + (Vector3.up * dashAimHeightOffset);
            // The direction is fixed on entry, so the dash does not track the player. Example:
            // drone at (0,0), player at (3,-2) and offset 2 give target (3,0) and direction (1,0).
            dashDirection = (targetPosition - transform.position).normalized;

            if (chargeParticleEffect != null) chargeParticleEffect.Stop();
            if (dashParticleEffect != null) dashParticleEffect.Play();
            if (audioSource != null && dashSound != null) audioSource.PlayOneShot(dashSound);
        }
        else if (newState == State.Cooldown)
        {
            // Velocity is only damped, not zeroed,
            // so the momentum continues and it can drift away
            rb.linearVelocity = Vector2.Lerp(rb.linearVelocity, Vector2.zero, dampingSpeed * Time.fixedDeltaTime);

            if (dashParticleEffect != null) dashParticleEffect.Stop();
        }
    }

    // --- Communication ---
    // Passes this transform to the player as the knockback source
    void OnCollisionEnter2D(Collision2D collision)
    {
        // Contact counts only during a live dash, and a dash collision with anything ends the dash
        // early by switching to Cooldown.
        if (currentState != State.Dashing || isDying) return;

        PlayerHealth player = collision.gameObject.GetComponent<PlayerHealth>();
        if (player != null)
        {
            player.TakeDamage(contactDamage, transform);
        }
        switch (currentState)
        {
            case State.Dashing:
                PlayerHealth playerDashHit = collision.gameObject.GetComponent<PlayerHealth>();
                if (playerDashHit != null) playerDashHit.TakeDamage(contactDamage, transform);
                SwitchState(State.Cooldown);
                break;

            case State.Cooldown:
                // Touch Damage while drifting/braking
                if (rb.linearVelocity.magnitude > 0.1f)
                {
                    PlayerHealth playerBrakeHit = collision.gameObject.GetComponent<PlayerHealth>();
                    if (playerBrakeHit != null) playerBrakeHit.TakeDamage(1); // 1 damage for touching while braking
                }
                break;
        }
    }

    private void UpdateChasingState()
    {
        float dist = Vector2.Distance(player.position, transform.position);
        // Example: with stoppingDistance 6, a player 7 units away keeps the chase going at
        // flySpeed; at 6 or less the drone halts and starts charging.
        if (dist <= stoppingDistance)
        {
            SwitchState(State.Charging);
        }
        else
        {
            Vector2 dir = (player.position - transform.position).normalized;
            rb.linearVelocity = dir * flySpeed;
        }
    }

    private void UpdateChargingState()
    {
        stateTimer += Time.deltaTime;

        if (stateTimer >= chargeDelay)
        {
            SwitchState(State.Dashing);
        }
    }

    private void UpdateDashingState()
    {
        // Velocity is reapplied every frame, so knockback cannot lastingly divert the dash; the
        // dash lasts at most one second, about 18 units at chargeSpeed 18.
        rb.linearVelocity = dashDirection * chargeSpeed;
        stateTimer += Time.deltaTime;
        if (stateTimer >= 1.0f) SwitchState(State.Cooldown);
    }

    private void UpdateCooldownState()
    {
        stateTimer += Time.deltaTime;
        // No linearVelocity = Vector2.zero; allows it to drift naturally

        if (stateTimer >= postChargeCooldown)
        {
            SwitchState(State.Chasing);
        }
    }

    private IEnumerator FlashWhite()
    {
        try
        {
            spriteRenderer.color = Color.red;
            yield return new WaitForSeconds(0.1f);
            spriteRenderer.color = Color.white;
            yield return new WaitForSeconds(0.1f);
        }
        finally
        {
            // This returns the drone to its original color
            // unless it is dying.
            if (!isDying) spriteRenderer.color = originalColor;
        }
    }

    // A helper to give "massive" feel without changing speed
    private IEnumerator ShakeEffect(float duration, float magnitude)
    {
        // The start position is captured once and restored at the end, so offsets of up to
        // magnitude per axis never build up.
        Vector3 originalPos = transform.localPosition;
        float elapsed = 0f;

        try
        {
            while (elapsed < duration)
            {
                float x = Random.Range(-1f, 1f) * magnitude;
                float y = Random.Range(-1f, 1f) * magnitude;
                transform.localPosition = originalPos + new Vector3(x, y, 0);
                elapsed += Time.deltaTime;
                yield return null;
            }
        }
        finally
        {
            // This ensures the drone returns to its original position 
            // even if it's destroyed mid-shake.
            transform.localPosition = originalPos;
        }
    }

    public void TakeDamage(int damage, Transform damageSource)
    {
        if (isDying) return;

        currentHealth -= damage;
        // Stop and start both match the coroutine by name, so a repeat hit restarts the flash
        // rather than running two flashes at once.
        StopCoroutine("FlashWhite"); // Stop previous flash if hit again quickly
        StartCoroutine("FlashWhite");

        if (rb != null)
        {
            // Knockback points from the damage source to the drone; a bullet arriving from the
            // left pushes the drone right.
            Vector2 forceDirection = (transform.position - damageSource.position).normalized;
            rb.AddForce(forceDirection * knockbackForce, ForceMode2D.Impulse);
        }

        if (currentHealth <= 0)
        {
            Die();
        }
    }

    private void Die()
    {
        if (isDying) return;
        isDying = true;
        // Disabling this component stops Update and, through OnDisable, the player-death
        // subscription; with the collider and physics switched off, no further hits or movement
        // occur.
        this.enabled = false;
        GetComponent<Collider2D>().enabled = false;

        if (rb != null) rb.simulated = false;

        if (audioSource != null && deathSound != null)
        {
            audioSource.PlayOneShot(deathSound);
        }

        if (deathExplosionPrefab != null)
        {
            Instantiate(deathExplosionPrefab, transform.position, Quaternion.identity);
        }

        foreach (LootItem item in lootTable)
        {
            // Example: a dropChance of 25 drops the item when the roll lands between 0 and 25,
            // about one time in four.
            if (Random.Range(0f, 100f) <= item.dropChance)
            {
                Instantiate(item.itemPrefab, transform.position, Quaternion.identity);
            }
        }
        // The object lingers for deathAnimationDuration seconds, which keeps its AudioSource alive
        // for the death sound.
        Destroy(gameObject, deathAnimationDuration);
    }
}
