using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Drone AI for a flying enemy: wakes within 25 units of the player, keeps between retreatDistance
/// and stoppingDistance, stays above the player and shoots straight bullets from mid-range.
/// </summary>
[RequireComponent(typeof(Rigidbody2D), typeof(Animator), typeof(AudioSource))]
public class FlyingDrone : MonoBehaviour, IDamageable
{
    public Vector2 firePointOffset = new Vector2(1.0f, 0f);

    private void OnEnable()
    {
        PlayerHealth.OnPlayerDied += HandlePlayerDeath;
    }

    private void OnDisable()
    {
        PlayerHealth.OnPlayerDied -= HandlePlayerDeath;
    }

    /// <summary>
    /// Freezes the drone when the player dies; with player cleared, Update no longer wakes it.
    /// </summary>
    private void HandlePlayerDeath()
    {
        isActive = false;
        player = null;
        if (rb != null)
        {
            rb.linearVelocity = Vector2.zero;
        }
        if (animator != null)
        {
            animator.SetBool("isMoving", false);
        }
    }

    [Header("References")]
    public Transform player;
    private Rigidbody2D rb;
    private SpriteRenderer spriteRenderer;
    private Animator animator;
    private AudioSource audioSource;

    /// <summary>
    /// Components are cached here, so HandlePlayerDeath and FixedUpdate can run before Start on the
    /// first frame; both check rb for null or rely on isActive being false.
    /// </summary>
    private void Start()
    {
        rb = GetComponent<Rigidbody2D>();
        spriteRenderer = GetComponent<SpriteRenderer>();
        animator = GetComponent<Animator>();
        audioSource = GetComponent<AudioSource>();
        originalColor = spriteRenderer.color;

        currentHealth = maxHealth;
        // Zero gravity lets FixedUpdate drive both axes through velocity alone.
        rb.gravityScale = 0f; // Flying enemy, ignore gravity

        // Random offset for floating animation
        randomTimeOffset = Random.Range(0f, 10f);
    }

    private int currentHealth;
    private float fireCooldownTimer;

    // Reference to obstacle layer
    public LayerMask obstacleLayer;

    [Header("Projectile")]
    public GameObject enemyBulletPrefab;

    /// <summary>
    /// AI runs only every aiUpdateInterval seconds, and targetPosition keeps its last value between
    /// ticks while FixedUpdate keeps steering toward it.
    /// </summary>
    private void Update()
    {
        if (player == null || isDying) return; // Stop updates if dying

        // The first tick happens on the first frame, because aiUpdateTimer starts at zero.
        aiUpdateTimer -= Time.deltaTime;
        if (aiUpdateTimer > 0) return; // Skip frame if not time for AI update
        aiUpdateTimer = aiUpdateInterval;

        // Check if currently inactive and player entered activation range
        if (!isActive)
        {
            if (Vector2.Distance(player.position, transform.position) < activationRange)
            {
                isActive = true;
            }
            else
            {
                return;
            }
        }


        float distanceToPlayer = Vector2.Distance(player.position, transform.position);
        Vector2 directionToPlayer = (player.position - transform.position).normalized;

        // Cooldown timer for firing
        if (fireCooldownTimer > 0)
        {
            // Runs once per AI tick, so it drains by the tick's interval.
            fireCooldownTimer -= aiUpdateInterval;
        }

        // Desired position: usually the player's position, adjusted by slow float
        Vector2 flightTargetPosition;

        // AI movement logic
        if (distanceToPlayer < retreatDistance) // Too close, back up while floating
        {
            // Backs off by stoppingDistance - distanceToPlayer so the target lands near the hover
            // ring. At distance 3 with stoppingDistance 5, the target is 2 units further away from
            // the player.
            flightTargetPosition = (Vector2)transform.position - directionToPlayer * (stoppingDistance - distanceToPlayer);
            animator.SetBool("isMoving", true);
        }
        else if (distanceToPlayer > stoppingDistance) // Too far, approach
        {
            flightTargetPosition = player.position;
            animator.SetBool("isMoving", true);
        }
        else // In mid-range, hover and attack
        {
            // Attacks happen only in this band, between retreatDistance and stoppingDistance;
            // attackRange above stoppingDistance has no further effect.
            flightTargetPosition = transform.position; // Hover at current position while shooting

            animator.SetBool("isMoving", false);
            if (distanceToPlayer <= attackRange && fireCooldownTimer <= 0)
            {
                Attack();
            }
        }

        // Keep the drone above the player
        if (player.position.y >= transform.position.y)
        {
            // Drone should be above player
            if (flightTargetPosition.y < player.position.y + minHeightAbovePlayer)
            {
                flightTargetPosition.y = player.position.y + minHeightAbovePlayer;
            }
        }
        else
        {
            // Drone is above player, hold a fixed height above the floor if one is below
            RaycastHit2D floorHit = Physics2D.Raycast(transform.position, Vector2.down, floorRaycastDistance, floorLayer);
            // With a floor below, the floor height overrides the minimum height above the player,
            // so the drone can sit lower than minHeightAbovePlayer relative to the player.
            if (floorHit.collider != null)
            {
                flightTargetPosition.y = floorHit.point.y + desiredHeightFromFloor;
            } else if (flightTargetPosition.y < player.position.y + minHeightAbovePlayer) {
                 flightTargetPosition.y = player.position.y + minHeightAbovePlayer;
            }
        }

        // Smooth floating oscillation applied to the final target Y
        float floatOffset = Mathf.Sin((Time.time + randomTimeOffset) * floatFrequency) * floatAmplitude;
        // The bob is added after the height clamps, so the drone can dip up to floatAmplitude
        // below them.
        targetPosition = flightTargetPosition + new Vector2(0, floatOffset);
    }

    private void FixedUpdate()
    {
        if (!isActive || isDying)
        {
            rb.linearVelocity = Vector2.zero;
            return;
        }

        // Use velocity-based smoothed movement towards target position
        rb.linearVelocity = Vector2.Lerp(rb.linearVelocity, (targetPosition - (Vector2)transform.position).normalized * flySpeed, Time.fixedDeltaTime * 5f);
    }

    private void Attack()
    {
        fireCooldownTimer = fireCooldown;
        FireBullet();
    }

    private void FireBullet()
    {
        // Play shoot sound
        if (audioSource != null && shootSound != null)
        {
            audioSource.PlayOneShot(shootSound);
        }

        // Calculate fire position at front
        Vector3 fireStartPosition = transform.position + new Vector3(spriteRenderer.flipX ? -firePointOffset.x : firePointOffset.x, firePointOffset.y, 0f);

        GameObject bullet = Instantiate(enemyBulletPrefab, fireStartPosition, Quaternion.identity);
        Vector2 fireDirection = (player.position - fireStartPosition).normalized;

        // The prefab must have a Rigidbody2D, or this throws.
        bullet.GetComponent<Rigidbody2D>().linearVelocity = fireDirection * projectileSpeed;
    }

    public void TakeDamage(int damage, Transform damageSource)
    {
        // Damage is ignored during the death delay, so Die and the loot drop run once.
        if (isDying) return;

        currentHealth -= damage;
        StartCoroutine(FlashWhite());

        // Apply knockback
        if (rb != null)
        {
            // damageSource must not be null. If it is at the drone's position, normalized gives
            // zero and there is no knockback.
            Vector2 knockbackDir = (transform.position - damageSource.position).normalized;
            rb.AddForce(knockbackDir * knockbackForce, ForceMode2D.Impulse);
        }

        if (currentHealth <= 0)
        {
            Die();
        }
    }

    private System.Collections.IEnumerator FlashWhite()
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
            spriteRenderer.color = originalColor;
        }
    }

    private void Die()
    {
        if (isDying) return;
        isDying = true;

        // Stop Logic and Physics
        this.enabled = false;
        GetComponent<Collider2D>().enabled = false;
        if (rb != null) rb.simulated = false;

        // Visual changes: turn off red flash, play death sound
        spriteRenderer.color = Color.white;
        if (audioSource != null && deathSound != null)
        {
            audioSource.PlayOneShot(deathSound);
        }

        // Spawn explosion
        if (deathExplosionPrefab != null)
        {
            Instantiate(deathExplosionPrefab, transform.position, Quaternion.identity);
        }

        // Spawn loot
        foreach (LootItem item in lootTable)
        {
            // dropChance is a percentage: 0 almost never drops, and 100 or more always drops.
            if (Random.Range(0f, 100f) <= item.dropChance)
            {
                Instantiate(item.itemPrefab, transform.position, Quaternion.identity);
            }
        }

        // Destroy gameObject after death animation
        Destroy(gameObject, deathAnimationDuration);
    }

    private void InstantiateLoot(GameObject loot)
    {
        if (loot)
        {
            Instantiate(loot, transform.position, Quaternion.identity);
        }
    }

    [Header("Effects")]
    public AudioClip shootSound;
    public AudioClip deathSound;
    public GameObject deathExplosionPrefab;

    public LayerMask floorLayer; // Checked by the floor raycast

    private bool isActive;
    private bool isDying;
    private Vector2 targetPosition;
    private float randomTimeOffset;
    private float aiUpdateTimer;
    private Color originalColor;

    [Header("Health & Stats")]
    public int maxHealth = 10;
    public float knockbackForce = 8f;

    [Header("Movement")]
    public float flySpeed = 4f;
    public float stoppingDistance = 5f; // Distance to hover at
    public float retreatDistance = 4f; // Back up if player gets this close

    [Header("Floating Behavior")]
    public float minHeightAbovePlayer = 2f; // Minimum Y difference from player
    public float floatFrequency = 1f; // How fast it bobs up and down
    public float floatAmplitude = 0.5f; // How high it bobs

    [Header("AI & Attacking")]
    public float activationRange = 25f; // Wake up when player is within this distance
    public float attackRange = 10f; // Distance to fire from
    public float fireCooldown = 0.5f; // Time between shots
    public float aiUpdateInterval = 0.2f; // Only update AI logic this many seconds
    public float projectileSpeed = 12f;
    public float deathAnimationDuration = 1.5f; // How long to wait before deleting the corpse

    [Header("Floor Avoidance")]
    public float desiredHeightFromFloor = 3f; // How high to stay above the ground
    public float floorRaycastDistance = 10f; // How far down to check for the floor

    [Header("Loot")]
    public List<LootItem> lootTable = new List<LootItem>();
}
