using UnityEngine;
using Xunit;

/// <summary>The player's jobs: J8-J20.</summary>
public class PlayerTests : SceneTest
{
    [Fact]
    public void J8_MoveSetsVelocityAndTurningMirrors()
    {
        Ground();
        GameObject player = Player();
        var movement = player.GetComponent<PlayerMovement>();
        Host.RunFrame();

        movement.Move(Performed(-1f));
        Host.Run(0.05f);

        Assert.Equal(-7f, movement.rb.linearVelocity.x);
        Assert.Equal(-1f, player.transform.localScale.x);
        Assert.False(movement.isFacingRight);
        Assert.True(movement.smokeFX.isPlaying);
    }

    [Fact]
    public void J14_ClickSpawnsBulletOnTheOrbitTowardTheCursor()
    {
        Camera camera = MainCamera();
        GameObject player = Player();
        var shooting = player.GetComponent<PlayerShooting>();
        Host.RunFrame();

        Input.mousePosition = camera.WorldToScreenPoint(new Vector3(3f, 4f, 0f));
        Input.PressMouseButton(0);
        Host.RunFrame();

        Bullet bullet = Object.FindFirstObjectByType<Bullet>();
        Assert.NotNull(bullet);
        Assert.Equal(0.75f, (bullet.transform.position - new Vector3(0f, 1f, 0f)).magnitude, 3);
        Vector2 velocity = bullet.GetComponent<Rigidbody2D>().linearVelocity;
        Assert.Equal(50f, velocity.magnitude, 3);
        Assert.True(velocity.x > 0f && velocity.y > 0f);
        Assert.True((bullet.transform.up - (Vector3)velocity.normalized).magnitude < 0.001f);
        Assert.Equal(shooting.shotSound, player.GetComponent<AudioSource>().oneShots[0]);
    }

    [Fact]
    public void J15_BulletDamagesTargetOnItsLayersAndPassesOthers()
    {
        Box("Wall", 2f, 0f, 1f, 3f, GroundLayer);
        GameObject target = Box("Drone", 5f, 0f, 1f, 1f, EnemyLayer);
        target.AddComponent<SpriteRenderer>();
        target.AddComponent<FlyingDrone>();
        GameObject bulletPrefab = Prefab("Bullet");
        var bulletTemplate = bulletPrefab.AddComponent<Bullet>();
        bulletTemplate.collisionLayers = 1 << EnemyLayer;
        bulletTemplate.explosionPrefab = Host.Prefab("Explosion");
        Host.RunFrame();

        GameObject bullet = Object.Instantiate(bulletPrefab, Vector3.zero, Quaternion.identity);
        bullet.GetComponent<Rigidbody2D>().linearVelocity = new Vector2(20f, 0f);
        Host.Run(0.1f);
        Assert.True(bullet != null); // passed through the wall on another layer
        Host.Run(0.2f);

        Assert.True(bullet == null);
        Assert.Equal(Color.red, target.GetComponent<SpriteRenderer>().color);
        Assert.Contains(Object.FindObjectsByType<Transform>(FindObjectsSortMode.None), t => t.name == "Explosion(Clone)");
    }
}
