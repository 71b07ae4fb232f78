// Stand-in for the Unity engine (UnityEngine): objects, components, transforms and scripts, with only the
// members that the game, the player and the tests call, in Unity's names and semantics.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using N = System.Numerics;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            // Only a GameObject original works here; Unity also instantiates a component together
            // with its object.
            GameObject copy = Instantiate((GameObject)original);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            return copy;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)(Object)(original as GameObject).Clone(null);

        // The object and its children leave the scene at the end of the frame.
        public static void Destroy(Object obj) => Engine.doomed.Add((GameObject)obj);
    }

    public class ScriptableObject : Object { }

    public class CreateAssetMenuAttribute : Attribute { }

    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }

    public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }

    public class RequireComponent : Attribute
    {
        public Type type;

        public RequireComponent(Type requiredComponent) => type = requiredComponent;
    }

    public enum PrimitiveType { Cube }

    public class GameObject : Object
    {
        internal static bool asset;   // set while Resources builds a prefab, which stays out of the scene
        internal List<Component> components = new List<Component>();
        bool active = true;
        /// <summary>
        /// Any string is accepted as a tag here; Unity throws when a tag not defined in the project
        /// is set.
        /// </summary>
        public string tag = "Untagged";
        public Transform transform;

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = AddComponent<Transform>();
            if (!asset)
                Engine.objects.Add(this);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        internal IEnumerable<GameObject> Tree => transform.children.SelectMany(c => c.gameObject.Tree).Prepend(this);

        /// <summary>
        /// Only flips the flag: no OnEnable or OnDisable is sent, and a script first made active
        /// this way gets Awake at the next frame, where Unity wakes it during SetActive.
        /// </summary>
        public void SetActive(bool value) => active = value;
        public bool CompareTag(string tag) => this.tag == tag;
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (!components.Any(required.type.IsInstanceOfType))
                    AddComponent(required.type);
            return Attach((Component)Activator.CreateInstance(type));
        }

        // A script added outside a scene's build wakes at once.
        Component Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour script && !Engine.holding)
                Engine.Wake(script);
            return component;
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            // Gets a box collider only, where Unity's cube also has a MeshFilter and a
            // MeshRenderer.
            GameObject primitive = new GameObject(type.ToString());
            primitive.AddComponent<BoxCollider>();
            return primitive;
        }

        internal GameObject Clone(Transform parent)
        {
            GameObject copy = new GameObject(parent == null ? name + "(Clone)" : name) { tag = tag, active = active };
            copy.transform.SetParent(parent, false);
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localRotation = transform.localRotation;
            copy.transform.localScale = transform.localScale;
            foreach (Component component in components.Skip(1))
                copy.Attach(component.Copy());
            foreach (Transform child in transform.children)
                child.gameObject.Clone(copy.transform);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.Tree.SelectMany(g => g.components.OfType<T>()).ToArray();
        public bool CompareTag(string tag) => gameObject.CompareTag(tag);
        /// <summary>
        /// MemberwiseClone copies the awoken and started flags and shares the routine list, so a
        /// copy of an already woken script gets no Awake; Unity calls Awake on each new instance.
        /// </summary>
        internal Component Copy() => (Component)MemberwiseClone();
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken, started;
        internal List<IEnumerator> routines = new List<IEnumerator>();

        // Runs to the first yield at once, then resumes each frame after Update.
        public void StartCoroutine(IEnumerator routine)
        {
            // Every yielded value waits one frame here, WaitForSeconds and nested routines
            // included, while Unity waits on them.
            if (routine.MoveNext())
                routines.Add(routine);
        }
    }

    public enum Space { World, Self }

    public class Transform : Component
    {
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1, 1, 1);
        public Transform parent { get; private set; }
        internal List<Transform> children = new List<Transform>();

        internal N.Matrix4x4 World => N.Matrix4x4.CreateScale(localScale) * N.Matrix4x4.CreateFromQuaternion(localRotation.q)
            * N.Matrix4x4.CreateTranslation(localPosition) * (parent == null ? N.Matrix4x4.Identity : parent.World);

        static N.Matrix4x4 Inverse(N.Matrix4x4 m)
        {
            N.Matrix4x4.Invert(m, out N.Matrix4x4 inverse);
            return inverse;
        }

        public Vector3 position
        {
            get => World.Translation;
            set => localPosition = parent == null ? value : N.Vector3.Transform(value, Inverse(parent.World));
        }

        // Stored normalised, as Unity does.
        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = (parent == null ? value : parent.rotation.inverse * value).normalized;
        }

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;
        public Matrix4x4 worldToLocalMatrix => new Matrix4x4 { m = Inverse(World) };

        public void SetParent(Transform parent, bool worldPositionStays = true)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            this.parent?.children.Remove(this);
            this.parent = parent;
            parent?.children.Add(this);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
            }
        }

        public Transform FindChild(string name) => children.FirstOrDefault(c => c.gameObject.name == name);

        public void Translate(Vector3 translation, Space relativeTo) => position += relativeTo == Space.World ? translation : rotation * translation;

        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            if (relativeTo == Space.Self)
                localRotation = localRotation * Quaternion.Euler(eulers);
            else
                rotation = Quaternion.Euler(eulers) * rotation;
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion turn = Quaternion.AngleAxis(angle, axis);
            position = point + turn * (position - point);
            rotation = turn * rotation;
        }

        public void LookAt(Vector3 worldPosition) => rotation = Quaternion.LookRotation(worldPosition - position, Vector3.up);
    }
}
