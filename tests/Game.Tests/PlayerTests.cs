/*
 * Exercises the player's movement, shooting, health, pickups, camera helpers and companion. Each
 * test builds a small world with SceneTest's helpers, calls the input handlers directly with
 * performed or canceled contexts, steps time with Host, and then asserts on the resulting physics,
 * audio and visual state. Every test starts from the empty world that the base constructor resets,
 * so the order of tests does not matter. The durations passed to Host.Run are chosen to land
 * either inside or past a cooldown, flash, invincibility or lifetime window.
 */
using UnityEngine;
using Unity.Cinemachine;
using UnityEngine.UI;
using Xunit;

/// <summary>The player's jobs: J8-J20.</summary>
public class PlayerTests : SceneTest
{
    /// <summary>
    /// Builds ground with its top at y = 0 and a player at the origin, then runs one frame so that
    /// start-up and the first ground check happen before any input. The movement component is
    /// handed back through the out parameter.
    /// </summary>
    static GameObject StandingPlayer(out PlayerMovement movement)
    {
        Ground();
        GameObject player = Player();
        movement = player.GetComponent<PlayerMovement>();
        Host.RunFrame();
        return player;
    }

    [Fact]
    public void J8_MoveSetsVelocityAndTurningMirrors()
    {
        GameObject player = StandingPlayer(out PlayerMovement movement);

        // A leftward input of -1. After a short run the test expects a speed of 7 to the left, the
        // sprite mirrored by a localScale.x of -1, and the running smoke playing.
        movement.Move(Performed(-1f));
        Host.Run(0.05f);

        Assert.Equal(-7f, movement.rb.linearVelocity.x);
        Assert.Equal(-1f, player.transform.localScale.x);
        Assert.False(movement.isFacingRight);
        Assert.True(movement.smokeFX.isPlaying);
    }

    [Fact]
    public void J9_JumpUsesTwoJumpsAndCancelHalvesTheRise()
    {
        StandingPlayer(out PlayerMovement movement);

        // The first jump sets the rise to 7 at once, with no frame step in between, and cancelling
        // while still rising halves it to 3.5.
        movement.Jump(Performed());
        Assert.Equal(7f, movement.rb.linearVelocity.y);
        Assert.True(movement.animator.WasTriggered("jump"));
        movement.Jump(Canceled());
        Assert.Equal(3.5f, movement.rb.linearVelocity.y);
        // The player spends 0.2 s in the air on the first jump. The second jump is performed and
        // cancelled, leaving 3.5 again, and the third press then proves that only two jumps exist.
        Host.Run(0.2f);
        movement.Jump(Performed());
        movement.Jump(Canceled());
        movement.Jump(Performed()); // a third jump in the air does nothing

        Assert.Equal(3.5f, movement.rb.linearVelocity.y);
    }

    [Fact]
    public void J9_NoJumpWhileControlsAreLocked()
    {
        StandingPlayer(out PlayerMovement movement);

        // With controls locked, the jump press leaves the vertical speed at 0.
        movement.LockControls();
        movement.Jump(Performed());

        Assert.Equal(0f, movement.rb.linearVelocity.y);
        // After unlocking, a rightward move for 0.1 s must carry the player past x = 0.5, so the
        // body has to move freely again.
        movement.UnlockControls();
        movement.Move(Performed(1f));
        Host.Run(0.1f);
        Assert.True(movement.transform.position.x > 0.5f); // the lock's freeze went with it
    }

    [Fact]
    public void J10_DashThenCooldown()
    {
        GameObject player = StandingPlayer(out PlayerMovement movement);
        // The trail goes into the private trailRenderer field through Inspector, and the dash clip
        // is set directly.
        var trail = player.AddComponent<TrailRenderer>();
        Inspector(movement, "trailRenderer", trail);
        movement.dashSound = new AudioClip("dash", 0.2f);

        // The dash drives x at 20, turns on the trail and plays the clip as a one-shot. By 0.15 s
        // the dash has ended, and both the speed and the trail are back at rest.
        movement.Dash(Performed());
        Host.Run(0.05f);
        Assert.Equal(20f, movement.rb.linearVelocity.x);
        Assert.True(trail.emitting);
        Assert.Contains(movement.dashSound, player.GetComponent<AudioSource>().oneShots);
        Host.Run(0.1f);
        Assert.Equal(0f, movement.rb.linearVelocity.x);
        Assert.False(trail.emitting);

        movement.Dash(Performed()); // inside dashCooldown
        Host.Run(0.05f);
        Assert.Equal(0f, movement.rb.linearVelocity.x);
        // A further 0.3 s brings the total to 0.5 s since the first dash, past the cooldown, so
        // the next dash runs at 20 again.
        Host.Run(0.3f);
        movement.Dash(Performed());
        Host.Run(0.05f);
        Assert.Equal(20f, movement.rb.linearVelocity.x);
    }

    [Fact]
    public void J11_WallSlideClampsFallLoopsSoundAndRefillsJumps()
    {
        // The player starts at y = 5 with nothing under it. The wall spans x 0.5 to 1.5 and y -5
        // to 15, so the wall check half a unit ahead, at (0.5, 6), sits on its left edge.
        GameObject player = Player(0f, 5f);
        var movement = player.GetComponent<PlayerMovement>();
        movement.wallSlideSound = new AudioClip("slide", 1f);
        Box("Wall", 1f, 5f, 1f, 20f, WallLayer);
        Host.RunFrame();

        // Falling at 10 while pressing into the wall should clamp the fall to 1.25 and loop the
        // slide clip on the player's AudioSource.
        movement.rb.linearVelocity = new Vector2(0f, -10f);
        movement.Move(Performed(1f));
        Host.Run(0.05f);

        Assert.Equal(-1.25f, movement.rb.linearVelocity.y);
        AudioSource audio = player.GetComponent<AudioSource>();
        Assert.True(audio.isPlaying && audio.loop && audio.clip == movement.wallSlideSound);
        movement.Jump(Performed()); // jumps refilled, with the wall jump's 10 % more
        // 7 × 1.1 = 7.7, compared to four decimal places to allow for float rounding.
        Assert.Equal(7.7f, movement.rb.linearVelocity.y, 4);
    }

    [Fact]
    public void J12_DropDownTurnsThePlatformEffectorForAWhile()
    {
        GameObject player = Player();
        var movement = player.GetComponent<PlayerMovement>();
        // The one-way platform lies just under the feet on PlatformLayer, which is in both
        // groundLayer and platformLayer, so it counts as ground and as a platform at once.
        var effector = Box("OneWay", 0f, -0.5f, 4f, 1f, PlatformLayer).AddComponent<PlatformEffector2D>();
        Host.RunFrame();

        // Dropping sets the effector's rotationalOffset to 180 immediately. By 0.45 s it is back
        // to 0 and isDropping has been cleared.
        movement.DropDown(Performed());
        Assert.Equal(180f, effector.rotationalOffset);
        Host.Run(0.45f);

        Assert.Equal(0f, effector.rotationalOffset);
        Assert.False(movement.isDropping);
    }

    [Fact]
    public void J13_FastLongFallEndsInHeroLanding()
    {
        // The camera object carries the impulse source whose lastImpulse records what CameraShake
        // sends on landing.
        var shake = new GameObject("Camera");
        var impulse = shake.AddComponent<CinemachineImpulseSource>();
        shake.AddComponent<CameraShake>();
        // The ground's top is at y = 8 and the player starts at y = 60, which leaves a long fall.
        Ground(8f);
        GameObject player = Player(0f, 60f);
        var movement = player.GetComponent<PlayerMovement>();
        movement.heroLandFX = new GameObject("FX").AddComponent<ParticleSystem>();
        movement.heroLandSound = new AudioClip("land", 1f);
        Host.RunFrame();

        // Set falling at 30, after 0.1 s the fall is capped at 20, with gravityScale raised to
        // 2.5.
        movement.rb.linearVelocity = new Vector2(0f, -30f);
        Host.Run(0.1f);
        Assert.Equal(-20f, movement.rb.linearVelocity.y);
        Assert.Equal(2.5f, movement.rb.gravityScale);
        // 2.6 s more lets the player land. The hero landing triggers its animation, particles, a
        // shake of 0.5 and its clip.
        Host.Run(2.6f);

        Assert.True(movement.animator.WasTriggered("heroLand"));
        Assert.True(movement.heroLandFX.isPlaying);
        Assert.Equal(new Vector3(0.5f, 0.5f, 0f), impulse.lastImpulse);
        Assert.Contains(movement.heroLandSound, player.GetComponent<AudioSource>().oneShots);
        // A move right just after landing produces no speed, so the landing has locked controls.
        // After UnlockControls, the same input gives 7.
        movement.Move(Performed(1f));
        Host.Run(0.05f);
        Assert.Equal(0f, movement.rb.linearVelocity.x);
        movement.UnlockControls(); // the animation event
        Host.Run(0.05f);
        Assert.Equal(7f, movement.rb.linearVelocity.x);
    }

    [Fact]
    public void J14_ClickSpawnsBulletOnTheOrbitTowardTheCursor()
    {
        Camera camera = MainCamera();
        GameObject player = Player();
        var shooting = player.GetComponent<PlayerShooting>();
        Host.RunFrame();

        // The cursor is placed over world point (3, 4), up and to the right of the player.
        Input.mousePosition = camera.WorldToScreenPoint(new Vector3(3f, 4f, 0f));
        Input.PressMouseButton(0);
        Host.RunFrame();

        Bullet bullet = Object.FindFirstObjectByType<Bullet>();
        Assert.NotNull(bullet);
        // The bullet spawns 0.75 away from (0, 1), which is the centre of the player's collider
        // given its offset, so it lies on a circle around the player.
        Assert.Equal(0.75f, (bullet.transform.position - new Vector3(0f, 1f, 0f)).magnitude, 3);
        Vector2 velocity = bullet.GetComponent<Rigidbody2D>().linearVelocity;
        // The bullet flies at 50 into the cursor's quadrant with its up axis along the velocity,
        // and the shot clip is the first one-shot played.
        Assert.Equal(50f, velocity.magnitude, 3);
        Assert.True(velocity.x > 0f && velocity.y > 0f);
        Assert.True((bullet.transform.up - (Vector3)velocity.normalized).magnitude < 0.001f);
        Assert.Equal(shooting.shotSound, player.GetComponent<AudioSource>().oneShots[0]);
    }

    [Fact]
    public void J14_FireRateAndDeathStopShots()
    {
        MainCamera();
        GameObject player = Player();
        Host.RunFrame();

        Input.PressMouseButton(0);
        Host.RunFrame();
        Input.PressMouseButton(0); // within 1 / fireRate
        Host.RunFrame();
        Assert.Single(Object.FindObjectsByType<Bullet>(FindObjectsSortMode.None));
        // 5 damage empties the player's health. After 0.3 s, a new press still adds no bullet.
        player.GetComponent<PlayerHealth>().TakeDamage(5);
        Host.Run(0.3f);
        Input.PressMouseButton(0);
        Host.RunFrame();

        Assert.Single(Object.FindObjectsByType<Bullet>(FindObjectsSortMode.None));
    }

    [Fact]
    public void J15_BulletDamagesTargetOnItsLayersAndPassesOthers()
    {
        // The wall at x 1.5 to 2.5 is on GroundLayer, outside collisionLayers. The drone at x 4.5
        // to 5.5 is on EnemyLayer, inside it.
        Box("Wall", 2f, 0f, 1f, 3f, GroundLayer);
        GameObject target = Box("Drone", 5f, 0f, 1f, 1f, EnemyLayer);
        target.AddComponent<SpriteRenderer>();
        target.AddComponent<FlyingDrone>();
        GameObject bulletPrefab = Prefab("Bullet");
        var bulletTemplate = bulletPrefab.AddComponent<Bullet>();
        bulletTemplate.collisionLayers = 1 << EnemyLayer;
        bulletTemplate.explosionPrefab = Host.Prefab("Explosion");
        Host.RunFrame();

        // At 20 per second the bullet is at x = 2, inside the wall, after 0.1 s and must still
        // exist. By 0.3 s it has reached x = 6, past the drone's near edge, so it is gone, the
        // drone is red, and an Explosion clone exists.
        GameObject bullet = Object.Instantiate(bulletPrefab, Vector3.zero, Quaternion.identity);
        bullet.GetComponent<Rigidbody2D>().linearVelocity = new Vector2(20f, 0f);
        Host.Run(0.1f);
        Assert.True(bullet != null); // passed through the wall on another layer
        Host.Run(0.2f);

        Assert.True(bullet == null);
        Assert.Equal(Color.red, target.GetComponent<SpriteRenderer>().color);
        Assert.Contains(Object.FindObjectsByType<Transform>(FindObjectsSortMode.None), t => t.name == "Explosion(Clone)");
    }

    [Fact]
    public void J15_BulletGoesOnLeavingTheBoundaryOrAfterItsLifeTime()
    {
        // A Boundary-tagged trigger covers -1 to 1 on both axes, and both bullets start inside it.
        GameObject boundary = Box("Boundary", 0f, 0f, 2f, 2f, 0, true);
        boundary.tag = "Boundary";
        GameObject prefab = Prefab("Bullet");
        prefab.AddComponent<Bullet>().lifeTime = 0.5f;
        GameObject leaving = Object.Instantiate(prefab, Vector3.zero, Quaternion.identity);
        GameObject staying = Object.Instantiate(prefab, Vector3.zero, Quaternion.identity);
        // Only one bullet moves. At 10 per second it crosses x = 1 after 0.1 s and is gone by 0.2
        // s. The still bullet survives until its 0.5 s lifeTime runs out, somewhere between 0.2
        // and 0.55 s.
        leaving.GetComponent<Rigidbody2D>().linearVelocity = new Vector2(10f, 0f);
        Host.Run(0.2f);
        Assert.True(leaving == null);
        Assert.True(staying != null);
        Host.Run(0.35f);
        Assert.True(staying == null);
    }

    [Fact]
    public void J16_DamageRaisesEventStartsInvincibilityAndKnocksBack()
    {
        GameObject player = StandingPlayer(out PlayerMovement movement);
        var health = player.GetComponent<PlayerHealth>();
        // The static event is unhooked in finally so that the listener cannot outlive this test.
        int reported = -1;
        System.Action<int, int> listener = (current, max) => reported = current;
        PlayerHealth.OnHealthChanged += listener;
        try
        {
            var source = new GameObject("Source");
            // The source is on the player's left, so knockback pushes right at 2 and the sprite
            // turns red.
            source.transform.position = new Vector3(-1f, 0f, 0f);
            health.TakeDamage(1, source.transform);
            Assert.Equal(4, reported);
            Assert.Equal(2f, movement.rb.linearVelocity.x);
            Assert.Equal(new Color(1f, 0f, 0f, 1f), player.GetComponent<SpriteRenderer>().color);
            health.TakeDamage(1); // invincible
            Assert.Equal(4, health.currentHealth);
            // 1.3 s outlasts the invincibility, so the next hit lands and leaves 3.
            Host.Run(1.3f);
            health.TakeDamage(1);
            Assert.Equal(3, health.currentHealth);
        }
        finally { PlayerHealth.OnHealthChanged -= listener; }
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void J16_DeathFiresOnceLocksControlsAndIgnoresEnemies(bool withKnockback)
    {
        var killed = new GameObject("Killed") { tag = "Enemy" }; // destroyed before the player dies
        GameObject enemy = Box("Enemy", 10f, 1f); // an Enemy-tagged body that takes whoever touches it along
        enemy.tag = "Enemy";
        enemy.AddComponent<SpriteRenderer>();
        var platform = enemy.AddComponent<MovingPlatform>();
        // Both endpoints are the enemy's own transform, so the platform holds at (10, 1).
        platform.startPoint = platform.endPoint = enemy.transform;
        GameObject player = StandingPlayer(out PlayerMovement movement);
        var health = player.GetComponent<PlayerHealth>();
        Object.Destroy(killed);
        Host.RunFrame();
        int deaths = 0;
        System.Action died = () => deaths++;
        PlayerHealth.OnPlayerDied += died;
        try
        {
            // 9 damage against 5 health ends at 0, not below, and the second hit must not raise
            // the death event again.
            if (withKnockback) health.TakeDamage(9, enemy.transform);
            else health.TakeDamage(9);
            health.TakeDamage(9);
        }
        finally { PlayerHealth.OnPlayerDied -= died; }

        Assert.Equal(0, health.currentHealth);
        Assert.Equal(1, deaths);
        Assert.True(movement.animator.WasTriggered("Death"));
        // After death, a jump leaves the vertical speed at 0.
        movement.Jump(Performed());
        Assert.Equal(0f, movement.rb.linearVelocity.y);
        // The dead player is placed against the Enemy-tagged platform for 0.1 s and must stay
        // unparented.
        player.transform.position = new Vector3(10f, 0f, 0f);
        Host.Run(0.1f);
        Assert.Null(player.transform.parent);
    }

    [Fact]
    public void J16_NoDamageAfterTheBossDied()
    {
        GameObject player = StandingPlayer(out PlayerMovement movement);
        BossController boss = Boss(player.transform);
        Host.RunFrame();
        player.GetComponent<PlayerHealth>().TakeDamage(1); // still flashing when the boss dies

        // The boss is killed with its full maxHealth. Waiting 1.3 s outlasts the invincibility
        // from the first hit, so the final hit is ignored only because the boss is dead, and
        // health stays at 4.
        boss.TakeDamage(boss.maxHealth, boss.transform);
        Host.Run(1.3f);
        player.GetComponent<PlayerHealth>().TakeDamage(1);

        Assert.Equal(4, player.GetComponent<PlayerHealth>().currentHealth);
    }

    /// <summary>
    /// Gives the Heart prefab an Image so that each spawned icon can be found as an Image, and sets
    /// distinct full and empty sprites so the hearts can be told apart.
    /// </summary>
    static HealthBarUI HealthBar()
    {
        var bar = new GameObject("HealthBar").AddComponent<HealthBarUI>();
        bar.heartIconPrefab = Host.Prefab("Heart");
        bar.heartIconPrefab.AddComponent<Image>();
        bar.heartLossFXPrefab = Host.Prefab("HeartLoss");
        bar.fullHeartSprite = new Sprite();
        bar.emptyHeartSprite = new Sprite();
        return bar;
    }

    [Fact]
    public void J17_HeartsFollowHealthWithLossAndHealFeedback()
    {
        var health = StandingPlayer(out _).GetComponent<PlayerHealth>();
        HealthBarUI bar = HealthBar();
        Host.RunFrame();
        // Five health gives five hearts, all full. The checks below read them by index, taking the
        // array order as the bar's order.
        Image[] hearts = Object.FindObjectsByType<Image>(FindObjectsSortMode.None);
        Assert.Equal(5, hearts.Length);
        Assert.All(hearts, h => Assert.Same(bar.fullHeartSprite, h.sprite));

        // Losing 2 of 5 leaves the first three hearts full. The loss effect appears at index 3,
        // the first heart lost, and the hearts take damageFlashColor.
        health.TakeDamage(2);
        Host.RunFrame();
        Assert.Equal(new[] { true, true, true, false, false }, System.Array.ConvertAll(hearts, h => h.sprite == bar.fullHeartSprite));
        Transform fx = System.Array.Find(Object.FindObjectsByType<Transform>(FindObjectsSortMode.None), t => t.name == "HeartLoss(Clone)");
        Assert.Equal(hearts[3].transform.position, fx.position);
        Assert.Equal(bar.damageFlashColor, hearts[0].color);
        // After 0.5 s the flash has faded to white and the bar's local position is back at zero.
        Host.Run(0.5f);
        Assert.Equal(Color.white, hearts[0].color);
        Assert.Equal(Vector3.zero, bar.transform.localPosition);

        // A trigger heart item overlapping the player heals one, giving 4, and the heal tint keeps
        // blue above green.
        GameObject item = Box("Heart", 0f, 1f, 1f, 1f, 0, true);
        item.AddComponent<HealthItem>();
        Host.Run(0.05f);
        Assert.Equal(4, health.currentHealth);
        Assert.True(hearts[0].color.b > hearts[0].color.g); // the heal colour, fading to white
    }

    [Fact]
    public void J18_CollectorPicksUpHealthAndPower()
    {
        var health = StandingPlayer(out _).GetComponent<PlayerHealth>();
        health.TakeDamage(2);
        // Both items are triggers at (3, 1), clear of the player at the origin.
        GameObject heal = Box("Heal", 3f, 1f, 1f, 1f, 0, true);
        heal.AddComponent<HealthItem>();
        GameObject power = Box("Power", 3f, 1f, 1f, 1f, 0, true);
        power.AddComponent<Power>();
        // Left alone for 0.5 s, the heart item has moved off y = 1 but stays within 0.2 of it.
        Host.Run(0.5f);
        float y = heal.transform.position.y;
        Assert.True(y != 1f && Mathf.Abs(y - 1f) <= 0.2f); // bobbing around its start

        // The player's collider now spans y 0 to 2 at x = 3, overlapping both items. The Collector
        // takes both, health goes from 3 to 4, and both objects are destroyed.
        health.transform.position = new Vector3(3f, 0f, 0f);
        Host.Run(0.05f);

        Assert.Equal(4, health.currentHealth);
        Assert.True(heal == null);
        Assert.True(power == null);
    }

    [Fact]
    public void J18_HealingStopsAtMaxHealth()
    {
        var health = StandingPlayer(out _).GetComponent<PlayerHealth>();
        // Healing 3 on full health of 5 stays at 5.
        Box("Heal", 0f, 1f, 1f, 1f, 0, true).AddComponent<HealthItem>().healAmount = 3;
        Host.Run(0.05f);

        Assert.Equal(5, health.currentHealth);
    }

    [Fact]
    public void J19_CameraTargetFollowsTheCursorWithinReach()
    {
        Camera camera = MainCamera();
        GameObject player = StandingPlayer(out _);
        var controller = player.AddComponent<CameraTargetController>();
        controller.cameraTarget = new GameObject("CameraTarget").transform;
        // The cursor is 8 units right. After two frames the target has moved only part of the way,
        // and after 3 s it settles at x = 5.
        Input.mousePosition = camera.WorldToScreenPoint(new Vector3(8f, 0f, 0f));

        Host.RunFrame();
        Host.RunFrame();
        Assert.InRange(controller.cameraTarget.position.x, 0.1f, 1f); // smoothed
        Host.Run(3f);

        Assert.Equal(5f, controller.cameraTarget.position.x, 2);
    }

    [Fact]
    public void J19_CameraShakeHasOneInstanceAndSendsImpulses()
    {
        var first = new GameObject("Camera");
        var impulse = first.AddComponent<CinemachineImpulseSource>();
        first.AddComponent<CameraShake>();
        var second = new GameObject("Camera2");
        second.AddComponent<CameraShake>();
        Host.RunFrame();

        // By the time of this call the second CameraShake has been destroyed, leaving the first as
        // Instance, and Shake(2) sends an impulse of (2, 2, 0).
        CameraShake.Instance.Shake(2f);

        Assert.True(second == null);
        Assert.Equal(new Vector3(2f, 2f, 0f), impulse.lastImpulse);
    }

    [Fact]
    public void J19_CursorHotspotAtTheCentreUntilDisabled()
    {
        // A 32 × 16 texture puts the hotspot at its centre, (16, 8). Disabling the component
        // clears the cursor texture.
        var texture = new Texture2D(32, 16);
        var cursor = new GameObject("Cursor").AddComponent<CursorManager>();
        Inspector(cursor, "cursorTexture", texture);
        Host.RunFrame();
        Assert.Same(texture, Cursor.texture);
        Assert.Equal(new Vector2(16f, 8f), Cursor.hotspot);

        cursor.enabled = false;

        Assert.Null(Cursor.texture);
    }

    [Fact]
    public void J20_CompanionFollowsTurnsAndBouncesWhenThePlayerDies()
    {
        GameObject player = StandingPlayer(out PlayerMovement movement);
        // The companion starts at the player's position as a 0.5-wide box, with groundLayer set to
        // GroundLayer.
        GameObject riley = Box("Riley", 0f, 0f, 0.5f, 0.5f);
        var companion = riley.AddComponent<RileyScript>();
        companion.playerTarget = player.transform;
        companion.deadSprite = new Sprite();
        companion.groundLayer = 1 << GroundLayer;
        // After 2 s it rests 0.7 to 0.8 behind the right-facing player and about a unit up, with
        // its speed parameter near 0.
        Host.Run(2f);
        Assert.InRange(riley.transform.position.x, -0.8f, -0.7f);
        Assert.InRange(riley.transform.position.y, 0.75f, 1.25f);
        Assert.True(riley.GetComponent<Animator>().GetFloat("speed") < 0.1f);

        // One frame of leftward input turns the player. Once the input stops, the companion flips
        // and settles 0.6 to 0.9 to the player's right.
        movement.Move(Performed(-1f));
        Host.RunFrame();
        movement.Move(Canceled());
        Host.Run(2f);
        Assert.True(riley.GetComponent<SpriteRenderer>().flipX);
        Assert.InRange(riley.transform.position.x - player.transform.position.x, 0.6f, 0.9f);

        // Killing the player swaps in deadSprite and makes the body Dynamic, thrown at (-5, -5).
        // 0.5 s later it has bounced: each component is at three fifths of its size, and y is
        // reversed.
        player.GetComponent<PlayerHealth>().TakeDamage(5);
        var body = riley.GetComponent<Rigidbody2D>();
        Assert.Same(companion.deadSprite, riley.GetComponent<SpriteRenderer>().sprite);
        Assert.Equal(RigidbodyType2D.Dynamic, body.bodyType);
        Assert.Equal(new Vector2(-5f, -5f), body.linearVelocity);
        Host.Run(0.5f);
        Assert.Equal(new Vector2(-3f, 3f), body.linearVelocity); // reflected off the ground, times bounciness
    }
}
