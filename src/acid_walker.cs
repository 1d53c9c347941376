using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
public class acid_walker : MonoBehaviour, IDamageable
{
    
    private int currentHealth;

    public int maxHealth = 5;
    [Header("References")]
    public Transform player;
    private Rigidbody2D rb;
    private SpriteRenderer spriteRenderer;
    private Color oldColor;

    [Header("Movement")]
    public float chaseSpeed = 3f;
    public float jumpForce = 8f;
    public float jumpHorizontalSpeed = 5f;
    public float jumpCooldown = 1f;
    public float knockbackForce = 1f;

    [Header("Ground Check")]
    public LayerMask groundLayer;
    public Transform groundCheckPos;
    public Vector2 groundCheckSize = new Vector2(0.5f, 0.1f);
    private bool isGrounded;
    private float direction;
    private bool shouldJump;
    private float jumpCooldownTimer;
    private bool isDying = false; // prevents multiple death triggers

    public float deathAnimationDuration = 2f;

    [Header("Particle FX")]
    public ParticleSystem smokeFX;

    public Animator animator;
    private AudioSource audioSource;
    public AudioClip deathSound; 
    public GameObject deathExplosionPrefab; 

    [Header("AI Logic")]
    public float activationRange = 15f;
    private bool is_active = false;
    public LayerMask obstacleLayer;

    [Header("Loot")]
    public List<LootItem> lootTable = new List<LootItem>(); // Edit this in inspector

    void Start()
    {
        rb = GetComponent<Rigidbody2D>();
        smokeFX.Play();
        spriteRenderer = GetComponent<SpriteRenderer>();
        animator = GetComponent<Animator>();
        audioSource = GetComponent<AudioSource>();
        currentHealth = maxHealth;
        oldColor = spriteRenderer.color;
    }

    void Update()
    {
        if (player == null) return;

        // --- Activation Logic ---
        if (!is_active)
        {
            // Activation uses a fixed 25 units, not activationRange; once active the walker never
            // goes back to sleep.
            if (Vector2.Distance(player.position, transform.position) < 25f)
            {
                is_active = true;
            }
            else
            {
                return; // Do nothing if player is too far away
            }
        }
        // Ground state is read in Update but used in FixedUpdate, so it can be up to a frame old.
        isGrounded = Physics2D.OverlapBox(groundCheckPos.position, groundCheckSize, 0f, groundLayer);
        // Always -1 or +1; Mathf.Sign gives +1 when the player is directly above.
        direction = Mathf.Sign(player.position.x - transform.position.x);
        animator.SetBool("isActive", is_active);
    }

    void FixedUpdate()
    {
        if (!is_active) return;
        
        // Decrease cooldown
        if (jumpCooldownTimer > 0) jumpCooldownTimer -= Time.fixedDeltaTime;

        // Cooldown keeps counting in the air, but no new steering happens until landing.
        if (!isGrounded) return; // Skip if in air


        // Jump is decided when the path ahead hits a wall, the ground probe half a unit ahead
        // finds nothing, or the player is over 1.5 units higher with ground overhead.
        shouldJump = false; // Reset every frame

        // Check if player is above
        bool playerIsAbove = player.position.y > transform.position.y + 1.5f;

        // Check for walls (Horizontal Raycast)
        RaycastHit2D wallHit = Physics2D.Raycast(transform.position, new Vector2(direction, 0), 1.0f, groundLayer);

        // Check for pits (Ground check in front)
        RaycastHit2D pitHit = Physics2D.Raycast(groundCheckPos.position + new Vector3(direction * 0.5f, 0), Vector2.down, 1.0f, groundLayer);

        // Check for obstacles above player (to enable jumping up if player is on a ledge)
        RaycastHit2D obstacleAbove = Physics2D.Raycast(transform.position, Vector2.up, 3f, groundLayer);

        // --- DECISION TREE ---
        if (wallHit.collider != null || pitHit.collider == null)
        {
            // Obstacle or Pit detected
            shouldJump = true;
        }
        else if (playerIsAbove && obstacleAbove.collider != null)
        {
            // Specifically: Jump if player is above AND there is something to reach
            shouldJump = true;
        }

        // --- EXECUTION ---
        if (shouldJump && jumpCooldownTimer <= 0)
        {
            // Impulse added to current velocity; the timer holds back the next jump for jumpCooldown.
            Vector2 leapDirection = new Vector2(direction * jumpHorizontalSpeed, jumpForce);
            rb.AddForce(leapDirection, ForceMode2D.Impulse);
            jumpCooldownTimer = jumpCooldown;
        }
        else
        {
            // Standard slow chase on flat ground
            rb.linearVelocity = new Vector2(direction * chaseSpeed, rb.linearVelocity.y);
        }
    }

    public void TakeDamage(int damage, Transform damageSource) 
    {
        currentHealth -= damage;
        StartCoroutine(FlashWhite());

        if (rb != null) 
        {
            // Knockback points from the damage source to this enemy, so damageSource must not be
            // null.
            Vector2 forceDirection = (transform.position - damageSource.position).normalized;
            rb.AddForce(forceDirection * knockbackForce, ForceMode2D.Impulse);
        }

        if (currentHealth <= 0) 
        {
            Die();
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
            spriteRenderer.color = oldColor;
        }
    }

    private void Die()
    {
        // Prevent this from running twice if hit twice in one frame
        if (isDying) return;
        isDying = true;
        // Disabling the script stops Update and FixedUpdate; with physics off the body stays
        // frozen until destroyed.
        this.enabled = false;
        GetComponent<Collider2D>().enabled = false;

        if (rb != null) rb.simulated = false;
        spriteRenderer.color = Color.white;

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
            // dropChance is a percentage; 100 or more always drops, and 0 still drops in the rare
            // case Range returns exactly 0.
            if (Random.Range(0f, 100f) <= item.dropChance)
            {
                Instantiate(item.itemPrefab, transform.position, Quaternion.identity);
            }
        }
        // Delay leaves time for the death sound and animation before removal.
        Destroy(gameObject, deathAnimationDuration);
    }

    private void InstantiateLoot(GameObject loot)
    {
        // Only spawns loot if a stone/item prefab is assigned
        if (loot)
        {
            Instantiate(loot, transform.position, Quaternion.identity);
        }
    }

    private void OnDrawGizmosSelected()
    {
        if (groundCheckPos != null)
        {
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireCube(groundCheckPos.position, groundCheckSize);
        }
    }
}
