/*
 * Gives every player test a common base. The constructor resets Host so that each test begins
 * empty, and static helpers build what a scene would hold: colliders, prefabs, a fully wired
 * player, a boss with its waypoints, and a main camera, plus input contexts for calling handlers
 * directly. Layers are fixed numbers that the helpers turn into masks with 1 << layer, so the
 * tests and the components they configure agree on them. The helpers only create objects, and the
 * test decides when Host runs a frame, so start-up happens after everything is wired.
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

// The tests share the stand-in's one static world, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from a fresh, empty world and builds what it needs the way a scene would.
/// </summary>
public abstract class SceneTest
{
    /// <summary>
    /// These numbers feed both GameObject.layer and the masks built from them, so changing one
    /// changes which hits and ground checks count in every test.
    /// </summary>
    protected const int GroundLayer = 6, EnemyLayer = 7, PlatformLayer = 8, WallLayer = 9, ProjectileLayer = 10;

    protected SceneTest() { Host.Reset(); }

    /// <summary>
    /// Performed carries a Vector2 so Move can read a direction. Jump, dash and drop tests pass the
    /// default zero.
    /// </summary>
    protected static InputAction.CallbackContext Performed(float x = 0f, float y = 0f) =>
        new InputAction.CallbackContext(InputActionPhase.Performed, new Vector2(x, y));

    /// <summary>
    /// Canceled carries no value, like a released button.
    /// </summary>
    protected static InputAction.CallbackContext Canceled() => new InputAction.CallbackContext(InputActionPhase.Canceled);

    /// <summary>
    /// Centres a BoxCollider2D of the given size at (x, y), so each edge lies half the width or
    /// height away. With trigger set, it overlaps other colliders without blocking them.
    /// </summary>
    protected static GameObject Box(string name, float x, float y, float width = 1f, float height = 1f, int layer = 0, bool trigger = false)
    {
        var go = new GameObject(name) { layer = layer };
        go.transform.position = new Vector3(x, y, 0f);
        var box = go.AddComponent<BoxCollider2D>();
        box.size = new Vector2(width, height);
        box.isTrigger = trigger;
        return go;
    }

    /// <summary>
    /// Adds a trigger box, 0.2 square by default, and a Rigidbody2D, so tests can give each
    /// instance a velocity.
    /// </summary>
    protected static GameObject Prefab(string name, float size = 0.2f)
    {
        GameObject prefab = Host.Prefab(name);
        var box = prefab.AddComponent<BoxCollider2D>();
        box.size = new Vector2(size, size);
        box.isTrigger = true;
        prefab.AddComponent<Rigidbody2D>();
        return prefab;
    }

    /// <summary>Sets a private [SerializeField] field, as the Inspector would.</summary>
    protected static void Inspector(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

    /// <summary>
    /// A 100-wide, 1-high box centred half a unit below top, so its upper face lies exactly at top.
    /// </summary>
    protected static GameObject Ground(float top = 0f, int layer = GroundLayer) => Box("Ground", 0f, top - 0.5f, 100f, 1f, layer);

    /// <summary>A Player as shared/JOBS.md lists it, feet at its pivot, the wall check half a unit ahead.</summary>
    protected static GameObject Player(float x = 0f, float y = 0f)
    {
        // The 1 by 2 collider is offset up by 1, so it spans from the pivot to 2 above it. This
        // keeps the GroundCheck child, at the pivot, on the ground's top face.
        GameObject player = Box("Player", x, y, 1f, 2f);
        player.tag = "Player";
        player.GetComponent<BoxCollider2D>().offset = new Vector2(0f, 1f);
        var feet = new GameObject("GroundCheck");
        feet.transform.SetParent(player.transform, false);
        var front = new GameObject("WallCheck");
        front.transform.SetParent(player.transform, false);
        front.transform.localPosition = new Vector3(0.5f, 1f, 0f);
        player.AddComponent<SpriteRenderer>();
        var movement = player.AddComponent<PlayerMovement>();
        movement.rb = player.AddComponent<Rigidbody2D>();
        movement.animator = player.AddComponent<Animator>();
        movement.groundCheckPos = feet.transform;
        movement.wallCheckPos = front.transform;
        // Platform layers count as ground too, so the player stands on one-way platforms as well
        // as dropping through them.
        movement.groundLayer = 1 << GroundLayer | 1 << PlatformLayer;
        movement.platformLayer = 1 << PlatformLayer;
        movement.wallLayer = 1 << WallLayer;
        movement.smokeFX = player.AddComponent<ParticleSystem>();
        var shooting = player.AddComponent<PlayerShooting>();
        shooting.shotSound = new AudioClip("shot", 0.1f);
        // Each player gets its own bullet prefab, which collides only with EnemyLayer.
        shooting.bulletPrefab = Prefab("Bullet");
        shooting.bulletPrefab.AddComponent<Bullet>().collisionLayers = 1 << EnemyLayer;
        // PlayerHealth shares the movement's Animator, so death triggers can be read through
        // movement.animator.
        player.AddComponent<PlayerHealth>().animator = movement.animator;
        player.AddComponent<Collector>();
        return player;
    }

    /// <summary>
    /// A bare transform at (x, y), used as a boss waypoint.
    /// </summary>
    static Transform Point(string name, float x, float y)
    {
        var point = new GameObject(name);
        point.transform.position = new Vector3(x, y, 0f);
        return point.transform;
    }

    /// <summary>A boss at the centre point (0, 5), sides at x = -8 and 8, top and bottom at y = 9 and 1.</summary>
    protected static BossController Boss(Transform player)
    {
        GameObject boss = Box("Boss", 0f, 5f, 2f, 2f, EnemyLayer);
        boss.AddComponent<SpriteRenderer>();
        var thruster = new GameObject("Thruster");
        thruster.transform.SetParent(boss.transform, false);
        // The Thruster child gets an AudioSource of its own, separate from the boss object.
        thruster.AddComponent<AudioSource>();
        var ai = boss.AddComponent<BossController>();
        ai.player = player;
        ai.flight = new GameObject("Flight").AddComponent<ParticleSystem>();
        ai.chargeParticleEffect = new GameObject("Charge").AddComponent<ParticleSystem>();
        ai.dashParticleEffect = new GameObject("Dash").AddComponent<ParticleSystem>();
        ai.damage1 = new GameObject("Damage1").AddComponent<ParticleSystem>();
        ai.damage2 = new GameObject("Damage2").AddComponent<ParticleSystem>();
        ai.damage3 = new GameObject("Damage3").AddComponent<ParticleSystem>();
        ai.leftPoint = Point("Left", -8f, 5f);
        ai.centerPoint = Point("Center", 0f, 5f);
        ai.rightPoint = Point("Right", 8f, 5f);
        ai.topPoint = Point("Top", 0f, 9f);
        ai.bottomPoint = Point("Bottom", 0f, 1f);
        // Enemy bullets and missiles go on ProjectileLayer, apart from the ground, enemy and
        // player layers.
        ai.enemyBulletPrefab = Prefab("EnemyBullet");
        ai.enemyBulletPrefab.layer = ProjectileLayer;
        ai.enemyBulletPrefab.AddComponent<EnemyBullet>();
        ai.enemyMissilePrefab = Prefab("Missile");
        ai.enemyMissilePrefab.layer = ProjectileLayer;
        ai.enemyMissilePrefab.AddComponent<EnemyMissile>();
        return ai;
    }

    protected static Camera MainCamera()
    {
        // The camera sits 10 units back on z, facing the z = 0 plane, so WorldToScreenPoint turns
        // the tests' world points into cursor positions.
        var go = new GameObject("Main Camera") { tag = "MainCamera" };
        go.transform.position = new Vector3(0f, 0f, -10f);
        return go.AddComponent<Camera>();
    }
}
