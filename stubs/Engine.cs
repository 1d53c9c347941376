// Stand-in for the Unity engine (UnityEngine): time, input, screen, application, logging, camera,
// and the rendering, animation and sound components, which hold their state and do nothing else.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
    }

    public enum KeyCode { None = 0, Escape = 27 }

    public static class Input
    {
        static readonly HashSet<int> buttonsDown = new HashSet<int>();
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; set; }
        public static bool GetMouseButtonDown(int button) => buttonsDown.Contains(button);
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);

        /// <summary>Host side: the button goes down in the next frame.</summary>
        public static void PressMouseButton(int button) => buttonsDown.Add(button);

        /// <summary>Host side: the key goes down in the next frame.</summary>
        public static void PressKey(KeyCode key) => keysDown.Add(key);

        internal static void EndFrame()
        {
            buttonsDown.Clear();
            keysDown.Clear();
        }
    }

    public static class Application
    {
        public static int targetFrameRate { get; set; } = -1;
        public static void Quit() => Host.Quit();
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message, Object context = null) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message, Object context = null) => Console.WriteLine("Error: " + message);
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static bool fullScreen { get; set; } = true;
        public static Resolution currentResolution { get; set; } = new Resolution { width = 1920, height = 1080 };
        /// <summary>
        /// Only the one 1920 by 1080 mode is listed here, and the size is a fixed number; Unity
        /// reports the display's real modes and window size.
        /// </summary>
        public static Resolution[] resolutions { get; set; } = { new Resolution { width = 1920, height = 1080 } };

        /// <summary>
        /// The new size takes effect at once here; Unity applies a resolution change when the
        /// current frame ends.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
            currentResolution = new Resolution { width = width, height = height };
        }
    }

    public static class QualitySettings
    {
        static int level;
        public static int vSyncCount { get; set; } = 1;
        public static void SetQualityLevel(int index) => level = index;
        public static int GetQualityLevel() => level;
    }

    public enum CursorMode { Auto, ForceSoftware }

    public static class Cursor
    {
        /// <summary>Host side: the texture and hotspot last set.</summary>
        public static Texture2D texture { get; private set; }
        public static Vector2 hotspot { get; private set; }

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            Cursor.texture = texture;
            Cursor.hotspot = hotspot;
        }
    }

    public class Texture2D : Object
    {
        public int width { get; }
        public int height { get; }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class Sprite : Object { }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }

    public class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;

        public static Camera main
        {
            get
            {
                foreach (GameObject go in GameObject.FindGameObjectsWithTag("MainCamera"))
                    if (go.GetComponent<Camera>() is Camera camera && camera.enabled) return camera;
                return null;
            }
        }

        // Orthographic: the screen spans 2 * orthographicSize units high around the camera.
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float height = orthographicSize * 2f, width = height * Screen.width / Screen.height;
            Vector3 c = transform.position;
            return new Vector3(c.x + (position.x / Screen.width - 0.5f) * width, c.y + (position.y / Screen.height - 0.5f) * height, c.z + position.z);
        }

        /// <summary>
        /// Both conversions here ignore the camera's rotation and treat the camera as orthographic;
        /// Unity projects through the camera's real rotation and projection.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            float height = orthographicSize * 2f, width = height * Screen.width / Screen.height;
            Vector3 c = transform.position;
            return new Vector3(((position.x - c.x) / width + 0.5f) * Screen.width, ((position.y - c.y) / height + 0.5f) * Screen.height, position.z - c.z);
        }
    }

    public class SpriteRenderer : Behaviour
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
    }

    public class TrailRenderer : Behaviour
    {
        public bool emitting { get; set; }
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly HashSet<string> triggers = new HashSet<string>();

        public void SetBool(string name, bool value) => bools[name] = value;
        public void SetFloat(string name, float value) => floats[name] = value;
        /// <summary>
        /// A trigger stays set for good here, and any name is accepted; Unity resets a trigger once
        /// a transition uses it and warns about parameters the controller lacks.
        /// </summary>
        public void SetTrigger(string name) => triggers.Add(name);
        public bool GetBool(string name) => bools.TryGetValue(name, out bool value) && value;
        public float GetFloat(string name) => floats.TryGetValue(name, out float value) ? value : 0f;

        /// <summary>Host side: whether SetTrigger was called with this name.</summary>
        public bool WasTriggered(string name) => triggers.Contains(name);
    }

    public struct AnimatorStateInfo { }

    public class ScriptableObject : Object { }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public class AudioClip : Object
    {
        public float length { get; }

        public AudioClip(string name, float length)
        {
            this.name = name;
            this.length = length;
        }
    }

    public class AudioSource : Behaviour
    {
        /// <summary>Host side: every clip that PlayOneShot was given, in order.</summary>
        public readonly List<AudioClip> oneShots = new List<AudioClip>();

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float time { get; set; }
        public float volume { get; set; } = 1f;
        public bool isPlaying { get; private set; }

        /// <summary>
        /// isPlaying stays true here until Stop; in Unity it turns false when a clip that does not
        /// loop reaches its end.
        /// </summary>
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;

        public void PlayOneShot(AudioClip clip)
        {
            if (clip == null) { Debug.LogError("PlayOneShot was called with a null AudioClip."); return; }
            oneShots.Add(clip);
        }
    }
}
