/*
 * Tracks the player's hit points and reports every change through the static OnHealthChanged event
 * as (current, max). A hit that leaves health above zero starts a timed invincibility flash. A hit
 * that reaches zero raises OnPlayerDied, plays the death trigger, locks movement and makes the
 * player's colliders ignore the enemy colliders gathered in Start. Heals arrive through
 * HealthItem.OnHealthCollect, and a boss death makes the player permanently invincible; both
 * handlers are wired in OnEnable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerHealth : MonoBehaviour
{
    public int maxHealth = 5;
    public int currentHealth;
    /// <summary>
    /// Read by both TakeDamage overloads and set by InvincibilityFrames and HandleBossDied; while
    /// it is true every hit is ignored.
    /// </summary>
    private bool isInvincible;
    /// <summary>
    /// Latches on the first lethal hit so later damage cannot raise OnPlayerDied a second time.
    /// </summary>
    private bool didPlayerDie;

    public SpriteRenderer playerSprite;
    public Animator animator;
    public PlayerMovement playerMovement;
    public static event Action<int, int> OnHealthChanged;
    public static event Action OnPlayerDied; // Event to trigger when player runs out of health

    public Collider2D playerMainCollider;
    public Collider2D playerSecondaryCollider;

    private GameObject[] enemies;

    void Start()
    {
        isInvincible = false;

        // Captured once, so enemies spawned after Start are not in this array, and destroyed ones
        // turn into null entries.
        enemies = GameObject.FindGameObjectsWithTag("Enemy");
        didPlayerDie = false;
        currentHealth = maxHealth;

        if (playerSprite == null)
        {
            playerSprite = gameObject.GetComponent<SpriteRenderer>();
        }

        if (playerMainCollider == null)
        {
            playerMainCollider = gameObject.GetComponent<Collider2D>();
        }

        if (playerSecondaryCollider == null)
        {
            // With nothing assigned, this returns the same first Collider2D as the main fallback,
            // so both fields may point at one collider.
            playerSecondaryCollider = gameObject.GetComponent<Collider2D>();
        }

        playerMovement = gameObject.GetComponent<PlayerMovement>();
      }

    void UpdateHealth()
    {
        OnHealthChanged?.Invoke(currentHealth, maxHealth);
    }

    void Heal(int healAmount)
    {
        currentHealth += healAmount;
        // Caps the result at maxHealth: with 4 of 5, a heal of 3 gives 7, which is stored as 5.
        if (currentHealth > maxHealth)
        {
            currentHealth = maxHealth;
        }
        UpdateHealth();
    }

    void OnEnable()
    {
        // Subscribe to the event
        BossController.OnBossDied += HandleBossDied;
        HealthItem.OnHealthCollect += Heal;
    }

    void OnDisable()
    {
        BossController.OnBossDied -= HandleBossDied;
        HealthItem.OnHealthCollect -= Heal;
    }

    private void HandleBossDied()
    {
        // Permanent: a running hit flash is stopped so its end cannot reset this.
        StopAllCoroutines();
        // Restores full opacity in case the flash was stopped on a red or half-transparent frame.
        playerSprite.color = Color.white;
        isInvincible = true;
    }

    // --- OVERLOADED TakeDamage ---
    public void TakeDamage(int damageAmount)
    {
        if (isInvincible || didPlayerDie) return;

        currentHealth -= damageAmount;
        // Floors the value at zero so listeners never receive a negative number: 1 health minus 3
        // damage gives -2, which is stored as 0.
        if (currentHealth < 0)
        {
            currentHealth = 0;
        }
        UpdateHealth();

        if (currentHealth > 0)
        {
            StartCoroutine(InvincibilityFrames());
        }
        else
        {
            didPlayerDie = true;
            // Raised before the death animation plays; listening enemies such as WalkerMech drop
            // their player reference during this call.
            OnPlayerDied?.Invoke();

            if (animator != null)
            {
                animator.SetTrigger("Death");
            }

            if (playerMovement != null)
            {
                playerMovement.LockControls();
            }

            if (playerMainCollider != null)
            {
                foreach (GameObject enemy in enemies)
                {
                    // Entries become null once their enemy is destroyed, and enemies without a
                    // Collider2D are skipped.
                    Collider2D otherCollider = enemy != null ? enemy.GetComponent<Collider2D>() : null;
                    if (otherCollider != null)
                    {
                        Physics2D.IgnoreCollision(playerMainCollider, otherCollider, true);
                        Physics2D.IgnoreCollision(playerSecondaryCollider, otherCollider, true);
                    }
                }
            }
        }
    }

    // --- OVERLOADED TakeDamage WITH KNOCKBACK ---
    public void TakeDamage(int damageAmount, Transform damageSource)
    {
        if (isInvincible || didPlayerDie) return;

        currentHealth -= damageAmount;
        if (currentHealth < 0)
        {
            currentHealth = 0;
        }
        UpdateHealth();

        if (currentHealth > 0)
        {
            StartCoroutine(InvincibilityFrames());

            // Points from the damage source to the player, so the push goes away from whatever
            // hit. It is only applied when the hit is not fatal.
            Vector2 knockbackDirection = (transform.position - damageSource.position).normalized;
            playerMovement.Knockback(knockbackDirection);
        }
        else
        {
            didPlayerDie = true;
            OnPlayerDied?.Invoke();

            if (animator != null)
            {
                animator.SetTrigger("Death");
            }

            if (playerMovement != null)
            {
                playerMovement.LockControls();
            }

            if (playerMainCollider != null)
            {
                foreach (GameObject enemy in enemies)
                {
                    Collider2D enemyCollider = enemy != null ? enemy.GetComponent<Collider2D>() : null;
                    if (enemyCollider != null)
                    {
                        Physics2D.IgnoreCollision(playerMainCollider, enemyCollider, true);
                        Physics2D.IgnoreCollision(playerSecondaryCollider, enemyCollider, true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Lasts about 1.2 seconds: 0.2 s of red, then the loop runs with i at 0, 0.2, 0.4, 0.6 and
    /// 0.8, giving five white and half-transparent cycles of 0.2 s each.
    /// </summary>
    private IEnumerator InvincibilityFrames()
    {
        isInvincible = true;

        playerSprite.color = Color.red;
        yield return new WaitForSeconds(0.2f);

        float invincibilityDuration = 0.9f;
        float flashDelay = 0.1f;

        for (float i = 0; i < invincibilityDuration; i += flashDelay * 2)
        {
            playerSprite.color = Color.white;
            yield return new WaitForSeconds(flashDelay);
            playerSprite.color = new Color(1f, 1f, 1f, 0.5f);
            yield return new WaitForSeconds(flashDelay);
        }

        playerSprite.color = Color.white;
        // Not reached if HandleBossDied stops this coroutine, which keeps that invincibility
        // permanent.
        isInvincible = false;
    }
}
