/*
 * Runs a boss fight as a state machine in which Update steers the boss only while it is Moving,
 * and arriving at a waypoint hands control to an attack coroutine. Side points start a bullet
 * cone, the center rolls a random next action, and the top and bottom points start a missile cone.
 * Each routine sets the state on entry and sets moveTarget and Moving when it ends, so the patrol
 * resumes. TakeDamage flashes the sprite and calls Die at zero health, which stops every routine,
 * disables AI and physics, and runs a timed death sequence that drops loot and destroys the
 * object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

[RequireComponent(typeof(Rigidbody2D), typeof(Animator), typeof(AudioSource))]
public class BossController : MonoBehaviour, IDamageable
{
    // --- State and Actions ---
    private enum State { Moving, BulletConeAttack, MissileConeAttack, ChargingDash, Dashing, ReturningToCenter, Cooldown }
    /// <summary>
    /// lastAttack starts as None, so the first roll at the center is never rerolled.
    /// </summary>
    private enum AttackType { None, Patrol, Dash, TopMissiles, BottomMissiles }
    /// <summary>
    /// Read only in Update to decide whether UpdateMovingState runs; every other state is driven by
    /// a coroutine.
    /// </summary>
    private State currentState;
    private AttackType lastAttack;
    [Header("References")]
    public Transform player;
    /// <summary>
    /// ArrivedAtDestination compares moveTarget to these by reference to choose what happens on
    /// arrival.
    /// </summary>
    public Transform leftPoint, centerPoint, rightPoint, topPoint, bottomPoint;
    private Rigidbody2D rb;
    private SpriteRenderer spriteRenderer;
    private Animator animator;
    /// <summary>
    /// Start replaces this value with the AudioSource on the boss itself.
    /// </summary>
    [SerializeField] public AudioSource audioSource;
    /// <summary>
    /// Start replaces this value with the AudioSource on a child named "Thruster".
    /// </summary>
    public AudioSource thruster;

    [Header("Health & Stats")]
    public int maxHealth = 250;
    /// <summary>
    /// Update checks this against the fixed thresholds 134 and 67, not against a fraction of
    /// maxHealth; with the default 250 these are about 54% and 27%.
    /// </summary>
    private int currentHealth;
    public int dashContactDamage = 5;
    /// <summary>
    /// Static, so any listener hears about any boss; Die raises it once per boss.
    /// </summary>
    public static event Action OnBossDied;

    [Header("Movement")]
    public float moveSpeed = 4f;
    private Transform moveTarget;
    /// <summary>
    /// Chooses the side point for the next patrol and flips each time it is used; Start sends the
    /// boss right directly without flipping it, so the first Patrol from the center also goes
    /// right.
    /// </summary>
    private bool movingRight = true;

    [Header("Bullet Cone Attack (Sides)")]
    public GameObject enemyBulletPrefab;
    [Header("AI & Attacking")]
    public float aimSpreadAngle = 15f; // Randomizes aim
    public float bulletSpeed = 10f;
    public int bulletsPerWave = 8;
    /// <summary>
    /// Total spread of one wave; with the defaults the step is 90 / (8 - 1) ≈ 12.86° between
    /// bullets.
    /// </summary>
    public float bulletConeAngle = 90f;
    public float bulletWaveDuration = 3f;
    public float timeBetweenBulletWaves = 0.5f;
    /// <summary>
    /// Sweeps the center of the cone as sin(time × frequency) × amplitude; with 1 and 20 it swings
    /// ±20° over about 6.28 s.
    /// </summary>
    public float coneWaveFrequency = 1f;
    public float coneWaveAmplitude = 20f;

    [Header("Missile Cone Attack (Top/Bottom)")]
    public GameObject enemyMissilePrefab;
    public int missilesInCone = 10;
    public float missileConeAngle = 120f;

    [Header("Dash Attack (Center)")]
    public float chargeDelay = 1f;
    public float dashSpeed = 25f;
    public float dashDuration = 0.75f;
    /// <summary>
    /// Used only after the dash and its return to the center.
    /// </summary>
    public float postActionCooldown = 2f;

    // --- Boss Effects ---
    [Header("Effects")]
    public ParticleSystem chargeParticleEffect, dashParticleEffect, flight, damage1, damage2, damage3;
    private bool isDying = false;
    /// <summary>
    /// The phase flags make each phase's damage particles start once, however many frames the
    /// health stays in that band.
    /// </summary>
    private bool enteredPhase2 = false;
    private bool enteredPhase3 = false;
    /// <summary>
    /// Captured in Start and restored after each hit flash.
    /// </summary>
    private Color originalColor;
    public AudioClip chargeSound, dashSound, bulletWaveSound, deathSound;
    public AudioClip thrustersSound;
    public float chargeShakeMagnitude = 0.1f;
    public float deathShakeMagnitude = 0.3f;
    public GameObject deathExplosionPrefab;
    public int numberOfDeathExplosions = 5;
    public float timeBetweenDeathExplosions = 0.3f;
    /// <summary>
    /// Each entry is rolled on its own, so several items or none can drop.
    /// </summary>
    public List<LootItem> lootTable = new List<LootItem>();

    void Start()
    {
        rb = GetComponent<Rigidbody2D>();
        spriteRenderer = GetComponent<SpriteRenderer>();
        animator = GetComponent<Animator>();
        audioSource = GetComponent<AudioSource>();
        thruster = transform.Find("Thruster").GetComponent<AudioSource>();
        thruster.clip = thrustersSound;
        thruster.Play();

        currentHealth = maxHealth;
        // With no gravity the boss moves only through the velocities set below.
        rb.gravityScale = 0;

        // Start patrolling
        moveTarget = rightPoint;
        // Moving keeps the velocity, so steering starts on the first Update.
        SwitchState(State.Moving);
        originalColor = spriteRenderer.color;
        if (!isDying)
        {
            flight.Play();
        }
    }

    void Update()
    {
        // A missing player or a dying boss skips flipping, steering and the health animation
        // alike.
        if (player == null || isDying) return;

        Vector2 directionToPlayer = player.position - transform.position;
        FlipSprite(directionToPlayer.x);

        // In every other state velocity is either zeroed by SwitchState or set by the active
        // coroutine.
        if (currentState == State.Moving)
        {
            UpdateMovingState();
        }
        // The cases are tested in order, so 100 health matches the second case and 50 matches the
        // first. A drop from above 134 straight to 67 or below plays damage2 and damage3 but never
        // damage1.
        switch (currentHealth)
        {
            case <= 67:
                animator.SetBool("Health1", false);
                animator.SetBool("Health2", false);
                animator.SetBool("Health3", true);

                if (!enteredPhase3)
                {
                    enteredPhase3 = true;
                    damage2.Play();
                    damage3.Play();
                }
                break;
            case <= 134:
                animator.SetBool("Health1", false);
                animator.SetBool("Health2", true);
                animator.SetBool("Health3", false);

                if (!enteredPhase2)
                {
                    enteredPhase2 = true;
                    damage1.Play();
                }
                break;
            default:
                animator.SetBool("Health1", true);
                animator.SetBool("Health2", false);
                animator.SetBool("Health3", false);
                break;
        }
    }

    void FlipSprite(float horizontalDirection)
    {
        // The ±0.1 dead zone keeps the current facing when the player is almost straight above or
        // below; flipX true means facing right.
        if (horizontalDirection > 0.1f) spriteRenderer.flipX = true;
        else if (horizontalDirection < -0.1f) spriteRenderer.flipX = false;
    }


    /// <summary>
    /// Attack, charge and cooldown states stop the boss dead, while Moving, Dashing and
    /// ReturningToCenter keep the velocity their own code sets.
    /// </summary>
    void SwitchState(State newState)
    {
        currentState = newState;
        // State entry logic can be added here if needed
        switch (newState)
        {
            case State.Moving:
            case State.Dashing:
            case State.ReturningToCenter:
                break;
            default:
                rb.linearVelocity = Vector2.zero;
                break;
        }
    }

    void UpdateMovingState()
    {
        // Velocity is set fresh each frame from the normalized direction, so speed stays at
        // moveSpeed until arrival.
        if (moveTarget == null) return;
        Vector2 direction = (moveTarget.position - transform.position).normalized;
        rb.linearVelocity = direction * moveSpeed;

        // This fires once per arrival, because each branch either starts a routine that leaves
        // Moving before its first yield or sets a new, distant target.
        if (Vector2.Distance(transform.position, moveTarget.position) < 0.2f)
        {
            ArrivedAtDestination();
        }
    }

    void ArrivedAtDestination()
    {
        if (moveTarget == leftPoint || moveTarget == rightPoint)
        {
            StartCoroutine(BulletConeRoutine());
        }
        else if (moveTarget == centerPoint)
        {
            AttackType chosenAttack;
            int attempts = 0;
            // Roll bands: below 0.30 Dash, below 0.60 TopMissiles, below 0.90 BottomMissiles,
            // otherwise Patrol (30/30/30/10%). Repeats of the last attack are rerolled, at most
            // ten times, and Patrol may repeat freely. For example, after a Dash a roll of 0.1
            // picks Dash again and forces another roll.
            do
            {
                float attackRoll = UnityEngine.Random.value;
                if (attackRoll < 0.30f) chosenAttack = AttackType.Dash;
                else if (attackRoll < 0.60f) chosenAttack = AttackType.TopMissiles;
                else if (attackRoll < 0.90f) chosenAttack = AttackType.BottomMissiles;
                else chosenAttack = AttackType.Patrol;
                attempts++;
            } while (chosenAttack == lastAttack && chosenAttack != AttackType.Patrol && attempts < 10);

            // Stored even for Patrol, which lets any attack follow a patrol.
            lastAttack = chosenAttack;

            switch (chosenAttack)
            {
                case AttackType.Dash:
                    StartCoroutine(DashRoutine());
                    break;
                case AttackType.TopMissiles:
                    moveTarget = topPoint; SwitchState(State.Moving);
                    break;
                case AttackType.BottomMissiles:
                    moveTarget = bottomPoint; SwitchState(State.Moving);
                    break;
                case AttackType.Patrol:
                    // Alternates sides: true goes right and leaves false, so the next patrol goes
                    // left.
                    moveTarget = movingRight ? rightPoint : leftPoint;
                    movingRight = !movingRight;
                    SwitchState(State.Moving);
                    break;
            }
        }
        else if (moveTarget == topPoint || moveTarget == bottomPoint)
        {
            StartCoroutine(MissileConeRoutine());
        }
    }

    /// <summary>
    /// Fires waves until bulletWaveDuration has passed; with 3 s and 0.5 s spacing that is about
    /// six waves, each aimed anew at the player.
    /// </summary>
    IEnumerator BulletConeRoutine()
    {
        SwitchState(State.BulletConeAttack);
        animator.SetBool("isShooting", true);
        float startTime = Time.time;

        while (Time.time < startTime + bulletWaveDuration)
        {
            // --- Attack Logic ---
            if (audioSource != null && bulletWaveSound != null)
            {
                audioSource.PlayOneShot(bulletWaveSound);
            }
            Vector2 directionToPlayer = (player.position - transform.position).normalized;
            // Degrees measured from +x, which matches the Vector2.right rotated below.
            float baseAngle = Mathf.Atan2(directionToPlayer.y, directionToPlayer.x) * Mathf.Rad2Deg;
            float randomizedAimAngle = baseAngle + UnityEngine.Random.Range(-aimSpreadAngle, aimSpreadAngle);
            float oscillation = Mathf.Sin(Time.time * coneWaveFrequency) * coneWaveAmplitude;
            float centerAngle = randomizedAimAngle + oscillation;

            float angleStep = bulletConeAngle / (bulletsPerWave - 1);
            // The cone is centered on the aim; 8 bullets over 90° run from center−45° to
            // center+45° in steps of about 12.86°.
            float startAngle = centerAngle - bulletConeAngle / 2f;

            for (int i = 0; i < bulletsPerWave; i++)
            {
                float currentAngle = startAngle + i * angleStep;
                Quaternion rotation = Quaternion.Euler(0, 0, currentAngle);
                // The same rotation turns the prefab and sets the travel direction, so the bullet
                // faces where it flies.
                Vector2 bulletDir = rotation * Vector2.right;
                GameObject bullet = Instantiate(enemyBulletPrefab, transform.position, rotation);
                
                bullet.GetComponent<Rigidbody2D>().linearVelocity = bulletDir * bulletSpeed;
            }
            yield return new WaitForSeconds(timeBetweenBulletWaves);
        }

        animator.SetBool("isShooting", false);
        // Every bullet attack ends by heading back to the center for a new roll.
        moveTarget = centerPoint;
        SwitchState(State.Moving);
    }

    /// <summary>
    /// A single volley whose aim is fixed once and has no oscillation; the defaults put 10 missiles
    /// across 120° in steps of 120 / 9 ≈ 13.33°, from aim−60° to aim+60°.
    /// </summary>
    IEnumerator MissileConeRoutine()
    {
        SwitchState(State.MissileConeAttack);
        animator.SetBool("isShooting", true);
        Vector2 directionToPlayer = (player.position - transform.position).normalized;
        float baseAngle = Mathf.Atan2(directionToPlayer.y, directionToPlayer.x) * Mathf.Rad2Deg;

        // Add a random angle offset to the attack
        float randomizedAimAngle = baseAngle + UnityEngine.Random.Range(-aimSpreadAngle, aimSpreadAngle);

        float angleStep = missileConeAngle / (missilesInCone - 1);
        float startAngle = randomizedAimAngle - missileConeAngle / 2f;

        for (int i = 0; i < missilesInCone; i++)
        {
            float currentAngle = startAngle + i * angleStep;
            Quaternion rotation = Quaternion.Euler(0, 0, currentAngle);
            GameObject missileObject = Instantiate(enemyMissilePrefab, transform.position, rotation);
            EnemyMissile missileScript = missileObject.GetComponent<EnemyMissile>();
            // The spawn rotation only sets each missile's first heading; SetTarget lets it steer
            // toward the player afterward.
            missileScript.SetTarget(player);
        }
        // Holds still for a second before returning to the center.
        yield return new WaitForSeconds(1f);
        animator.SetBool("isShooting", false);
        moveTarget = centerPoint;
        SwitchState(State.Moving);
    }

    IEnumerator DashRoutine()
    {
        // Velocity is zero while charging, so the shake moves a stationary boss.
        SwitchState(State.ChargingDash);
        if (audioSource != null && chargeSound != null)
        {
            // PlayOneShot allows the sound to be played without interrupting other sounds
            audioSource.PlayOneShot(chargeSound);
        }
        // Start the shake effect in parallel
        StartCoroutine(ShakeRoutine(chargeDelay, chargeShakeMagnitude));
        chargeParticleEffect.Play();

        yield return new WaitForSeconds(chargeDelay);

        SwitchState(State.Dashing);
        if (audioSource != null && dashSound != null)
        {
            audioSource.PlayOneShot(dashSound);
        }
        // The direction is sampled once, at the end of the charge, so the player can sidestep
        // during the dash.
        Vector2 dashDirection = (player.position - transform.position).normalized;
        // This velocity lasts for dashDuration, because Dashing is not zeroed and Update does not
        // steer outside Moving.
        rb.linearVelocity = dashDirection * dashSpeed;
        dashParticleEffect.Play();
        yield return new WaitForSeconds(dashDuration);
        SwitchState(State.ReturningToCenter);
        moveTarget = centerPoint;
        // Steers back to the center here instead of in UpdateMovingState, using the same 0.2-unit
        // arrival radius.
        while (Vector2.Distance(transform.position, centerPoint.position) > 0.2f)
        {
            Vector2 returnDirection = (centerPoint.position - transform.position).normalized;
            rb.linearVelocity = returnDirection * moveSpeed;
            yield return null;
        }

        // Cooldown zeroes the velocity, leaving the boss parked at the center.
        SwitchState(State.Cooldown);
        yield return new WaitForSeconds(postActionCooldown);

        // After a dash the boss patrols to a side point instead of rolling again at the center.
        moveTarget = movingRight ? rightPoint : leftPoint;
        movingRight = !movingRight;
        SwitchState(State.Moving);
    }

    IEnumerator ShakeRoutine(float duration, float magnitude)
    {
        // Offsets are random each frame around the position at the start, up to ±magnitude on each
        // axis.
        Vector3 originalPos = transform.localPosition;
        float elapsed = 0.0f;

        try
        {
            while (elapsed < duration)
            {
                float x = UnityEngine.Random.Range(-1f, 1f) * magnitude;
                float y = UnityEngine.Random.Range(-1f, 1f) * magnitude;

                transform.localPosition = originalPos + new Vector3(x, y, 0);
                elapsed += Time.deltaTime;
                yield return null;
            }
        }
        finally
        {
            // Reset position after shaking
            transform.localPosition = originalPos;
        }
    }

    public void TakeDamage(int damage, Transform damageSource)
    {
        if (isDying) return;
        // Health may go negative; any value of 0 or below triggers Die.
        currentHealth -= damage;
        // Starting and stopping by name lets a new hit restart the flash from red instead of
        // running two flashes at once.
        StopCoroutine("FlashWhite"); // Stop any existing flash
        StartCoroutine("FlashWhite"); // Start a new flash
        if (currentHealth <= 0)
        {
            Die();
        }
    }
    IEnumerator FlashWhite()
    {
        try
        {
            // Switch to red
            spriteRenderer.color = Color.red;
            // Red for 0.1 s, then white for 0.1 s, then back to the original color.
            yield return new WaitForSeconds(.1f); // Wait a short moment

            // Then flash to white
            spriteRenderer.color = Color.white;
            yield return new WaitForSeconds(.1f);
        }
        finally
        {
            // Restore only if not dying yet
            if (!isDying)
            {
                spriteRenderer.color = originalColor;
            }
        }
    }

    void Die()
    {
        if (isDying) return;
        isDying = true;
        // The event is raised before the coroutines are stopped and the components are disabled.
        OnBossDied?.Invoke();

        // Stop all current actions like shooting or patrolling
        StopAllCoroutines();
        this.enabled = false; // Disable the boss's AI
        GetComponent<Collider2D>().enabled = false; // Disable collider so player can't hit it
        if (rb != null)
        {
            rb.simulated = false; // Stop physics movement
        }

        // Start the final death sequence
        StartCoroutine(DeathSequenceRoutine());
    }

    IEnumerator DeathSequenceRoutine()
    {
        // Change color to red and stop thruster
        Vector3 spawnPosition = transform.position;
        spriteRenderer.color = Color.red;
        thruster.Stop();

        // With the defaults the shake lasts 5 × 0.3 = 1.5 s, matching the first run of explosions.
        float totalDeathDuration = numberOfDeathExplosions * timeBetweenDeathExplosions;
        StartCoroutine(ShakeRoutine(totalDeathDuration, deathShakeMagnitude));

        // Spawn a series of explosions over time
        for (int i = 0; i < numberOfDeathExplosions; i++)
        {
            // Each explosion lands at a random point within 2 units of the boss.
            Vector2 randomPoint = UnityEngine.Random.insideUnitCircle * 2.0f;
            spawnPosition = transform.position + (Vector3)randomPoint;

            if (deathExplosionPrefab != null)
            {
                Instantiate(deathExplosionPrefab, spawnPosition, Quaternion.identity);
            }
            if (audioSource != null && deathSound != null)
            {
                audioSource.PlayOneShot(deathSound);
            }
            yield return new WaitForSeconds(timeBetweenDeathExplosions);
        }

        // Spawn powerup
        foreach (var lootItem in lootTable)
        {
            // dropChance is read as a percent; 25 drops the item when the roll in [0, 100] is 25
            // or less.
            if (UnityEngine.Random.Range(0f, 100f) <= lootItem.dropChance)
            {
                Instantiate(lootItem.itemPrefab, transform.position, Quaternion.identity);
            }
        }

        // Wait briefly, then play a few final explosions and destroy the boss
        yield return new WaitForSeconds(1.0f);
        // Integer division gives 5 / 2 = 2 final explosions, and these play no sound.
        for (int i = 0; i < numberOfDeathExplosions / 2; i++) // Spawn half as many final explosions
        {
            Vector2 randomPoint = UnityEngine.Random.insideUnitCircle * 2.0f;
            spawnPosition = transform.position + (Vector3)randomPoint;
            if (deathExplosionPrefab != null)
            {
                Instantiate(deathExplosionPrefab, spawnPosition, Quaternion.identity);
            }

            yield return new WaitForSeconds(timeBetweenDeathExplosions);
        }

        Destroy(gameObject);
    }
}
