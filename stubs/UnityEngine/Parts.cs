// Stand-in for the Unity engine (UnityEngine, .UI, .SceneManagement, .EventSystems): colliders, meshes,
// particles, UI parts, scene loading and the pointer, with only the members that are called. Nothing is drawn.
using System;
using N = System.Numerics;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool isTrigger;
    }

    // Tested as the axis-aligned box around the transformed box.
    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = new Vector3(1, 1, 1);

        (N.Vector3 min, N.Vector3 max) Bounds()
        {
            N.Matrix4x4 world = transform.World;
            N.Vector3 min = new N.Vector3(float.MaxValue), max = -min;
            for (int i = 0; i < 8; i++)
            {
                N.Vector3 corner = N.Vector3.Transform(center + new Vector3(size.x * ((i & 1) - 0.5f), size.y * ((i >> 1 & 1) - 0.5f), size.z * ((i >> 2 & 1) - 0.5f)), world);
                min = N.Vector3.Min(min, corner);
                max = N.Vector3.Max(max, corner);
            }
            return (min, max);
        }

        internal static bool Overlap(BoxCollider a, BoxCollider b, out Vector3 point)
        {
            var (minA, maxA) = a.Bounds();
            var (minB, maxB) = b.Bounds();
            N.Vector3 low = N.Vector3.Max(minA, minB), high = N.Vector3.Min(maxA, maxB);
            point = (low + high) / 2;
            return low.X < high.X && low.Y < high.Y && low.Z < high.Z;
        }
    }

    /// <summary>
    /// This Rigidbody has no members, so nothing here moves it; in Unity a Rigidbody is driven by
    /// the physics engine, with gravity and forces acting on it.
    /// </summary>
    public class Rigidbody : Component { }

    public class Collision
    {
        public GameObject gameObject;
        public ContactPoint[] contacts;
    }

    public struct ContactPoint
    {
        public Vector3 point;
    }

    public class Mesh
    {
        public Vector3[] vertices = { };
        public Color[] colors = { };
        public Vector2[] uv = { };
        public int[] triangles = { };

        public void Clear()
        {
            vertices = new Vector3[0];
            colors = new Color[0];
            uv = new Vector2[0];
            triangles = new int[0];
        }
    }

    public class MeshFilter : Component
    {
        Mesh made;

        public Mesh mesh => made ??= new Mesh();
    }

    public class ParticleSystem : Component
    {
        bool emitting = true;
        public Color startColor = Color.white;

        public EmissionModule emission => new EmissionModule { system = this };

        // Writes through to its system.
        public struct EmissionModule
        {
            internal ParticleSystem system;

            public bool enabled
            {
                get => system.emitting;
                set => system.emitting = value;
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text = "";
    }

    public class Slider : Component
    {
        float current;
        public float minValue, maxValue = 1;

        public float value
        {
            get => current;
            set => current = Math.Min(Math.Max(value, minValue), maxValue);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    // Loads at the end of the frame, from the host's build list.
    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => Engine.pending = Array.FindIndex(Engine.buildList, s => s.name == sceneName);
        public static void LoadScene(int sceneBuildIndex) => Engine.pending = sceneBuildIndex;
        public static Scene GetActiveScene() => new Scene { name = Engine.scene };
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem
    {
        public static EventSystem current = new EventSystem();
        public bool pointerOverUI;   // set by the host

        /// <summary>
        /// This returns the flag just as the host last set it, with no raycast; Unity instead asks
        /// its raycasters whether the pointer is over an object the event system handles.
        /// </summary>
        public bool IsPointerOverGameObject() => pointerOverUI;
    }
}
