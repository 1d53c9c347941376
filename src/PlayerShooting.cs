using UnityEngine;

// Unity adds these components automatically if they are missing.
[RequireComponent(typeof(AudioSource), typeof(Rigidbody2D), typeof(PlayerMovement))]
public class PlayerShooting : MonoBehaviour
{
    [Header("Bullet Settings")]
    public GameObject bulletPrefab;
    public float bulletSpeed = 50f;

    [Header("Orbital Spawn")]
    public float spawnOrbitRadius = 0.75f;
    public Vector2 spawnCenterOffset = new Vector2(0f, 1f);

    [Header("Firing Rate")]
    public float fireRate = 5f;
    private float nextFireTime;

    // A flag to control whether the player can shoot. Defaults to true.
    public bool canShoot = true;

    [Header("Audio")]
    public AudioClip shotSound;
    private AudioSource audioSource;
    private Rigidbody2D playerRb;
    private PlayerMovement playerMovement;
    private void Start()
    {
        // No null checks are needed: RequireComponent makes Unity add
        // any missing component.
        audioSource = GetComponent<AudioSource>();
        playerRb = GetComponent<Rigidbody2D>();
        playerMovement = GetComponent<PlayerMovement>();
    }

    void OnEnable()
    {
        PlayerHealth.OnPlayerDied += HandlePlayerDied;
    }

    void OnDisable()
    {
        PlayerHealth.OnPlayerDied -= HandlePlayerDied;
    }

    void HandlePlayerDied()
    {
        canShoot = false; // Player can't shoot when dead
    }
    void Update()
    {
        // Only allow shooting if the flag is true AND the fire rate cooldown has passed.
        if (Input.GetMouseButtonDown(0) && canShoot && Time.time >= nextFireTime)
        {
            Shoot();
        }
    }

    public void Shoot()
    {
        // Set the cooldown for the next shot.
        nextFireTime = Time.time + 1f / fireRate;

        // --- Step 1: Get the mouse position in world space ---
        Vector3 mouseWorldPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        // Puts the mouse point on the player's plane so the direction has no depth component.
        mouseWorldPos.z = transform.position.z;

        // --- Step 2: Calculate the Orbit Spawn Position and Firing Direction ---
        Vector3 orbitCenterWorldPos = transform.position + new Vector3(spawnCenterOffset.x, spawnCenterOffset.y, 0f);
        // Direction is measured from the player's pivot, not the orbit center, then the bullet is
        // aimed again from its spawn point.
        Vector3 directionFromOrbitCenter = (mouseWorldPos - transform.position).normalized;

        Vector3 spawnPosition = orbitCenterWorldPos + directionFromOrbitCenter * spawnOrbitRadius;
        Vector3 firingDirection = (mouseWorldPos - spawnPosition).normalized;

        // --- Step 3: Instantiate and set velocity ---
        GameObject bulletGO = Instantiate(bulletPrefab, spawnPosition, Quaternion.identity);

        // Rotate the bullet to face the firing direction
        float bulletRotation = Mathf.Atan2(firingDirection.y, firingDirection.x) * Mathf.Rad2Deg;
        // Subtracts 90 degrees because the bullet sprite points up at zero rotation.
        bulletGO.transform.rotation = Quaternion.Euler(0, 0, bulletRotation - 90);

        // Adds the player's velocity so bullets keep their speed relative to a moving shooter.
        Vector2 bulletVelocity = new Vector2(firingDirection.x, firingDirection.y) * bulletSpeed + playerRb.linearVelocity;
        bulletGO.GetComponent<Rigidbody2D>().linearVelocity = bulletVelocity;

        // play shot sound
        audioSource.PlayOneShot(shotSound);
    }
}
