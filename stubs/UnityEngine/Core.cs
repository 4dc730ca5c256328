// Stand-in for the Unity engine's core: objects, components, transforms, time and coroutines, with
// the members the mod calls and the few its hosts need. It renders nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        int id = ++nextId;
        string objectName = "";

        public virtual string name { get => objectName; set => objectName = value; }

        public int GetInstanceID() => id;

        internal Object Clone()
        {
            Object copy = (Object)MemberwiseClone();
            copy.id = ++nextId;
            return copy;
        }

        /// <summary>Copies the component's GameObject, its components and children, under parent, and
        /// returns the copy's matching component.</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Component
        {
            GameObject source = original.gameObject;
            // Unlike Unity, the copied components get no Awake call and keep the original's
            // references, since their fields are copied member by member.
            return (T)source.Copy(parent).components[source.components.IndexOf(original)];
        }

        /// <summary>Calls OnDestroy on the object's components and children, and detaches it.</summary>
        public static void Destroy(GameObject obj)
        {
            // Unity defers destruction to the end of the frame and then compares a destroyed
            // object equal to null; this stub calls OnDestroy at once and only detaches the
            // object, which stays usable.
            foreach (Transform child in obj.transform.children.ToArray()) Destroy(child.gameObject);
            foreach (Component c in obj.components) c.Send("OnDestroy");
            obj.transform.SetParent(null);
        }
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();

        public GameObject(string name = "GameObject", params Type[] types)
        {
            this.name = name;
            Attach(Array.IndexOf(types, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform());
            foreach (Type t in types)
                if (t != typeof(RectTransform)) AddComponent(t);
        }

        public Transform transform => (Transform)components[0];
        public bool activeSelf { get; private set; } = true;

        public void SetActive(bool value) => activeSelf = value;

        /// <summary>Adds the component and calls its Awake, as the engine does.</summary>
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type);
            Attach(c);
            // Unity also calls OnEnable and later Start; this stub sends only Awake.
            c.Send("Awake");
            return c;
        }

        void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (c is T found) return found;
            return default;
        }

        internal void Collect<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeSelf) return;
            foreach (Component c in components)
                if (c is T t) found.Add(t);
            foreach (Transform child in transform.children) child.gameObject.Collect(found, includeInactive);
        }

        internal GameObject Copy(Transform parent)
        {
            GameObject copy = (GameObject)Clone();
            copy.components = new List<Component>();
            foreach (Component c in components) copy.Attach((Component)c.Clone());
            copy.transform.children = new List<Transform>();
            copy.transform.parentTransform = null;
            copy.transform.SetParent(parent);
            foreach (Transform child in transform.children) child.gameObject.Copy(copy.transform);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        public T GetComponentInChildren<T>()
        {
            T[] found = GetComponentsInChildren<T>(false);
            return found.Length > 0 ? found[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            gameObject.Collect(found, includeInactive);
            return found.ToArray();
        }

        internal void Send(string message)
        {
            for (Type t = GetType(); t != null; t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) { m.Invoke(this, null); return; }
            }
        }
    }

    public class Transform : Component
    {
        internal List<Transform> children = new List<Transform>();
        internal Transform parentTransform;

        /// <summary>
        /// Unlike Unity's world position, this value ignores the parent: moving a parent does not
        /// move its children.
        /// </summary>
        public Vector3 position { get; set; }
        public Transform parent => parentTransform;
        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform newParent)
        {
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
        }

        public void SetAsLastSibling()
        {
            if (parentTransform == null) return;
            parentTransform.children.Remove(this);
            parentTransform.children.Add(this);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; }
        public Vector2 anchorMax { get; set; }
        public Vector2 pivot { get; set; }
        public Vector2 sizeDelta { get; set; }
        public Vector2 anchoredPosition { get; set; }
    }

    public class MonoBehaviour : Component
    {
        /// <summary>
        /// Unlike Unity, routines live in one static list, so destroying or deactivating their
        /// object does not stop them.
        /// </summary>
        static readonly List<(IEnumerator routine, float due)> waiting = new List<(IEnumerator, float)>();

        /// <summary>Runs the routine to its first yield; Time.Advance resumes it when it is due.</summary>
        public void StartCoroutine(IEnumerator routine) => Step(routine);

        static void Step(IEnumerator routine)
        {
            if (!routine.MoveNext()) return;
            float wait = routine.Current is WaitForSeconds w ? w.seconds : 0f;
            waiting.Add((routine, Time.time + wait));
        }

        internal static void ResumeDue()
        {
            var due = waiting.FindAll(w => w.due <= Time.time);
            waiting.RemoveAll(w => w.due <= Time.time);
            foreach (var w in due) Step(w.routine);
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public static class Time
    {
        public static float time { get; private set; }

        /// <summary>The host's frame: time passes and every coroutine that is due resumes.</summary>
        public static void Advance(float seconds)
        {
            time += seconds;
            MonoBehaviour.ResumeDue();
        }
    }
}
