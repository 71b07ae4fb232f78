// Stand-in for the Unity engine (UnityEngine): the host's frame loop and scenes (Engine, driven by the
// player and the tests), plain box physics, time, input, the log, PlayerPrefs and Resources.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public static class Engine
    {
        public static (string name, Action build)[] buildList;
        public static List<GameObject> objects = new List<GameObject>();
        internal static List<GameObject> doomed = new List<GameObject>();
        internal static bool holding;
        internal static string scene;
        internal static int pending = -1;
        static HashSet<(BoxCollider, BoxCollider)> touching = new HashSet<(BoxCollider, BoxCollider)>();

        // Builds a scene as its file would: every object and field first, then Awake on all.
        public static void Load(int index)
        {
            objects.Clear();
            scene = buildList[index].name;
            holding = true;
            buildList[index].build();
            holding = false;
            Scripts().ForEach(Wake);
        }

        static List<MonoBehaviour> Scripts() => objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();

        internal static void Wake(MonoBehaviour script)
        {
            if (script.awoken || !script.gameObject.activeInHierarchy)
                return;
            script.awoken = true;
            Send(script, "Awake");
        }

        static void Send(MonoBehaviour script, string message, params object[] args) =>
            script.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(script, args);

        static void SendAll(GameObject target, string message, object arg) =>
            target.components.OfType<MonoBehaviour>().ToList().ForEach(s => Send(s, message, arg));

        // One frame: Start where due, Update, coroutines, LateUpdate, physics, then pending destroys and scene load.
        public static void Frame()
        {
            Time.time += Time.deltaTime;
            List<MonoBehaviour> scripts = Scripts();
            foreach (MonoBehaviour script in scripts)
            {
                Wake(script);
                if (!script.started)
                {
                    script.started = true;
                    Send(script, "Start");
                }
            }
            scripts.ForEach(s => Send(s, "Update"));
            foreach (MonoBehaviour script in scripts)
                foreach (var routine in script.routines.ToArray())
                    if (!routine.MoveNext())
                        script.routines.Remove(routine);
            scripts.ForEach(s => Send(s, "LateUpdate"));
            // Physics runs after LateUpdate in this stub, so its messages see the frame's moves;
            // Unity steps physics and sends its collision and trigger messages before Update.
            Physics();
            foreach (GameObject gone in doomed)
            {
                gone.transform.parent?.children.Remove(gone.transform);
                objects.RemoveAll(gone.Tree.ToList().Contains);
            }
            doomed.Clear();
            Input.EndFrame();
            if (pending >= 0)
            {
                int index = pending;
                pending = -1;
                Load(index);
            }
        }

        // Each collider on a Rigidbody's object against every other: a new overlap with a solid one sends
        // OnCollisionEnter, an ended overlap with a trigger sends OnTriggerExit.
        static void Physics()
        {
            // Only box colliders are tested, and only OnCollisionEnter and OnTriggerExit are sent,
            // each to the Rigidbody's object alone; Unity also sends trigger enter, stay and
            // collision exit messages, to both objects.
            List<BoxCollider> colliders = objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<BoxCollider>()).ToList();
            var now = new HashSet<(BoxCollider, BoxCollider)>();
            foreach (BoxCollider body in colliders.Where(c => c.GetComponent<Rigidbody>() != null).ToList())
                foreach (BoxCollider other in colliders)
                    if (other.gameObject != body.gameObject && BoxCollider.Overlap(body, other, out Vector3 point))
                    {
                        now.Add((body, other));
                        if (!other.isTrigger && !touching.Contains((body, other)))
                            SendAll(body.gameObject, "OnCollisionEnter", new Collision { gameObject = other.gameObject, contacts = new[] { new ContactPoint { point = point } } });
                    }
            foreach (var (body, other) in touching)
                if (other.isTrigger && !now.Contains((body, other)) && colliders.Contains(body) && colliders.Contains(other))
                    SendAll(body.gameObject, "OnTriggerExit", other);
            touching = now;
        }
    }

    public static class Time
    {
        /// <summary>
        /// Fixed at one sixtieth of a second in this stub, where Unity measures it from the last
        /// frame.
        /// </summary>
        public static float deltaTime => 1 / 60f;
        public static float time { get; internal set; }
    }

    public enum KeyCode { Escape }

    // Set by the host: the button held, and for one frame a release, a key released and the mouse's x move.
    public static class Input
    {
        public static bool mouseHeld, mouseReleased;
        public static KeyCode? keyReleased;
        public static float mouseX;

        /// <summary>
        /// The button argument is ignored and every button reads the one held state, unlike Unity,
        /// which tracks buttons 0, 1 and 2 apart.
        /// </summary>
        public static bool GetMouseButton(int button) => mouseHeld;
        public static bool GetMouseButtonUp(int button) => mouseReleased;
        public static bool GetKeyUp(KeyCode key) => keyReleased == key;
        /// <summary>
        /// Every axis but Mouse X reads 0 here; in Unity, Horizontal and Vertical follow the keys.
        /// </summary>
        public static float GetAxis(string axisName) => axisName == "Mouse X" ? mouseX : 0;

        internal static void EndFrame()
        {
            mouseReleased = false;
            keyReleased = null;
            mouseX = 0;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    public static class Application
    {
        public static bool quitRequested;   // read by the host, which then ends

        /// <summary>
        /// Only sets the flag that the host polls; Unity's player closes itself.
        /// </summary>
        public static void Quit() => quitRequested = true;
    }

    // Kept in a file beside the program, so that the values outlive the player.
    public static class PlayerPrefs
    {
        static readonly string file = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.txt");
        static Dictionary<string, string> prefs;

        static Dictionary<string, string> Prefs => prefs ??= File.Exists(file)
            ? File.ReadAllLines(file).Select(l => l.Split('\t', 2)).ToDictionary(p => p[0], p => p[1])
            : new Dictionary<string, string>();

        static void Set(string key, object value)
        {
            Prefs[key] = Convert.ToString(value, CultureInfo.InvariantCulture);
            // Every set writes the file at once; Unity keeps changes in memory until Save or quit.
            File.WriteAllLines(file, prefs.Select(p => p.Key + "\t" + p.Value));
        }

        public static string GetString(string key) => Prefs.GetValueOrDefault(key, "");
        public static float GetFloat(string key) => float.Parse(Prefs.GetValueOrDefault(key, "0"), CultureInfo.InvariantCulture);
        public static int GetInt(string key) => int.Parse(Prefs.GetValueOrDefault(key, "0"));
        public static void SetString(string key, string value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetInt(string key, int value) => Set(key, value);

        public static void DeleteAll()
        {
            Prefs.Clear();
            File.Delete(file);
        }
    }

    // Reads Resources/ beside the program: a ScriptableObject from a JSON file of its fields (an enum by
    // name, a GameObject by its resource path); anything else is a prefab, a JSON GameObject tree.
    public static class Resources
    {
        static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>
        /// Without a type this stub loads a prefab; Unity's Load(path) returns the asset at that
        /// path whatever its type.
        /// </summary>
        public static Object Load(string path) => Load(path, typeof(GameObject));

        public static Object Load(string path, Type type)
        {
            string file = Path.Combine(Root, path + ".json");
            if (!File.Exists(file))
                return null;
            JsonElement json = JsonDocument.Parse(File.ReadAllText(file)).RootElement;
            string name = Path.GetFileNameWithoutExtension(file);
            if (!typeof(ScriptableObject).IsAssignableFrom(type))
            {
                GameObject.asset = true;
                try { return Prefab(name, json); }
                finally { GameObject.asset = false; }
            }
            Object asset = (Object)Activator.CreateInstance(type);
            asset.name = name;
            foreach (JsonProperty property in json.EnumerateObject())
            {
                FieldInfo field = type.GetField(property.Name);
                field.SetValue(asset, field.FieldType.IsEnum ? Enum.Parse(field.FieldType, property.Value.GetString())
                    : field.FieldType == typeof(GameObject) ? Load(property.Value.GetString()) : property.Value.Deserialize(field.FieldType));
            }
            return asset;
        }

        static GameObject Prefab(string name, JsonElement json)
        {
            GameObject prefab = new GameObject(name);
            if (json.TryGetProperty("position", out JsonElement p))
                prefab.transform.localPosition = new Vector3(p[0].GetSingle(), p[1].GetSingle(), p[2].GetSingle());
            if (json.TryGetProperty("components", out JsonElement components))
                foreach (JsonElement type in components.EnumerateArray())
                    prefab.AddComponent(Type.GetType("UnityEngine." + type.GetString()));
            if (json.TryGetProperty("children", out JsonElement children))
                foreach (JsonProperty child in children.EnumerateObject())
                    Prefab(child.Name, child.Value).transform.SetParent(prefab.transform, false);
            return prefab;
        }

        // The folder's assets sorted by name.
        public static Object[] LoadAll(string path, Type type) => Directory.GetFiles(Path.Combine(Root, path), "*.json")
            .Order(StringComparer.Ordinal).Select(f => Load(Path.Combine(path, Path.GetFileNameWithoutExtension(f)), type)).ToArray();
    }
}
