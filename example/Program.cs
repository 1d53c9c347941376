// Plays the host's part for the game's scripts on the Unity stand-in (stubs/): builds the scenes
// "MainMenu" and "MainPhase" from the game's classes, presses the Start button, then feeds input
// frame by frame and prints what the game's code did, read from its objects.
using System.Reflection;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// The code turns these layer numbers into masks as 1 << layer, so GroundLayer gives 64 and
// EnemyLayer gives 128.
const int GroundLayer = 6, EnemyLayer = 7, EnemyProjectileLayer = 10;
// One shared clip instance: the player's shooting component gets it in BuildMainPhase, and Frame
// counts shots by matching PlayOneShot entries against this very object.
var shotSound = new AudioClip("shot", 0.2f);
// The drone's health field is private, so Frame reads it through reflection; if the field were
// renamed, GetField would return null and the first read would throw.
FieldInfo droneHealthField = typeof(FlyingDrone).GetField("currentHealth", BindingFlags.Instance | BindingFlags.NonPublic);

// The project's settings: enemy projectiles pass through enemies; the run is repeatable.
Physics2D.IgnoreLayerCollision(EnemyProjectileLayer, EnemyLayer);
UnityEngine.Random.InitState(7);
// Each scene is built by its delegate: MainMenu holds only the menu manager, and MainPhase comes
// from BuildMainPhase.
SceneManager.Register("MainMenu", () => new GameObject("Menu").AddComponent<MainMenuManager>());
SceneManager.Register("MainPhase", BuildMainPhase);
SceneManager.LoadScene("MainMenu");
// One frame runs before the scene name is read, because the requested load is carried out at the
// end of a frame.
Host.RunFrame();
System.Console.WriteLine("Scene loaded: " + SceneManager.GetActiveScene().name);

UnityEngine.Object.FindFirstObjectByType<MainMenuManager>().StartGame(); // the Start button
Host.RunFrame();
System.Console.WriteLine("Scene loaded: " + SceneManager.GetActiveScene().name);

// Index 0 throws if nothing is tagged Player; BuildMainPhase creates exactly one such object.
GameObject player = GameObject.FindGameObjectsWithTag("Player")[0];
var movement = player.GetComponent<PlayerMovement>();
var health = player.GetComponent<PlayerHealth>();
var audio = player.GetComponent<AudioSource>();
FlyingDrone drone = UnityEngine.Object.FindFirstObjectByType<FlyingDrone>();
HealthItem loot = null;
// The trackers start at the full values, so Frame prints only once a value differs from them.
int shots = 0, droneHealth = drone.maxHealth, playerHealth = health.maxHealth;

// At 60 frames a second this is half a second to the right, a third of a second to the left, then
// one frame with the input released.
Walk(1f, 30);
Walk(-1f, 20);
Walk(0f, 1);
System.Console.WriteLine($"Player walked to x = {player.transform.position.x:F2}, facing {(movement.isFacingRight ? "right" : "left")}");

// The loop ends when the drone is gone or disabled, or after 1200 frames, which is twenty seconds
// at the default 1/60 s step.
for (int i = 0; drone != null && drone.enabled && i < 1200; i++)
{
    if (i % 15 == 0) // a left click at the drone four times a second
    {
        // With the camera at (0, 2), orthographic size 5 and a 1920 by 1080 screen, the drone's
        // start at (-10, 4) maps to about (-120, 756), which is left of the screen edge.
        Input.mousePosition = Camera.main.WorldToScreenPoint(drone.transform.position);
        // The press counts only in the next frame, because the frame's end clears it.
        Input.PressMouseButton(0);
    }
    Frame();
}
// Frame looks for the item only once the drone's health reaches zero or less, so the drop gets up
// to ten more frames to appear.
for (int i = 0; loot == null && i < 10; i++) Frame();

// Walk under the dropped item and jump into it.
while (loot != null && Mathf.Abs(loot.transform.position.x - player.transform.position.x) > 0.3f)
    Walk(Mathf.Sign(loot.transform.position.x - player.transform.position.x), 1);
// The walk is released first so that the jump goes straight up under the item.
Walk(0f, 1);
// The jump is held for up to 60 frames and ends early once loot compares equal to null; the
// Canceled call then releases it.
movement.Jump(new InputAction.CallbackContext(InputActionPhase.Performed));
for (int i = 0; loot != null && i < 60; i++) Frame();
movement.Jump(new InputAction.CallbackContext(InputActionPhase.Canceled));
Frame();
System.Console.WriteLine(loot == null ? "Picked up the loot" : "Missed the loot");

UnityEngine.Object.FindFirstObjectByType<GameManager>().UnloadGameScene(); // the pause menu's quit-to-menu button
Host.RunFrame();
System.Console.WriteLine("Scene loaded: " + SceneManager.GetActiveScene().name);
// The following loop keeps running frames until Application.Quit has set Host.quitRequested.
UnityEngine.Object.FindFirstObjectByType<MainMenuManager>().QuitGame(); // the Quit button
while (!Host.quitRequested) Host.RunFrame();
System.Console.WriteLine("Run ended.");

void Walk(float x, int frames)
{
    // A zero x sends a Canceled callback; any other x sends a Performed one carrying (x, 0).
    movement.Move(new InputAction.CallbackContext(x == 0f ? InputActionPhase.Canceled : InputActionPhase.Performed, new Vector2(x, 0f)));
    for (int i = 0; i < frames; i++) Frame();
}

// One frame, then a line for each thing the game's code changed.
void Frame()
{
    Host.RunFrame();
    // oneShots keeps every clip played since the player was built, so the count only grows; two
    // shots in one frame print once, with the new total.
    int shotCount = audio.oneShots.FindAll(clip => clip == shotSound).Count;
    if (shotCount > shots) System.Console.WriteLine($"Shot {shots = shotCount} toward the drone");
    // The null check stops the reflection reads once the drone is gone, and the assignment inside
    // the message updates the tracker.
    if (drone != null && (int)droneHealthField.GetValue(drone) != droneHealth)
        System.Console.WriteLine($"Drone health {droneHealth = (int)droneHealthField.GetValue(drone)}/{drone.maxHealth}");
    // `is null` tests the reference itself, so once the item is found the lookup never runs again,
    // even after the item is destroyed.
    if (loot is null && droneHealth <= 0 && (loot = UnityEngine.Object.FindFirstObjectByType<HealthItem>()) != null)
        System.Console.WriteLine($"Drone died; loot dropped: {loot.name} at {loot.transform.position}");
    if (health.currentHealth != playerHealth)
        System.Console.WriteLine($"Player health {playerHealth = health.currentHealth}/{health.maxHealth}");
}

void BuildMainPhase()
{
    // The MainCamera tag lets Camera.main find this camera, which the aiming in the drone loop
    // depends on.
    var camera = new GameObject("Main Camera") { tag = "MainCamera" };
    camera.transform.position = new Vector3(0f, 2f, -10f);
    camera.AddComponent<Camera>();
    // A box 100 wide and 1 high, centred at y = -0.5, puts the ground's top at y = 0.
    Box(new GameObject("Ground") { layer = GroundLayer }, new Vector3(0f, -0.5f, 0f), new Vector2(100f, 1f), false);

    var player = new GameObject("Player") { tag = "Player" };
    // A 1-by-2 box offset up by 1 spans y = 0 to 2 from the player's origin, so the player stands
    // on the ground with GroundCheck at its feet.
    Box(player, Vector3.zero, new Vector2(1f, 2f), false).offset = new Vector2(0f, 1f);
    var feet = new GameObject("GroundCheck");
    feet.transform.SetParent(player.transform);
    var front = new GameObject("WallCheck");
    front.transform.SetParent(player.transform);
    // WallCheck sits half the player's width out to the right, at mid height.
    front.transform.localPosition = new Vector3(0.5f, 1f, 0f);
    player.AddComponent<SpriteRenderer>();
    var movement = player.AddComponent<PlayerMovement>();
    movement.rb = player.AddComponent<Rigidbody2D>();
    movement.animator = player.AddComponent<Animator>();
    movement.groundCheckPos = feet.transform;
    movement.wallCheckPos = front.transform;
    movement.groundLayer = 1 << GroundLayer;
    var shooting = player.AddComponent<PlayerShooting>();
    shooting.shotSound = shotSound;
    // A prefab stays out of the scene and only its clones act; the bullet's trigger box is 0.2
    // square.
    shooting.bulletPrefab = Box(Host.Prefab("Bullet"), Vector3.zero, new Vector2(0.2f, 0.2f), true).gameObject;
    shooting.bulletPrefab.AddComponent<Rigidbody2D>();
    // << binds tighter than |, so the mask is 128 | 64 = 192, which covers enemies and ground.
    shooting.bulletPrefab.AddComponent<Bullet>().collisionLayers = 1 << EnemyLayer | 1 << GroundLayer;
    player.AddComponent<PlayerHealth>().animator = movement.animator;
    player.AddComponent<Collector>();

    var drone = new GameObject("Drone") { tag = "Enemy", layer = EnemyLayer };
    Box(drone, new Vector3(-10f, 4f, 0f), Vector2.one, false);
    drone.AddComponent<SpriteRenderer>();
    var ai = drone.AddComponent<FlyingDrone>();
    ai.player = player.transform;
    ai.floorLayer = 1 << GroundLayer;
    ai.enemyBulletPrefab = Box(Host.Prefab("EnemyBullet"), Vector3.zero, new Vector2(0.2f, 0.2f), true).gameObject;
    // Layer 10 ignores layer 7, so the drone's own shots pass through it.
    ai.enemyBulletPrefab.layer = EnemyProjectileLayer;
    ai.enemyBulletPrefab.AddComponent<EnemyBullet>();
    GameObject healthItem = Box(Host.Prefab("HealthItem"), Vector3.zero, Vector2.one, true).gameObject;
    healthItem.AddComponent<HealthItem>();
    ai.lootTable.Add(new LootItem { itemPrefab = healthItem, dropChance = 100f });

    var manager = new GameObject("GameManager").AddComponent<GameManager>();
    manager.pauseScreen = new GameObject("PauseScreen");
    manager.pauseScreen.SetActive(false);
    manager.gameOverScreen = new GameObject("GameOverScreen");
    manager.gameOverCanvasGroup = manager.gameOverScreen.AddComponent<CanvasGroup>();
    manager.gameOverScreen.SetActive(false);
    manager.playerMovement = movement;
    manager.playerShooting = shooting;

    var healthBar = new GameObject("HealthBar").AddComponent<HealthBarUI>();
    healthBar.heartIconPrefab = Host.Prefab("Heart");
    healthBar.heartIconPrefab.AddComponent<Image>();
    healthBar.fullHeartSprite = new Sprite { name = "FullHeart" };
    healthBar.emptyHeartSprite = new Sprite { name = "EmptyHeart" };
}

// Box sets the position, adds a box collider of that size and returns it, so callers can set its
// offset or take its gameObject.
BoxCollider2D Box(GameObject go, Vector3 position, Vector2 size, bool trigger)
{
    go.transform.position = position;
    var box = go.AddComponent<BoxCollider2D>();
    box.size = size;
    box.isTrigger = trigger;
    return box;
}
