using UnityEngine;

[RequireComponent(typeof(Rigidbody2D), typeof(Collider2D))]
public class EnemyBullet : MonoBehaviour
{
    [Header("Settings")]
    public int damage = 1;
    public float lifeTime = 5f;

    [Header("Effects")]
    public GameObject destructionExplosionPrefab;
    /// <summary>
    /// Static and set on quit so OnDestroy does not spawn explosions while the scene tears down.
    /// </summary>
    private static bool isQuitting = false;

    void OnApplicationQuit()
    {
        isQuitting = true;
    }
    void Start()
    {
        // Destroy the bullet after its lifetime expires
        Destroy(gameObject, lifeTime);
    }

    /// <summary>
    /// Any trigger destroys the bullet, including ones without PlayerHealth.
    /// </summary>
    void OnTriggerEnter2D(Collider2D collision)
    {
        // Check if the object we hit is the player
        PlayerHealth player = collision.GetComponent<PlayerHealth>();
        if (player != null)
        {
            // Deal damage to the player
            player.TakeDamage(damage);
        }

        // Destroy the bullet on impact with anything
        Destroy(gameObject);
    }

    void OnDestroy()
    {

        // OnDestroy runs for impact and lifetime expiry alike, so both show the explosion.
        if (!isQuitting && destructionExplosionPrefab != null)
        {
            Instantiate(destructionExplosionPrefab, transform.position, Quaternion.identity);
        }
    }
}
