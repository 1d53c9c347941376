/*
 * A ground enemy that wakes when the player comes near and walks toward them until within
 * attackRange. Inside that range it stands and fires every fireCooldown seconds, picking at random
 * between a straight projectile and a missile aimed at the player. Update handles sensing, facing,
 * the cooldown and firing. FixedUpdate turns the isActive, isGrounded and direction values that
 * Update leaves behind into horizontal velocity. At zero health Die shuts down the component and
 * its physics, spawns an explosion and rolled loot, and destroys the object after a delay.
 * PlayerHealth.OnPlayerDied puts the mech back to sleep.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D), typeof(Animator), typeof(AudioSource))]
public class WalkerMech : MonoBehaviour, IDamageable
{
    /// <summary>
    /// The X value is mirrored by the sprite's facing when firing; the Y value is used as is.
    /// </summary>
    public Vector2 firePointOffset = new Vector2(1.2f, 0.5f);
    public Vector2 missilePointOffset = new Vector2(1.2f, 0.5f);
    [Header("Health & Stats")]
    public int maxHealth = 20;
    public float knockbackForce = 5f;

    [Header("Movement")]
    public float chaseSpeed = 2.5f;

    [Header("References")]
    public Transform player;
    private Rigidbody2D rb;
    private SpriteRenderer spriteRenderer;
    private Animator animator;
    private bool isDying;

    [Header("AI & Attacking")]
    public float activationRange = 20f;
    public float attackRange = 15f; // Distance to fire cannon / missile
    public float fireCooldown = 2f;
    public float projectileSpeed = 10f;

    private int currentHealth;
    private float fireCooldownTimer;

    // Reference to obstacle layer
    public LayerMask obstacleLayer;

    [Header("Projectiles")]
    public GameObject normalProjectilePrefab;
    public GameObject missilePrefab;

    [Header("Ground Check")]
    public LayerMask groundLayer;
    public Transform groundCheckPos;
    public Vector2 groundCheckSize = new Vector2(0.5f, 0.1f);
    private bool isGrounded;
    private bool isActive;
    /// <summary>
    /// Either -1 or 1, because Mathf.Sign returns 1 when the player is exactly level in x.
    /// </summary>
    private float direction;

    [Header("Loot")]
    public List<LootItem> lootTable = new List<LootItem>();

    [Header("Effects")]
    public AudioClip stepSound;
    public AudioClip cannonShot;
    private AudioSource audioSource;
    public AudioClip deathSound;
    public GameObject deathExplosionPrefab;
    public float deathAnimationDuration = 2f; // How long to wait before deleting the corpse

    private Color originalColor;

    private void Start()
    {
        rb = GetComponent<Rigidbody2D>();
        spriteRenderer = GetComponent<SpriteRenderer>();
        currentHealth = maxHealth;
        animator = GetComponent<Animator>();
        audioSource = GetComponent<AudioSource>();
        originalColor = spriteRenderer.color;
    }

    private void Update()
    {
        // Null both before a player is assigned and after HandlePlayerDeath clears it.
        if (player == null) return;

        // Check if currently inactive and player entered activation range
        if (!isActive)
        {
            // Once woken, isActive stays true until the player dies, so this range check only runs
            // while the mech is asleep.
            if (Vector2.Distance(player.position, transform.position) < 15f)
            {
                isActive = true;
            }
            else
            {
                return;
            }
        }

        // Ground and Player Check (Only run once, not every FixedUpdate step!)
        isGrounded = Physics2D.OverlapBox(groundCheckPos.position, groundCheckSize, 0f, groundLayer);
        // Example: a player at x 3 and a mech at x 7 give Sign(-4) = -1, so the mech walks left
        // and faces left.
        direction = Mathf.Sign(player.position.x - transform.position.x);

        if (isActive)
        {
            FlipSprite();
        }

        // Cooldown timer
        if (fireCooldownTimer > 0)
        {
            // Counts down in frame time; Attack refills it.
            fireCooldownTimer -= Time.deltaTime;
        }

        // Attack logic
        float distanceToPlayer = Vector2.Distance(player.position, transform.position);
        // Firing does not wait for the mech to stop walking, since FixedUpdate halts it at this
        // same attackRange.
        if (distanceToPlayer <= attackRange && fireCooldownTimer <= 0)
        {
            Attack();
        }
    }

    private void FixedUpdate()
    {
        // Keeps the vertical velocity so gravity still acts, and only steers while the mech is
        // grounded. It also returns before player is read, which matters once HandlePlayerDeath
        // has set it to null.
        if (!isActive || !isGrounded)
        {
            rb.linearVelocity = new Vector2(0f, rb.linearVelocity.y);
            if (animator != null) animator.SetFloat("horizontalSpeed", 0f);
            return;
        }

        float distanceToPlayer = Vector2.Distance(player.position, transform.position);

        if (isActive)
        {
            // Outside attackRange the mech walks at chaseSpeed; inside it stands still to shoot.
            // The animator's horizontalSpeed follows either case.
            if (distanceToPlayer > attackRange)
            {
                rb.linearVelocity = new Vector2(direction * chaseSpeed, rb.linearVelocity.y);
                if (animator != null) animator.SetFloat("horizontalSpeed", chaseSpeed);
            }
            else
            {
                rb.linearVelocity = new Vector2(0f, rb.linearVelocity.y);
                if (animator != null) animator.SetFloat("horizontalSpeed", 0f);
            }
        }
    }

    /// <summary>
    /// A flipX of true means facing right, and both fire offsets rely on this mapping.
    /// </summary>
    private void FlipSprite()
    {
        if (direction > 0)
        {
            spriteRenderer.flipX = true;
        }
        else if (direction < 0)
        {
            spriteRenderer.flipX = false;
        }
    }

    private void OnEnable()
    {
        PlayerHealth.OnPlayerDied += HandlePlayerDeath;
    }

    private void OnDisable()
    {
        PlayerHealth.OnPlayerDied -= HandlePlayerDeath;
    }

    /// <summary>
    /// Zeroing only x lets the mech finish any fall. With isActive false, Update returns before
    /// using player, and FixedUpdate keeps the mech still.
    /// </summary>
    private void HandlePlayerDeath()
    {
        isActive = false;
        player = null;
        if (rb != null) rb.linearVelocity = new Vector2(0, rb.linearVelocity.y);
        if (animator != null) animator.SetFloat("horizontalSpeed", 0f);
    }

    private void Attack()
    {
        if (!isActive) return;
        // Set before firing so the next shot waits the full cooldown, whichever weapon is picked.
        fireCooldownTimer = fireCooldown;

        // 50/50 chance to fire normal projectile or missile
        if (Random.value > 0.5f)
        {
            // Selected when Random.value is above 0.5, so each weapon is picked about half the
            // time.
            FireNormalProjectile();
        }
        else
        {
            FireMissile();
        }
    }

    private void FireNormalProjectile()
    {
        audioSource.PlayOneShot(cannonShot);

        // Calculate fire position at front
        Vector3 fireStartPosition = transform.position + new Vector3(spriteRenderer.flipX ? firePointOffset.x : -firePointOffset.x, firePointOffset.y, 0f);

        // Spawns at the offset in front of the mech: facing right with an offset of (1.2, 0.5)
        // puts the shot 1.2 units right and 0.5 units up.
        GameObject bullet = Instantiate(normalProjectilePrefab, fireStartPosition, Quaternion.identity);
        // Aimed from the spawn point rather than the mech's center, so the shot heads straight at
        // the player's current position.
        Vector2 fireDirection = (player.position - fireStartPosition).normalized;

        bullet.GetComponent<Rigidbody2D>().linearVelocity = fireDirection * projectileSpeed;
    }

    private void FireMissile()
    {
        // Calculate fire position at front
        Vector3 fireStartPosition = transform.position + new Vector3(spriteRenderer.flipX ? missilePointOffset.x : -missilePointOffset.x, missilePointOffset.y, 0f);

        GameObject missile = Instantiate(missilePrefab, fireStartPosition, Quaternion.identity);

        // Lock the player transform to the missile
        EnemyMissile missileScript = missile.GetComponent<EnemyMissile>();
        // Passes the live player Transform rather than a snapshot of its position.
        missileScript.SetTarget(player);
    }

    /// <summary>
    /// Each hit subtracts health, flashes the sprite and knocks the mech back. The isDying guard in
    /// Die keeps a second lethal hit from running the death sequence twice.
    /// </summary>
    public void TakeDamage(int damage, Transform damageSource)
    {
        currentHealth -= damage;
        StartCoroutine(FlashWhite());

        // Apply knockback
        if (rb != null)
        {
            // Applies an impulse away from the attacker: a source to the left of the mech pushes
            // it right at knockbackForce.
            Vector2 knockbackDir = (transform.position - damageSource.position).normalized;
            rb.AddForce(knockbackDir * knockbackForce, ForceMode2D.Impulse);
        }

        if (currentHealth <= 0)
        {
            Die();
        }
    }

    /// <summary>
    /// The finally block puts back the color read in Start once the two 0.1 s steps end.
    /// </summary>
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
        // Disabling this component runs OnDisable, which unsubscribes from OnPlayerDied. Turning
        // off the collider and physics simulation stops further hits and movement while the corpse
        // lingers.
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
            // Each entry rolls separately, so several items can drop at once; a dropChance of 25
            // gives about a one-in-four chance.
            if (Random.Range(0f, 100f) <= item.dropChance)
            {
                Instantiate(item.itemPrefab, transform.position, Quaternion.identity);
            }
        }

        // Destroy gameObject after death animation
        Destroy(gameObject, deathAnimationDuration);
    }

    // Custom methods compatible with Animation Events
    public void PlayStepSound()
    {
        // Called by animation events. It stays silent if the audio source or the clip is missing.
        if (audioSource != null && stepSound != null)
        {
            audioSource.PlayOneShot(stepSound);
        }
    }

    /// <summary>
    /// Draws an editor-only outline of the box used for isGrounded when the object is selected.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        if (groundCheckPos != null)
        {
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireCube(groundCheckPos.position, groundCheckSize);
        }
    }
}
