/*
 * Deals damageAmount to a Player-tagged collider that enters this trigger, then blocks further
 * hits for one second through the canDamage flag.
 */
using System.Collections;
using UnityEngine;

public class AcidWalkerDamager : MonoBehaviour
{
    public int damageAmount = 1;
    private bool canDamage = true; // Cooldown prevents instant re-hits

    void OnTriggerEnter2D(Collider2D other)
    {
        if (canDamage && other.CompareTag("Player"))
        {
            PlayerHealth player = other.GetComponent<PlayerHealth>();
            if (player != null)
            {
                player.TakeDamage(damageAmount);
                // The cooldown starts only after a hit lands, so a Player-tagged collider without
                // PlayerHealth starts none.
                StartCoroutine(DamageCooldown());
            }
        }
    }

    private IEnumerator DamageCooldown()
    {
        canDamage = false;
        yield return new WaitForSeconds(1.0f);
        canDamage = true;
    }
}
