/*
 * Runs each enemy type and the boss through Host-driven frames in a scene that holds ground and a
 * player, then checks velocities, sounds, spawned clones, damage dealt and destruction. The
 * constructor builds the shared scene and sets two layer-ignore pairs before any test body runs.
 * Helpers build enemies on the enemy layer with the components they read, plus a Feet child at
 * their bottom edge, and projectile prefabs on the projectile layer. Tests advance time with
 * Host.Run or Host.RunFrame and read state back, sometimes through reflection on non-public
 * members, counting spawned objects by their exact clone names.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>Enemies and the boss: J21-J31. The player stands at the origin on the ground.</summary>
public class EnemyTests : SceneTest
{
    readonly GameObject player;
    readonly PlayerHealth health;
    /// <summary>
    /// One clip is assigned to every sound field, so a Contains check on oneShots shows that the
    /// sound was played, not which field supplied it.
    /// </summary>
    readonly AudioClip sound = new AudioClip("sound", 1f);

    /// <summary>
    /// xUnit builds a new instance of this class for each Fact, so every test starts from this
    /// constructor's setup.
    /// </summary>
    public EnemyTests()
    {
        Ground();
        player = Player();
        health = player.GetComponent<PlayerHealth>();
        // The project's layer matrix: enemy projectiles pass their shooters and each other.
        Physics2D.IgnoreLayerCollision(ProjectileLayer, ProjectileLayer);
        // Only projectile-versus-projectile and projectile-versus-enemy are switched off here, so
        // projectiles still meet the player and the ground, which the hit tests in J26 and J27
        // rely on.
        Physics2D.IgnoreLayerCollision(ProjectileLayer, EnemyLayer);
    }

    /// <summary>
    /// The sprite, animator and audio components are added before T, and by the stub's AddComponent
    /// a MonoBehaviour on an active object is woken at once, so T's wake already finds them. Fields
    /// that callers set afterwards are assigned only after that wake.
    /// </summary>
    static T Enemy<T>(float x, float y) where T : MonoBehaviour
    {
        GameObject go = Box(typeof(T).Name, x, y, 1f, 1f, EnemyLayer);
        go.tag = "Enemy";
        go.AddComponent<SpriteRenderer>();
        go.AddComponent<Animator>();
        go.AddComponent<AudioSource>();
        var feet = new GameObject("Feet");
        // Passing false keeps the child's local values as they are, so the next line alone places
        // it; with true its world origin and the parent's scale would first be converted into
        // local values.
        feet.transform.SetParent(go.transform, false);
        // The box is one unit tall and centred on y, so -0.5 puts the feet on its bottom edge.
        feet.transform.localPosition = new Vector3(0f, -0.5f, 0f);
        return go.AddComponent<T>();
    }

    acid_walker Walker(float x)
    {
        var walker = Enemy<acid_walker>(x, 0.5f);
        walker.player = player.transform;
        walker.groundCheckPos = walker.transform.Find("Feet");
        // A layer mask has one bit per layer index, so the ground layer is selected by shifting 1
        // left by that index.
        walker.groundLayer = 1 << GroundLayer;
        walker.smokeFX = walker.gameObject.AddComponent<ParticleSystem>();
        return walker;
    }

    /// <summary>
    /// Passing MonoBehaviour itself as T yields a bare prefab with no script added, as Mech does
    /// for its shell.
    /// </summary>
    static GameObject Projectile<T>(string name, float size = 0.2f) where T : MonoBehaviour
    {
        GameObject prefab = Prefab(name, size);
        prefab.layer = ProjectileLayer;
        if (typeof(T) != typeof(MonoBehaviour)) prefab.AddComponent<T>();
        return prefab;
    }

    /// <summary>
    /// The stub's FindObjectsByType looks only at components of objects active in the hierarchy, so
    /// destroyed or deactivated objects drop out of these counts.
    /// </summary>
    static T[] Objects<T>() where T : Object => Object.FindObjectsByType<T>(FindObjectsSortMode.None);
    /// <summary>
    /// Every GameObject holds exactly one Transform, so this counts live, active objects whose name
    /// is exactly the one given.
    /// </summary>
    static int Named(string name) => Objects<Transform>().Count(t => t.name == name);

    [Fact]
    public void J21_AcidWalkerWakesChasesAndDies()
    {
        acid_walker walker = Walker(30f);
        var rb = walker.GetComponent<Rigidbody2D>();
        var sprite = walker.GetComponent<SpriteRenderer>();
        // A starting colour that is neither red nor white makes both the red flash and its end
        // visible.
        sprite.color = Color.blue;
        walker.deathSound = sound;
        walker.deathExplosionPrefab = Host.Prefab("Explosion");
        Host.Run(0.1f);
        Assert.Equal(0f, rb.linearVelocity.x); // asleep beyond 25 units
        // Moving to x = 10 puts the walker 10 units from the player, inside 25, and the expected
        // -3 means it heads left toward the origin.
        walker.transform.position = new Vector3(10f, 0.5f, 0f);
        Host.Run(0.1f);
        Assert.Equal(-3f, rb.linearVelocity.x);

        walker.TakeDamage(1, player.transform);
        Assert.Equal(Color.red, sprite.color);
        // The walker is at x = 10 and the hit's source at 0, so knockback pushes the walker's
        // velocity toward +x, from -3 to about -2.
        Assert.InRange(rb.linearVelocity.x, -2.01f, -1.99f); // knocked back away from the source
        Host.Run(0.05f);
        // The second hit lands 0.05 s after the first; 0.3 s later the colour is expected to be
        // blue again.
        walker.TakeDamage(1, player.transform); // a second hit while still red
        Host.Run(0.3f);
        Assert.Equal(Color.blue, sprite.color);
        // The three hits add up to 1 + 1 + 3 = 5 damage, which is expected to start the death
        // checked below.
        walker.TakeDamage(3, player.transform);

        Assert.False(walker.GetComponent<Collider2D>().enabled);
        Assert.False(rb.simulated);
        Assert.Contains(sound, walker.GetComponent<AudioSource>().oneShots);
        Assert.Equal(1, Named("Explosion(Clone)"));
        Host.Run(2.1f);
        // The stub's == treats a destroyed object as null, so this passes once the walker has been
        // destroyed within 2.1 s.
        Assert.True(walker == null);
    }

    [Fact]
    public void J21_AcidWalkerJumpsAtAWallOncePerCooldown()
    {
        acid_walker walker = Walker(10f);
        // The wall spans x 8.5 to 9.5 and is two units tall, right beside the walker's box, which
        // spans 9.5 to 10.5.
        Box("Wall", 9f, 1f, 1f, 2f, GroundLayer);
        var rb = walker.GetComponent<Rigidbody2D>();
        // With both axes frozen the box never moves, and the stub applies no gravity, so each jump
        // impulse stays in linearVelocity.y and the total counts the jumps made in 1.5 s.
        rb.constraints = RigidbodyConstraints2D.FreezePositionX | RigidbodyConstraints2D.FreezePositionY; // stays grounded

        Host.Run(1.5f);

        Assert.Equal(16f, rb.linearVelocity.y); // two jump impulses of 8, a second apart
    }

    [Fact]
    public void J22_AcidDamagerHitsThenRestsForASecond()
    {
        Box("Acid", 5f, 1f, 1f, 1f, 0, true).AddComponent<AcidWalkerDamager>();
        PlayerHealth other = Player(20f, 0f).GetComponent<PlayerHealth>();
        Host.RunFrame();

        // The player reaches the acid first and is hit at about t = 0.
        player.transform.position = new Vector3(5f, 0f, 0f);
        Host.Run(0.5f);
        // The second player enters 0.5 s after that hit, inside the one-second rest, so it must
        // stay at 5 although both remain inside for 0.6 s.
        other.transform.position = new Vector3(5f, 0f, 0f);
        Host.Run(0.6f);
        // Only one point is lost although the player stays in the acid for 1.1 s.
        Assert.Equal(4, health.currentHealth);
        Assert.Equal(5, other.currentHealth);
        other.transform.position = new Vector3(20f, 0f, 0f);
        Host.Run(0.05f);
        // Leaving and re-entering about 1.15 s after the first hit falls outside the rest, so this
        // entry is expected to cost a point.
        other.transform.position = new Vector3(5f, 0f, 0f);
        Host.Run(0.05f);
        Assert.Equal(4, other.currentHealth);
    }

    WalkerMech Mech(float x)
    {
        var mech = Enemy<WalkerMech>(x, 0.5f);
        mech.player = player.transform;
        mech.groundCheckPos = mech.transform.Find("Feet");
        mech.groundLayer = 1 << GroundLayer;
        mech.cannonShot = mech.stepSound = sound;
        mech.normalProjectilePrefab = Projectile<MonoBehaviour>("Shell");
        mech.missilePrefab = Projectile<EnemyMissile>("Missile");
        return mech;
    }

    [Fact]
    public void J23_WalkerMechWalksUpFacingThePlayerAndStopsWhenItDies()
    {
        WalkerMech mech = Mech(-14f);
        // The mech starts 14 units from the player, well beyond this 5-unit range, so it should
        // still be walking after 0.1 s.
        mech.attackRange = 5f;
        var rb = mech.GetComponent<Rigidbody2D>();
        Host.Run(0.1f);
        // The player is to the right, so the mech's 2.5 units per second are positive in x, and
        // its sprite is expected to be flipped.
        Assert.Equal(2.5f, rb.linearVelocity.x);
        Assert.True(mech.GetComponent<SpriteRenderer>().flipX);
        mech.PlayStepSound(); // the animation event
        Assert.Contains(sound, mech.GetComponent<AudioSource>().oneShots);

        // Five damage empties the player's health, which every test here treats as a death.
        health.TakeDamage(5);
        Host.Run(1f); // the player lies within its 15 units

        Assert.Equal(0f, rb.linearVelocity.x);
    }

    [Fact]
    public void J23_WalkerMechFiresCannonShotsAndHomingMissiles()
    {
        // Seeding Random makes the mech's random draws repeat on every run, so both a shell and a
        // missile appear within 0.5 s.
        Random.InitState(3);
        WalkerMech mech = Mech(10f);
        mech.fireCooldown = 0.2f;
        // Freezing x on the prefabs carries over to their clones, so each projectile keeps its
        // spawn x while flying and the spawn point can still be read afterwards.
        mech.normalProjectilePrefab.GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.FreezePositionX;
        mech.missilePrefab.GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.FreezePositionX;
        Host.Run(0.5f);

        Rigidbody2D shell = Objects<Rigidbody2D>().First(rb => rb.name == "Shell(Clone)");
        Assert.Equal(10f, shell.linearVelocity.magnitude, 3);
        Assert.True(shell.linearVelocity.x < 0f);
        // The mech stands at x = 10 and the player at 0, so a spawn point 1.2 units toward the
        // player gives 8.8.
        Assert.Equal(8.8f, shell.transform.position.x, 3); // from the front facing the player
        Assert.Contains(sound, mech.GetComponent<AudioSource>().oneShots);
        EnemyMissile missile = Objects<EnemyMissile>().First();
        Assert.Equal(8.8f, missile.transform.position.x, 3);
        Host.Run(0.2f);
        // A transform's up turns from +y toward -x as the missile faces the player lying to its
        // left.
        Assert.True(missile.transform.up.x < -0.5f); // turned toward the player
    }

    FlyingDrone Drone(float x, float y)
    {
        var drone = Enemy<FlyingDrone>(x, y);
        drone.player = player.transform;
        drone.shootSound = sound;
        drone.enemyBulletPrefab = Projectile<EnemyBullet>("EnemyBullet");
        return drone;
    }

    [Fact]
    public void J24_FlyingDroneApproachesHoversAndFiresEveryCooldown()
    {
        // Seeding Random makes the drone's random draws repeat on every run.
        Random.InitState(1);
        FlyingDrone drone = Drone(30f, 2f);
        var rb = drone.GetComponent<Rigidbody2D>();
        Host.Run(0.5f);
        Assert.Equal(Vector2.zero, rb.linearVelocity); // asleep beyond 25 units
        // x = 10 is inside the 25-unit range; the player lies to the left, so velocity x must
        // become clearly negative.
        drone.transform.position = new Vector3(10f, 2f, 0f);
        Host.Run(0.5f);
        Assert.True(rb.linearVelocity.x < -1f);

        // At (-4.2, 2) the distance to the player at the origin is sqrt(4.2² + 2²) ≈ 4.65, inside
        // the 4-to-5-unit hover band.
        drone.transform.position = new Vector3(-4.2f, 2f, 0f);
        Host.Run(2.05f);
        List<AudioClip> shots = drone.GetComponent<AudioSource>().oneShots;
        Assert.InRange(shots.Count, 3, 4); // every 0.5 s, counted in 0.2 s AI ticks, while hovering between 4 and 5 units
        EnemyBullet bullet = Objects<EnemyBullet>().First();
        // The player is to the drone's right, so the bullet's 12 units per second must point
        // toward +x.
        Assert.Equal(12f, bullet.GetComponent<Rigidbody2D>().linearVelocity.magnitude, 3);
        Assert.True(bullet.GetComponent<Rigidbody2D>().linearVelocity.x > 0f);

        // At (-3, 2) the distance is sqrt(9 + 4) ≈ 3.61, below 4, so the drone is expected to move
        // away, further left.
        drone.transform.position = new Vector3(-3f, 2f, 0f);
        Host.Run(0.5f);
        Assert.True(drone.transform.position.x < -3.5f); // backed off inside retreatDistance
    }

    [Fact]
    public void J24_FlyingDroneKeepsAboveThePlayerOrItsHeightOverAFloorUntilThePlayerDies()
    {
        // This drone sits 3 units below the player and has no floor mask, so it is expected to
        // rise toward the player's height.
        FlyingDrone low = Drone(-8f, -3f);
        FlyingDrone high = Drone(8f, 9f);
        // Only this drone gets a floor mask, so only it is expected to hold a height over the
        // ground, dropping from y = 9.
        high.floorLayer = 1 << GroundLayer;
        Host.Run(0.5f);

        Assert.True(low.GetComponent<Rigidbody2D>().linearVelocity.y > 1f);
        Assert.True(high.GetComponent<Rigidbody2D>().linearVelocity.y < -1f); // toward 3 units over the ground

        // After the death the low drone must stop and never shoot, although the player remains
        // about 8.5 units away.
        health.TakeDamage(5);
        Host.Run(1f); // the player lies within their 25 units
        Assert.Equal(Vector2.zero, low.GetComponent<Rigidbody2D>().linearVelocity);
        Assert.Empty(low.GetComponent<AudioSource>().oneShots);
    }

    [Fact]
    public void J25_AssaultDroneChasesChargesDashesCoolsAndChasesAgain()
    {
        // The drone starts 10 units right and 2 up from the player.
        var drone = Enemy<AssaultDrone>(10f, 2f);
        drone.player = player.transform;
        drone.chargeSound = sound;
        drone.chargeParticleEffect = new GameObject("Charge").AddComponent<ParticleSystem>();
        var rb = drone.GetComponent<Rigidbody2D>();
        Host.Run(0.1f);
        Assert.Equal(5f, rb.linearVelocity.magnitude, 3);
        Assert.True(rb.linearVelocity.x < 0f);

        Host.Run(1f); // within stoppingDistance: charging in place
        Assert.Equal(Vector2.zero, rb.linearVelocity);
        Assert.True(drone.chargeParticleEffect.isPlaying);
        Assert.Contains(sound, drone.GetComponent<AudioSource>().oneShots);
        Host.Run(1f); // dashed into the player
        // The dash is expected to cost 3 of the player's 5 health.
        Assert.Equal(2, health.currentHealth);
        // 2.2 s covers the cool-down, after which chasing resumes at speed 5.
        Host.Run(2.2f);
        Assert.Equal(5f, rb.linearVelocity.magnitude, 3);

        // Moving the player keeps it within the drone's range, so a stop after the death comes
        // from the death itself, not from distance.
        player.transform.position = new Vector3(drone.transform.position.x + 10f, 0f, 0f); // within its 25 units
        health.TakeDamage(5);
        Vector3 diedAt = drone.transform.position;
        Host.Run(1.5f);
        Assert.Equal(Vector2.zero, rb.linearVelocity);
        Assert.Equal(diedAt, drone.transform.position);
    }

    [Fact]
    public void J26_EnemyBulletHitsExplodesAndExpires()
    {
        GameObject prefab = Projectile<EnemyBullet>("EnemyBullet");
        // A 1-second lifetime lets the stray bullet, which touches nothing, be checked for expiry
        // within the test.
        prefab.GetComponent<EnemyBullet>().lifeTime = 1f;
        prefab.GetComponent<EnemyBullet>().destructionExplosionPrefab = Host.Prefab("Explosion");
        Box("Crate", 5f, 5f, 1f, 1f, 0, true);
        // This bullet is spawned over the player, who stands at the origin.
        GameObject hit = Object.Instantiate(prefab, new Vector3(0f, 1f, 0f), Quaternion.identity);
        // Both this bullet and the crate box sit at (5, 5), so they overlap at once.
        GameObject crate = Object.Instantiate(prefab, new Vector3(5f, 5f, 0f), Quaternion.identity);
        // At (-5, 5) this bullet overlaps nothing and may only expire.
        GameObject stray = Object.Instantiate(prefab, new Vector3(-5f, 5f, 0f), Quaternion.identity);
        Host.Run(0.1f);
        Assert.Equal(4, health.currentHealth);
        Assert.True(hit == null && crate == null && stray != null);
        Assert.Equal(2, Named("Explosion(Clone)"));
        // After 1.1 s in all the stray has outlived its lifetime; its expiry adds a third
        // explosion.
        Host.Run(1f);
        Assert.True(stray == null);
        Assert.Equal(3, Named("Explosion(Clone)"));

        // isQuitting is a static field, so it outlives this test instance; the finally block
        // resets it so later tests do not see a quitting application.
        FieldInfo quitting = typeof(EnemyBullet).GetField("isQuitting", BindingFlags.Static | BindingFlags.NonPublic);
        try
        {
            GameObject last = Object.Instantiate(prefab, new Vector3(5f, 5f, 0f), Quaternion.identity);
            // The bullet below is spawned at the crate and destroyed after the quit, yet the
            // explosion count must stay at 3.
            Application.Quit();
            Host.Run(0.05f);
            Assert.True(last == null);
            Assert.Equal(3, Named("Explosion(Clone)"));
        }
        finally { quitting.SetValue(null, false); }
    }

    [Fact]
    public void J27_EnemyMissileSteersHitsAndGoesOnTerrainOrLeavingTheBoundary()
    {
        GameObject prefab = Projectile<EnemyMissile>("Missile");
        var template = prefab.GetComponent<EnemyMissile>();
        template.missileShot = sound;
        template.collisionLayers = 1 << GroundLayer;
        template.destructionExplosionPrefab = Host.Prefab("Explosion");
        // The spawn point is replaced on the next line; only the clone's settings from the
        // template matter.
        var missile = Object.Instantiate(prefab, new Vector3(0f, 6f, 0f), Quaternion.identity).GetComponent<EnemyMissile>();
        // At (-6, 1), facing up, the missile has the player below it and to its right.
        missile.transform.position = new Vector3(-6f, 1f, 0f);
        missile.SetTarget(player.transform);
        GameObject boundary = Box("Boundary", 0f, 20f, 4f, 4f, 0, true);
        boundary.tag = "Boundary";
        // This missile starts inside the Boundary box, so it is expected to be destroyed once it
        // leaves it.
        GameObject leaving = Object.Instantiate(prefab, new Vector3(0f, 20f, 0f), Quaternion.identity);
        // A 180-degree turn about z points the missile's up at -y, so it flies down into the
        // ground layer in its collision mask.
        GameObject falling = Object.Instantiate(prefab, new Vector3(20f, 2f, 0f), Quaternion.Euler(0f, 0f, 180f));
        // The launch sound is checked after a single frame.
        Host.RunFrame();
        Assert.Contains(sound, missile.GetComponent<AudioSource>().oneShots);
        Host.Run(0.1f);
        // Positive angular velocity turns counter-clockwise in 2D, so a negative value is a
        // clockwise turn, toward the player on the right.
        Assert.True(missile.GetComponent<Rigidbody2D>().angularVelocity < 0f); // turning right, toward the player
        Assert.Equal(8f, missile.GetComponent<Rigidbody2D>().linearVelocity.magnitude, 3);

        Host.Run(1.5f);
        Assert.True(missile == null);
        // The hit is expected to cost 2 of the player's 5 health.
        Assert.Equal(3, health.currentHealth);
        Assert.True(leaving == null && falling == null);
        // One explosion is expected from each of the three missiles.
        Assert.Equal(3, Named("Explosion(Clone)"));
    }

    [Fact]
    public void J28_LineOfSightIsBlockedByObstaclesOrMissingEnds()
    {
        var enemy = new GameObject("Enemy").transform;
        enemy.position = new Vector3(10f, 1f, 0f);
        // The wall is not built yet, so nothing on the wall layer lies between (10, 1) and the
        // player.
        Assert.True(EnemyVision.HasLineOfSight(enemy, player.transform, 1 << WallLayer));
        Assert.False(EnemyVision.HasLineOfSight(enemy, null, 1 << WallLayer));
        // The wall at x = 5 is four units tall and crosses the line between the enemy and the
        // player. The stub's Raycast collects colliders at call time, so no frame has to pass
        // before the next check.
        Box("Wall", 5f, 1f, 1f, 4f, WallLayer);
        Assert.False(EnemyVision.HasLineOfSight(enemy, player.transform, 1 << WallLayer));
    }

    [Fact]
    public void J29_EveryEnemyDropsCertainLootAtItsBodyAndNeverImpossibleLoot()
    {
        GameObject certain = Host.Prefab("Certain"), never = Host.Prefab("Never");
        // Drop chances are given in percent: 100 must always drop, 0 must never drop.
        var loot = new List<LootItem> { new LootItem { itemPrefab = certain, dropChance = 100f }, new LootItem { itemPrefab = never, dropChance = 0f } };
        acid_walker walker = Walker(20f);
        WalkerMech mech = Mech(-20f);
        FlyingDrone drone = Drone(0f, 20f);
        var assault = Enemy<AssaultDrone>(0f, -20f);
        BossController boss = Boss(player.transform);
        walker.lootTable = mech.lootTable = drone.lootTable = assault.lootTable = boss.lootTable = loot;
        // One frame passes so the enemies are running before they are hit.
        Host.RunFrame();

        foreach (IDamageable enemy in new IDamageable[] { walker, mech, drone, assault, boss })
        {
            enemy.TakeDamage(500, player.transform);
            enemy.TakeDamage(500, player.transform); // a dying enemy ignores further hits
        }
        // Three seconds let every death sequence finish and spawn its loot.
        Host.Run(3f);

        Transform[] drops = Objects<Transform>().Where(t => t.name == "Certain(Clone)").ToArray();
        // Five enemies each drop exactly one item; a second drop from the repeated hit would make
        // ten.
        Assert.Equal(5, drops.Length);
        // The walker died at (20, 0.5), so one drop must appear exactly at its body.
        Assert.Contains(drops, t => t.position == new Vector3(20f, 0.5f, 0f));
        Assert.Equal(0, Named("Never(Clone)"));
    }

    [Fact]
    public void J30_BossButtonWakesTheBossOnce()
    {
        var boss = new GameObject("Boss");
        // The boss starts inactive, so the button is the only thing that can turn it on.
        boss.SetActive(false);
        var button = Box("Button", 5f, 1f, 1f, 1f, 0, true).AddComponent<BossButton>();
        button.bossToActivate = boss;
        button.interactSound = sound;
        Host.RunFrame();
        // The button is 5 units from the player at the origin.
        button.OnInteract(Performed()); // too far away
        Assert.False(boss.activeSelf);

        player.transform.position = new Vector3(5f, 0f, 0f);
        // A frame passes after the move so the new position is seen before the next press.
        Host.RunFrame();
        button.OnInteract(Performed());
        Assert.True(boss.activeSelf);
        Assert.Equal(new Color(0f, 1f, 0f, 1f), button.GetComponent<SpriteRenderer>().color);
        Assert.Single(button.GetComponent<AudioSource>().oneShots);
        // Deactivating the boss again and pressing once more must leave it off, proving the button
        // works only once.
        boss.SetActive(false);
        button.OnInteract(Performed());
        Assert.False(boss.activeSelf);
    }

    [Fact]
    public void J31_BossPatrolsFiresBulletWavesAndReturnsToTheCentre()
    {
        BossController boss = Boss(player.transform);
        // Deactivating and later reactivating the boss reproduces how the button brings it into
        // play.
        boss.gameObject.SetActive(false);
        Host.RunFrame();
        boss.gameObject.SetActive(true); // the boss button
        Host.Run(0.1f);
        // The first patrol leg moves at 4 units per second toward +x.
        Assert.Equal(new Vector2(4f, 0f), boss.GetComponent<Rigidbody2D>().linearVelocity);

        // After 2 s the boss is expected to be shooting, with one full wave of bulletsPerWave
        // bullets, each at speed 10.
        Host.Run(2f);
        Assert.True(boss.GetComponent<Animator>().GetBool("isShooting"));
        EnemyBullet[] wave = Objects<EnemyBullet>();
        Assert.Equal(boss.bulletsPerWave, wave.Length);
        Assert.All(wave, b => Assert.Equal(10f, b.GetComponent<Rigidbody2D>().linearVelocity.magnitude, 3));
        Host.Run(3f);
        Assert.False(boss.GetComponent<Animator>().GetBool("isShooting"));
        // After the wave the boss heads back at 4 units per second in -x.
        Assert.Equal(new Vector2(-4f, 0f), boss.GetComponent<Rigidbody2D>().linearVelocity);
    }

    [Fact]
    public void J31_BossMissileConeAndDash()
    {
        BossController boss = Boss(player.transform);
        // Giving the missile prefab a particle system as its tracking effect makes isPlaying show
        // whether each missile was given a target.
        boss.enemyMissilePrefab.AddComponent<ParticleSystem>();
        boss.enemyMissilePrefab.GetComponent<EnemyMissile>().trackingEffect = boss.enemyMissilePrefab.GetComponent<ParticleSystem>();
        Host.RunFrame();
        // moveTarget is set straight to topPoint through reflection, so the missile cone starts
        // without waiting for a random choice.
        typeof(BossController).GetField("moveTarget", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(boss, boss.topPoint);
        Host.Run(1.2f);
        EnemyMissile[] missiles = Objects<EnemyMissile>();
        Assert.Equal(boss.missilesInCone, missiles.Length);
        Assert.All(missiles, m => Assert.True(m.trackingEffect.isPlaying)); // each given the player as target
        Host.Run(2f);

        boss.StopAllCoroutines();
        // Stopping every coroutine first leaves the dash as the only routine running; it is
        // started by name, which the stub resolves by reflection.
        boss.StartCoroutine("DashRoutine");
        // The charge effect is expected to play as soon as the routine starts.
        Assert.True(boss.chargeParticleEffect.isPlaying);
        Host.Run(1.05f);
        Vector2 dash = boss.GetComponent<Rigidbody2D>().linearVelocity;
        // The dash moves at 25 units per second and points down, toward the player below.
        Assert.Equal(25f, dash.magnitude, 3);
        Assert.True(dash.y < 0f);
        Host.Run(8f); // back to the centre, cooled down, patrolling
        // After 8 s the boss must be patrolling again at 4 units per second in one direction or
        // the other.
        Assert.Equal(4f, Mathf.Abs(boss.GetComponent<Rigidbody2D>().linearVelocity.x), 2);
    }

    [Fact]
    public void J31_BossNeverRepeatsANonPatrolAttackFromTheCentre()
    {
        BossController boss = Boss(player.transform);
        Host.RunFrame();
        // lastAttack and moveTarget are non-public, so they are read and written through
        // reflection, and ArrivedAtDestination is invoked the same way.
        FieldInfo last = typeof(BossController).GetField("lastAttack", BindingFlags.Instance | BindingFlags.NonPublic);
        FieldInfo target = typeof(BossController).GetField("moveTarget", BindingFlags.Instance | BindingFlags.NonPublic);
        MethodInfo arrive = typeof(BossController).GetMethod("ArrivedAtDestination", BindingFlags.Instance | BindingFlags.NonPublic);
        // Two hundred arrivals give the random choice many draws, so a repeat would very likely
        // show up.
        for (int i = 0; i < 200; i++)
        {
            object before = last.GetValue(boss);
            // Each pass sets the centre as the target, so every arrival counts as one at the
            // centre.
            target.SetValue(boss, boss.centerPoint);
            arrive.Invoke(boss, null);
            object after = last.GetValue(boss);
            // Patrol is the only attack that may follow itself; any other choice must differ from
            // the one before.
            Assert.True(!after.Equals(before) || after.ToString() == "Patrol");
            // Stopping coroutines ends the attack just started, so the next pass begins from the
            // centre.
            boss.StopAllCoroutines();
        }
    }

    [Fact]
    public void J31_BossPhasesAndDeath()
    {
        BossController boss = Boss(player.transform);
        boss.deathExplosionPrefab = Host.Prefab("Explosion");
        int bossDeaths = 0;
        System.Action died = () => bossDeaths++;
        // OnBossDied is static, so the handler is removed in finally; otherwise it would outlive
        // this test.
        BossController.OnBossDied += died;
        try
        {
            Host.RunFrame();
            Animator animator = boss.GetComponent<Animator>();
            // 116 damage must reach the second phase, with only the first damage effect playing.
            boss.TakeDamage(116, player.transform);
            Host.RunFrame();
            Assert.True(animator.GetBool("Health2") && boss.damage1.isPlaying && !boss.damage2.isPlaying);
            // 116 + 67 = 183 damage must reach the third phase, with the second and third damage
            // effects playing.
            boss.TakeDamage(67, player.transform);
            Host.RunFrame();
            Assert.True(animator.GetBool("Health3") && boss.damage2.isPlaying && boss.damage3.isPlaying);

            // 183 + 67 = 250 damage must kill the boss; the event fires before any further frame
            // runs.
            boss.TakeDamage(67, player.transform);
            Assert.Equal(1, bossDeaths);
            Assert.False(boss.transform.Find("Thruster").GetComponent<AudioSource>().isPlaying);
            Host.Run(3.5f);
            // After 3.5 s the death is expected to have spawned seven explosions and destroyed the
            // boss.
            Assert.Equal(7, Named("Explosion(Clone)"));
            Assert.True(boss == null);
        }
        finally { BossController.OnBossDied -= died; }
    }
}
