// Stand-in for Unity's UnityEngine: one scene, the list of the GameObjects that exist, with only the members that the mod and the host stand-in use. No renderer, physics or networking.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        public static GameObject Instantiate(GameObject original)
        {
            GameObject copy = new GameObject(original.name + "(Clone)");
            copy.transform.position = original.transform.position;
            // Only the root's components are copied, each shallowly with MemberwiseClone, and
            // child objects are not, unlike Unity, which clones the whole hierarchy.
            foreach (Component component in original.components.Where(c => !(c is Transform)))
            {
                Component clone = (Component)component.MemberwiseClone();
                clone.gameObject = copy;
                copy.components.Add(clone);
            }
            copy.SetActive(original.activeSelf);
            return copy;
        }

        // As in Unity, a destroyed GameObject leaves the scene and its components can no longer be used.
        public static void Destroy(GameObject original)
        {
            // Removal here is immediate, whereas Unity destroys the object at the end of the
            // current frame.
            GameObject.scene.Remove(original);
            original.transform = null;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return GameObject.scene.Where(o => o.activeSelf).Select(o => o.GetComponent<T>()).FirstOrDefault(c => c != null);
        }
    }

    public class GameObject : Object
    {
        internal static List<GameObject> scene = new List<GameObject>();
        internal List<Component> components = new List<Component>();
        public Transform transform;
        public bool activeSelf = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            scene.Add(this);
        }

        public bool active
        {
            get { return activeSelf; }
            set { SetActive(value); }
        }

        public static GameObject Find(string name)
        {
            return scene.FirstOrDefault(o => o.activeSelf && o.name == name);
        }

        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public void BroadcastMessage(string methodName)
        {
            // Only this object's own components are called, unlike Unity, which also calls the
            // components of its children.
            foreach (Component component in gameObject.components.ToList())
            {
                component.GetType().GetMethod(methodName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)?.Invoke(component, null);
            }
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Transform : Component
    {
        public Vector3 position;
        Transform parent;
        List<Transform> children = new List<Transform>();

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public void SetParent(Transform parent)
        {
            this.parent?.children.Remove(this);
            this.parent = parent;
            parent?.children.Add(this);
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public override string ToString()
        {
            return FormattableString.Invariant($"({x}, {y}, {z})");
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public override string ToString()
        {
            return FormattableString.Invariant($"RGBA({r}, {g}, {b}, {a})");
        }
    }

    public enum CursorLockMode
    {
        None,
        Locked
    }

    public static class Cursor
    {
        public static CursorLockMode lockState;
        public static bool visible = true;
    }

    public static class Input
    {
        // The keys and mouse buttons ("mouse 0") that the host presses in the current frame.
        public static HashSet<string> pressedThisFrame = new HashSet<string>();

        public static bool GetMouseButtonDown(int button)
        {
            return GetKeyDown("mouse " + button);
        }

        public static bool GetKeyDown(string name)
        {
            return pressedThisFrame.Contains(name);
        }
    }

    public static class Application
    {
        public static event Action quitting;

        public static void Quit()
        {
            // Only the quitting event fires here and the program keeps running, whereas a Unity
            // player shuts down.
            quitting?.Invoke();
        }
    }
}
