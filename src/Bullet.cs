/*
 * Destroys a projectile after lifeTime seconds, when it leaves a Boundary trigger, or when it
 * enters a collider whose layer is in collisionLayers. In that last case it also damages any
 * IDamageable there and spawns an explosion.
 */
using UnityEngine;

public class Bullet : MonoBehaviour
{
    public GameObject explosionPrefab;
    public LayerMask collisionLayers;
    public float lifeTime = 5f;
    public int bulletDamage = 1;

    private void Start()
    {
        Destroy(gameObject, lifeTime);
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (other.CompareTag("Boundary"))
        {
            Destroy(gameObject);
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        // Check if the object the bullet hit is on one of the layers in collisionLayers
        int collisionObjectLayer = collision.gameObject.layer;
        
        // Example: a collider on layer 8 tests bit 256; colliders on layers outside the mask pass
        // through untouched.
        if ((collisionLayers.value & (1 << collisionObjectLayer)) != 0)
        {
            // It hit a valid target!
            IDamageable damageable = collision.GetComponent<IDamageable>();
            if (damageable != null)
            {
                damageable.TakeDamage(bulletDamage, transform);
            }

            if (explosionPrefab != null)
            {
                Instantiate(explosionPrefab, transform.position, Quaternion.identity);
            }

            Destroy(gameObject);
        }
    }
}
