using UnityEngine;

[RequireComponent(typeof(Rigidbody2D), typeof(Collider2D), typeof(AudioSource))]
public class EnemyMissile : MonoBehaviour
{
    [Header("Damage & Lifetime")]
    public int damage = 2;
    public float lifeTime = 10f;

    [Header("Movement")]
    public float speed = 8f;
    public float rotateSpeed = 200f;

    [Header("Collision")]
    public LayerMask collisionLayers; // Set this to "Terrain" in the Inspector

    [Header("Effects")]
    public GameObject destructionExplosionPrefab;
    public ParticleSystem trackingEffect;
    public AudioClip missileShot;
    private AudioSource audioSource;
    /// <summary>
    /// Shared by all missiles; set on quit so OnDestroy spawns nothing during shutdown.
    /// </summary>
    private static bool isQuitting = false;

    private Transform target;
    private Rigidbody2D rb;

    void OnApplicationQuit()
    {
        isQuitting = true;
    }

    void Start()
    {
        audioSource = GetComponent<AudioSource>();
        // Played before rb is assigned; ordering does not matter here since FixedUpdate runs after
        // Start.
        audioSource.PlayOneShot(missileShot);
        rb = GetComponent<Rigidbody2D>();
        Destroy(gameObject, lifeTime);
    }

    /// <summary>
    /// Called right after Instantiate, before Start has run, so it must not use rb or audioSource.
    /// </summary>
    public void SetTarget(Transform newTarget)
    {
        if (trackingEffect != null)
        {
            trackingEffect.Play();
        }
        target = newTarget;

        // Find the animator on the child object and set the trigger.
        Animator animator = GetComponentInChildren<Animator>();
        if (animator != null)
        {
            animator.SetTrigger("Boost");
        }
    }



    void FixedUpdate()
    {

        if (target == null)
        {
            // If no target, move straight forward
            rb.linearVelocity = transform.up * speed;
            return;
        }

        // Direction to the target
        Vector2 direction = (Vector2)target.position - rb.position;
        direction.Normalize();

        // Calculate rotation towards the target
        float rotateAmount = Vector3.Cross(direction, transform.up).z;

        // Apply angular velocity to rotate
        rb.angularVelocity = -rotateAmount * rotateSpeed;

        // Apply linear velocity to move forward in the direction it's facing
        rb.linearVelocity = transform.up * speed;
    }

    void OnTriggerEnter2D(Collider2D collision)
    {

        PlayerHealth playerHealth = collision.GetComponent<PlayerHealth>();

        // Player hits take priority and return before the terrain check.
        if (playerHealth != null)
        {
            playerHealth.TakeDamage(damage, transform);
            Destroy(gameObject); // Destroy self on impact
            return; // Exit to avoid checking other conditions
        }

        int collisionLayer = collision.gameObject.layer;

        // Check if the collider's layer is part of our collisionLayers mask
        if ((collisionLayers.value & (1 << collisionLayer)) != 0)
        {
            Destroy(gameObject);
        }
    }

    // Destroy the missile once it leaves the boundary
    void OnTriggerExit2D(Collider2D other)
    {
        // Missiles are removed when they exit the trigger tagged Boundary, not when they enter it.
        if (other.CompareTag("Boundary"))
        {
            Destroy(gameObject);
        }
    }

    void OnDestroy()
    {

        if (!isQuitting && destructionExplosionPrefab != null)
        {
            Instantiate(destructionExplosionPrefab, transform.position, Quaternion.identity);
        }
    }
}
