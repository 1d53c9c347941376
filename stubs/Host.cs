// Stand-in for the Unity engine (UnityEngine): the player loop that Unity runs for the scripts -
// frames, messages, coroutines, Instantiate, Destroy and scene loads. Host is the stand-in's own
// entry point for the program that plays the host's part (example/, tests).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Host
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<(Object obj, float due)> pendingDestroys = new List<(Object, float)>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        static float fixedTimeLeft;
        internal static string pendingScene;

        static int frameCount;

        /// <summary>Set by Application.Quit: the host's loop should end.</summary>
        public static bool quitRequested { get; internal set; }

        /// <summary>A prefab: kept out of the scene, gets no messages, only cloned by Instantiate.</summary>
        public static GameObject Prefab(string name) => new GameObject(name, true);

        /// <summary>A fresh, empty world: the current objects go as in a scene load and the clocks restart.</summary>
        public static void Reset()
        {
            DestroyAll();
            pendingScene = null;
            SceneManager.activeScene = "";
            Time.time = 0f;
            Time.timeScale = 1f;
            fixedTimeLeft = 0f;
            quitRequested = false;
            Input.EndFrame();
            Physics2D.Clear();
        }

        /// <summary>Runs one frame: the fixed steps that fall due, Update, coroutines, then destroys and scene loads.</summary>
        public static void RunFrame(float deltaTime = 1f / 60f)
        {
            frameCount++;
            fixedTimeLeft += deltaTime * Time.timeScale;
            // During these steps Time.time keeps the previous frame's value, and nothing caps how
            // many steps a long deltaTime runs; Unity reports fixed time inside FixedUpdate and
            // caps the catch-up with Time.maximumDeltaTime.
            while (Time.timeScale > 0f && fixedTimeLeft >= Time.fixedDeltaTime - 1e-6f)
            {
                fixedTimeLeft -= Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                RunStarts();
                foreach (MonoBehaviour mb in Running()) Send(mb, "FixedUpdate");
                Physics2D.Step(Time.fixedDeltaTime);
            }
            Time.deltaTime = deltaTime * Time.timeScale;
            Time.time += Time.deltaTime;
            RunStarts();
            foreach (MonoBehaviour mb in Running()) Send(mb, "Update");
            foreach (Coroutine c in Behaviours().Where(b => b.gameObject.activeInHierarchy).SelectMany(b => b.coroutines).ToList())
                if (c.lastFrame < frameCount && Time.time >= c.resumeAt && c.owner.coroutines.Contains(c)) Step(c);
            EndFrame();
        }

        /// <summary>Runs frames until that much unscaled time has passed.</summary>
        public static void Run(float seconds, float deltaTime = 1f / 60f)
        {
            for (float t = 0f; t < seconds - 1e-5f; t += deltaTime) RunFrame(deltaTime);
        }

        static void EndFrame()
        {
            foreach (var (obj, due) in pendingDestroys.ToList())
            {
                if (due > Time.time) continue;
                pendingDestroys.Remove((obj, due));
                DestroyNow(obj);
            }
            if (pendingScene != null)
            {
                string scene = pendingScene;
                pendingScene = null;
                DestroyAll();
                SceneManager.Build(scene);
            }
            Input.EndFrame();
        }

        static IEnumerable<MonoBehaviour> Behaviours() => objects.ToList().SelectMany(g => g.components.OfType<MonoBehaviour>());

        static IEnumerable<MonoBehaviour> Running() =>
            Behaviours().Where(mb => mb.started).ToList().Where(mb => mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy);

        // Start runs once, before the behaviour's first FixedUpdate or Update.
        static void RunStarts()
        {
            foreach (MonoBehaviour mb in Behaviours().Where(mb => !mb.started).ToList())
            {
                if (!mb.awake || !mb.enabled || mb.destroyed || !mb.gameObject.activeInHierarchy) continue;
                mb.started = true;
                Send(mb, "Start");
            }
        }

        internal static MethodInfo Method(Type type, string name, int parameterCount)
        {
            if (methods.TryGetValue((type, name, parameterCount), out MethodInfo found)) return found;
            for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameterCount);
            return methods[(type, name, parameterCount)] = found;
        }

        /// <summary>Sends a message by name to one behaviour, private methods included; errors are logged as Unity does.</summary>
        internal static void Send(MonoBehaviour mb, string message, params object[] args)
        {
            // A handler is found only when it takes exactly as many parameters as the call passes,
            // and a Start that returns IEnumerator only builds its iterator here; Unity also calls
            // OnCollisionEnter2D and similar messages declared without their parameter, and it
            // runs an IEnumerator Start as a coroutine.
            MethodInfo m = Method(mb.GetType(), message, args.Length);
            if (m == null) return;
            try { m.Invoke(mb, args); }
            catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
        }

        internal static void SendToObject(GameObject go, string message, object arg)
        {
            foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToList())
                if (mb.awake && !mb.destroyed && go.activeInHierarchy) Send(mb, message, arg);
        }

        internal static void Wake(MonoBehaviour mb)
        {
            mb.awake = true;
            Send(mb, "Awake");
            if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy) Send(mb, "OnEnable");
        }

        // A GameObject turned active or inactive: Awake/OnEnable or OnDisable down its hierarchy.
        internal static void Activate(GameObject go, bool nowActive)
        {
            foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToList())
            {
                if (nowActive && !mb.awake) Wake(mb);
                else if (mb.enabled && mb.awake) Send(mb, nowActive ? "OnEnable" : "OnDisable");
                if (!nowActive) mb.StopAllCoroutines();
            }
            foreach (Transform child in go.transform.children.ToList())
                if (child.gameObject.activeSelf) Activate(child.gameObject, nowActive);
        }

        internal static void MakePrefab(GameObject go)
        {
            go.isPrefab = true;
            objects.Remove(go);
            foreach (Transform child in go.transform.children) MakePrefab(child.gameObject);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
        {
            var c = new Coroutine { owner = owner, routine = routine, name = name };
            owner.coroutines.Add(c);
            Step(c);
            return c;
        }

        // Runs a coroutine up to its next yield: null waits a frame, WaitForSeconds that much scaled time.
        static void Step(Coroutine c)
        {
            c.lastFrame = frameCount;
            bool more;
            try { more = c.routine.MoveNext(); }
            catch (Exception e) { Debug.LogError(e); more = false; }
            if (!more) { c.owner.coroutines.Remove(c); return; }
            c.resumeAt = c.routine.Current is WaitForSeconds w ? Time.time + w.seconds : 0f;
        }

        internal static void StopCoroutine(Coroutine c)
        {
            if (!c.owner.coroutines.Remove(c)) return;
            (c.routine as IDisposable)?.Dispose();
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (!ReferenceEquals(obj, null)) pendingDestroys.Add((obj, Time.time + t));
        }

        static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) Activate(go, false);
                DestroyHierarchy(go);
                go.transform.parent?.children.Remove(go.transform);
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb && mb.awake)
                {
                    if (mb.enabled && c.gameObject.activeInHierarchy) Send(mb, "OnDisable");
                    mb.StopAllCoroutines();
                    Send(mb, "OnDestroy");
                }
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
            else obj.destroyed = true;
        }

        static void DestroyHierarchy(GameObject go)
        {
            foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToList())
            {
                mb.StopAllCoroutines();
                if (mb.awake) Send(mb, "OnDestroy");
            }
            foreach (Transform child in go.transform.children.ToList()) DestroyHierarchy(child.gameObject);
            foreach (Component c in go.components) c.destroyed = true;
            go.destroyed = true;
            objects.Remove(go);
        }

        // Every object of the scene goes, as in a scene load.
        static void DestroyAll()
        {
            pendingDestroys.Clear();
            foreach (GameObject go in objects.Where(g => g.transform.parent == null).ToList()) DestroyNow(go);
            objects.Clear();
        }

        internal static void Quit()
        {
            quitRequested = true;
            foreach (MonoBehaviour mb in Behaviours().Where(mb => mb.awake).ToList()) Send(mb, "OnApplicationQuit");
        }

        /// <summary>
        /// Instantiate: clones the whole hierarchy with every component's field values, points
        /// references inside the original at their clones, then runs Awake and OnEnable.
        /// </summary>
        internal static T Clone<T>(T original, Vector3? position, Quaternion? rotation, Transform parent) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject copy = Copy(source, map);
            foreach (Object o in map.Values.ToList())
                if (o is Component c && !(c is Transform)) Remap(c, map);
            copy.name = source.name + "(Clone)";
            if (parent != null) copy.transform.SetParent(parent, false);
            if (position.HasValue) copy.transform.position = position.Value;
            if (rotation.HasValue) copy.transform.rotation = rotation.Value;
            if (copy.activeInHierarchy) Activate(copy, true);
            return (T)map[original];
        }

        static GameObject Copy(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name) { tag = source.tag, layer = source.layer, active = source.active };
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            go.transform.localScale = source.transform.localScale;
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (Component c in source.components.Where(c => !(c is Transform)))
            {
                var clone = (Component)c.ShallowCopy();
                if (clone is MonoBehaviour mb)
                {
                    mb.awake = mb.started = false;
                    mb.coroutines = new List<Coroutine>();
                }
                go.components.Add(clone);
                map[c] = clone;
            }
            foreach (Transform child in source.transform.children)
                Copy(child.gameObject, map).transform.SetParent(go.transform, false);
            return go;
        }

        static void Remap(Component c, Dictionary<Object, Object> map)
        {
            // Every field is copied here, private and non-serialized ones included; Unity's
            // Instantiate carries over only serialized fields, and the others start from their
            // initializers.
            for (Type t = c.GetType(); t != typeof(Object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(c, RemapValue(f.GetValue(c), map));
        }

        static object RemapValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object o:
                    return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case Array array:
                    var newArray = (Array)array.Clone();
                    for (int i = 0; i < newArray.Length; i++) newArray.SetValue(RemapValue(array.GetValue(i), map), i);
                    return newArray;
                case IList list:
                    var newList = (IList)Activator.CreateInstance(list.GetType());
                    foreach (object item in list) newList.Add(RemapValue(item, map));
                    return newList;
                case HashSet<string> set:
                    return new HashSet<string>(set);
                case IDictionary dictionary:
                    var newDictionary = (IDictionary)Activator.CreateInstance(dictionary.GetType());
                    foreach (DictionaryEntry e in dictionary) newDictionary[e.Key] = e.Value;
                    return newDictionary;
                default:
                    // Plain reference values stay shared with the original here, including the
                    // elements of a copied list; Unity gives a clone its own copy of serializable
                    // class instances.
                    return value;
            }
        }
    }
}
