// Stand-in for the Unity engine, which does not run here: a scene of named objects in a
// hierarchy that renders nothing. Only the members the mod, its tests and example use.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public record struct Vector2Int(int x, int y);

    public record struct Vector3(float x, float y, float z);

    /// <summary>
    /// Angles are kept as given; Unity's eulerAngles come back within 0 to 360, so -90 reads as
    /// 270.
    /// </summary>
    public record struct Quaternion(Vector3 eulerAngles)
    {
        public static Quaternion Euler(float x, float y, float z) => new(new Vector3(x, y, z));
    }

    public class Object
    {
        public virtual string name { get; set; }

        // A copy of the object with its components and children, placed under the parent.
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var copy = CopyOf(original, parent);
            copy.name += "(Clone)";
            return copy;
        }

        private static GameObject CopyOf(GameObject original, Transform parent)
        {
            var copy = new GameObject(original.name);
            copy.SetActive(original.activeSelf);
            foreach (var component in original.components)
            {
                var clone = (Component)component.MemberwiseClone();
                clone.gameObject = copy;
                copy.components.Add(clone);
            }
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localRotation = original.transform.localRotation;
            copy.transform.parent = parent;
            foreach (var child in original.transform.children)
                CopyOf(child.gameObject, copy.transform);
            return copy;
        }

        // Takes a GameObject out of the scene.
        public static void Destroy(Object obj)
        {
            // Removes the object at once and accepts only a GameObject; Unity destroys at frame
            // end and takes components too.
            var transform = ((GameObject)obj).transform;
            transform.parent = null;
            GameObject.roots.Remove(transform);
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<Transform> roots = new();
        internal readonly List<Component> components = new();

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            roots.Add(transform);
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;

        public void SetActive(bool value) => activeSelf = value;

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        // Finds an active object by its '/'-separated path from a root object.
        public static GameObject Find(string path)
        {
            Transform found = null;
            // A lone name is sought among root objects only; Unity searches the whole scene for
            // it.
            var level = roots;
            foreach (var name in path.Split('/'))
            {
                found = level.FirstOrDefault(t => t.name == name && t.gameObject.activeSelf);
                if (found == null) return null;
                level = found.children;
            }
            return found.gameObject;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }
    }

    public class MonoBehaviour : Component { }

    public class Transform : Component
    {
        private Transform _parent;
        internal readonly List<Transform> children = new();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; }
        public int childCount => children.Count;

        // Rotation and scale aside: the stand-in renders nothing.
        public Vector3 position
        {
            get
            {
                var origin = _parent?.position ?? default;
                return new Vector3(origin.x + localPosition.x, origin.y + localPosition.y, origin.z + localPosition.z);
            }
        }

        public Transform GetChild(int index) => children[index];

        public Transform parent
        {
            get => _parent;
            // Keeps localPosition; Unity's parent setter keeps the world position instead.
            set
            {
                (_parent?.children ?? GameObject.roots).Remove(this);
                _parent = value;
                (value?.children ?? GameObject.roots).Add(this);
            }
        }
    }
}
