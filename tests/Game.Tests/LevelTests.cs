/*
 * Builds small scenes for locked doors and their switches, enemy arenas, rooms that lock behind
 * the player, button-driven moving platforms, self-removing effects and an animator state sound,
 * then moves the player and advances the host's clock to check each one. Each test creates its own
 * objects around the player made in the constructor. Results are read from renderer and collider
 * flags, recorded one-shot sounds, transforms, sprites and colors. The Door and Inactive helpers
 * share setup for door objects and for components whose fields must be filled before they wake.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>Doors, arenas, platforms and animation helpers: J32-J37. The player stands at the origin.</summary>
public class LevelTests : SceneTest
{
    /// <summary>
    /// xUnit builds a new class instance for each test, so every test gets a fresh player at the
    /// origin.
    /// </summary>
    readonly GameObject player;
    /// <summary>
    /// The clip is two seconds long, and J37's range check on the playback time depends on that
    /// length.
    /// </summary>
    readonly AudioClip sound = new AudioClip("sound", 2f);

    public LevelTests() { player = Player(); }

    static T Door<T>(string name) where T : MonoBehaviour
    {
        // Every door sits at x = 10, away from the player at the origin, and gets the
        // SpriteRenderer that Locked reads.
        GameObject door = Box(name, 10f, 1f, 1f, 2f);
        door.AddComponent<SpriteRenderer>();
        return door.AddComponent<T>();
    }

    // Built inactive so the Inspector's fields are in place before Awake, as in a scene.
    static T Inactive<T>(GameObject go) where T : MonoBehaviour
    {
        // Deactivating first delays Awake until the caller sets the object active again, after the
        // lists are assigned.
        go.SetActive(false);
        return go.AddComponent<T>();
    }

    /// <summary>
    /// A door counts as locked only while both its renderer and its collider are on, so J32's
    /// closing check negates the OR to require both off.
    /// </summary>
    static bool Locked(Component door) => door.GetComponent<SpriteRenderer>().enabled && door.GetComponent<Collider2D>().enabled;

    [Fact]
    public void J32_DoorOpenerUnlocksItsDoorsOnce()
    {
        var door = Door<LockedDoor>("Door");
        door.unlockSound = sound;
        // The switch is 5 units from the player at the origin, which the first interaction treats
        // as out of reach.
        var opener = Box("Switch", 5f, 1f, 1f, 1f, 0, true).AddComponent<DoorOpener>();
        opener.doorsToOpen.Add(door);
        opener.interactSound = sound;
        // One frame lets the new components start before anything is checked.
        Host.RunFrame();
        Assert.True(Locked(door));
        opener.OnInteract(Performed()); // too far away
        Assert.True(Locked(door));

        player.transform.position = new Vector3(5f, 0f, 0f);
        // The short run lets the switch notice the player now standing on it.
        Host.Run(0.05f);
        opener.OnInteract(Performed());
        // Interacting twice checks single use: the asserts below expect exactly one sound from the
        // door and one from the switch.
        opener.OnInteract(Performed());

        Assert.False(door.GetComponent<SpriteRenderer>().enabled || door.GetComponent<Collider2D>().enabled);
        Assert.Single(door.GetComponent<AudioSource>().oneShots);
        Assert.Single(opener.GetComponent<AudioSource>().oneShots);
        // A used switch is tinted opaque green.
        Assert.Equal(new Color(0f, 1f, 0f, 1f), opener.GetComponent<SpriteRenderer>().color);
    }

    [Fact]
    public void J32_DoorOpenerWithoutDoorsWarns()
    {
        var opener = Box("Switch", 0f, 1f, 1f, 1f, 0, true).AddComponent<DoorOpener>();
        Host.Run(0.05f);
        TextWriter console = System.Console.Out;
        var output = new StringWriter();
        System.Console.SetOut(output);
        // Console output is restored in finally, so a throwing interaction cannot leave stdout
        // captured for later tests.
        try { opener.OnInteract(Performed()); }
        finally { System.Console.SetOut(console); }

        Assert.Contains("No doors are assigned", output.ToString());
    }

    [Fact]
    public void J33_ArenaLocksUntilEveryEnemyIsGone()
    {
        var door = Door<ArenaDoor>("Gate");
        door.lockSound = door.unlockSound = sound;
        var enemies = new List<GameObject> { new GameObject("Enemy1"), new GameObject("Enemy2") };
        var arena = Inactive<EnemyArena>(Box("Arena", 20f, 1f, 4f, 4f, 0, true));
        arena.doorsToControl = new List<ArenaDoor> { door };
        arena.enemiesToActivate = new List<GameObject>(enemies);
        arena.gameObject.SetActive(true);
        Host.RunFrame();
        // With the player 20 units away, the enemies stay dormant and the gate stays open.
        Assert.False(enemies[0].activeSelf || Locked(door));

        player.transform.position = new Vector3(20f, 0f, 0f);
        Host.Run(0.05f);
        Assert.True(enemies[0].activeSelf && enemies[1].activeSelf && Locked(door));
        // With one of the two enemies gone, the gate must stay locked.
        Object.Destroy(enemies[0]);
        Host.Run(0.05f);
        Assert.True(Locked(door));
        Object.Destroy(enemies[1]);
        Host.Run(0.05f);

        Assert.False(Locked(door));
        // Two one-shots means one lock sound on entry and one unlock sound when the last enemy is
        // gone.
        Assert.Equal(2, door.GetComponent<AudioSource>().oneShots.Count);
    }

    [Fact]
    public void J34_CloseRoomLocksItsDoorsOnce()
    {
        var door = Door<ArenaDoor>("Gate");
        door.lockSound = sound;
        var room = Box("Room", 20f, 1f, 4f, 4f, 0, true).AddComponent<CloseRoom>();
        room.doorsToClose = new List<ArenaDoor> { door };

        // Entering, leaving and re-entering checks that a second entry neither locks again nor
        // plays a second sound.
        foreach (float x in new[] { 20f, 0f, 20f })
        {
            player.transform.position = new Vector3(x, 0f, 0f);
            Host.Run(0.05f);
        }

        Assert.True(Locked(door));
        Assert.Single(door.GetComponent<AudioSource>().oneShots);
    }

    [Fact]
    public void J35_ButtonsSendThePlatformCarryingThePlayer()
    {
        GameObject go = Box("Platform", 0f, 0f, 3f, 0.5f);
        var sprite = go.AddComponent<SpriteRenderer>();
        var audio = go.AddComponent<AudioSource>();
        var platform = go.AddComponent<MovingPlatform>();
        platform.smokeFX = go.AddComponent<ParticleSystem>();
        platform.startPoint = new GameObject("Start").transform;
        platform.endPoint = new GameObject("End").transform;
        platform.endPoint.position = new Vector3(0f, 5f, 0f);
        platform.elevatorSound = sound;
        platform.idleSprite = new Sprite();
        platform.movingSprite = new Sprite();
        var button = Box("Button", 0f, 1f, 1f, 1f, 0, true).AddComponent<PlatformButton>();
        button.platformToActivate = platform;
        var lamp = Box("Lamp", 0f, 3f, 1f, 7f, 0, true).AddComponent<StaticPlatformButton>();
        lamp.gameObject.AddComponent<SpriteRenderer>();
        lamp.platformToActivate = platform;
        lamp.idleSprite = new Sprite();
        lamp.activeSprite = new Sprite();
        Host.Run(0.05f);
        // After a short run the player standing on the platform becomes its child, which Find
        // locates by the name "Player".
        Assert.Same(player.transform, go.transform.Find("Player"));

        button.OnInteract(Performed());
        Host.Run(0.5f);
        // Moving at 2 units per second for 0.5 s puts the platform near y = 1.
        Assert.InRange(go.transform.position.y, 0.9f, 1.1f);
        Assert.True(platform.Velocity == new Vector2(0f, 2f));
        Assert.InRange(player.transform.position.y, 0.8f, 1.1f); // riding along
        Assert.True(sprite.sprite == platform.movingSprite && audio.isPlaying && audio.loop && platform.smokeFX.isPlaying);
        Assert.Same(lamp.activeSprite, lamp.GetComponent<SpriteRenderer>().sprite);
        // The 5-unit trip takes 2.5 s at 2 units per second, so 0.5 + 2.2 = 2.7 s is past arrival
        // and the platform rests exactly at the end point.
        Host.Run(2.2f);
        Assert.Equal(new Vector3(0f, 5f, 0f), go.transform.position);
        Assert.Same(platform.idleSprite, sprite.sprite);
        Assert.Same(lamp.idleSprite, lamp.GetComponent<SpriteRenderer>().sprite);
        // After arrival the loop's volume drops below full, and one more second later the sound
        // has stopped.
        Assert.True(audio.volume < 1f);
        Host.Run(1f);
        Assert.False(audio.isPlaying);

        // The second button reverses the trip, so velocity becomes 2 units per second downward.
        lamp.OnInteract(Performed()); // sends it back
        Host.Run(0.5f);
        Assert.True(platform.Velocity == new Vector2(0f, -2f));
        // Moving the player away from the platform must clear the parent link made while riding.
        player.transform.position = new Vector3(10f, 4f, 0f); // steps off
        Host.Run(0.05f);
        Assert.Null(player.transform.parent);
    }

    [Fact]
    public void J36_DestroyAfterAnimationRemovesItsObject()
    {
        var effect = new GameObject("Slash").AddComponent<DestroyAfterAnimation>();
        // The effect survives 0.25 s but is gone by 0.35 s, so its lifetime falls between those
        // two times.
        Host.Run(0.25f);
        Assert.True(effect != null);
        Host.Run(0.1f);
        Assert.True(effect == null);
    }

    [Fact]
    public void J37_StateSoundLoopsFromARandomTimeUntilTheStateExits()
    {
        var animator = new GameObject("Boss").AddComponent<Animator>();
        AudioSource audio = animator.gameObject.AddComponent<AudioSource>();
        var state = new PlaySoundOnState { soundToPlay = sound };

        // A default state info and layer 0 are enough because the state only uses the animator's
        // AudioSource.
        state.OnStateEnter(animator, default, 0);
        Assert.True(audio.clip == sound && audio.loop && audio.isPlaying);
        // The random start time must fall inside the two-second clip.
        Assert.InRange(audio.time, 0f, 2f);
        state.OnStateExit(animator, default, 0);

        Assert.False(audio.isPlaying || audio.loop);
    }
}
