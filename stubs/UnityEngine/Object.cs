// A stand-in for Unity's engine: objects, components and behaviours, with Unity's null rules for
// destroyed objects. The frame loop that drives them is in Engine.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        string objectName = string.Empty;
        internal bool destroyed;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        /// <summary>A destroyed object counts as null and false, as in Unity.</summary>
        public static implicit operator bool(Object o)
        {
            return !ReferenceEquals(o, null) && !o.destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            if (!a || !b)
            {
                return !a && !b;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static Object Instantiate(Object original) { return Engine.Copy(original); }

        public static T Instantiate<T>(T original) where T : Object { return (T)Engine.Copy(original); }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            Object copy = Engine.Copy(original);
            Transform t = copy is GameObject g ? g.transform : ((Component)copy).transform;
            t.position = position;
            t.rotation = rotation;
            return copy;
        }

        /// <summary>Destroyed at the end of the frame, or that many seconds later.</summary>
        public static void Destroy(Object o, float seconds = 0)
        {
            if (o)
            {
                Engine.destroys.Add(new KeyValuePair<Object, float>(o, Time.time + seconds));
            }
        }

        public static void DestroyImmediate(Object o) { Engine.DestroyNow(o); }

        public static void DontDestroyOnLoad(Object o)
        {
            GameObject g = o is GameObject go ? go : ((Component)o).gameObject;
            // This stub marks the root of a child object as kept, while Unity only keeps root
            // objects and only warns for a child.
            g.transform.root.gameObject.kept = true;
        }

        public static T FindObjectOfType<T>() where T : Object { return FindObjectsOfType<T>().FirstOrDefault(); }

        /// <summary>Only objects that are active in the running scene are found.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> found = new List<T>();
            foreach (GameObject g in Engine.Live())
            {
                if (g is T t)
                {
                    found.Add(t);
                }
                found.AddRange(g.components.OfType<T>());
            }
            return found.ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool active = true;
        internal bool kept;
        internal bool prefab;
        /// <summary>
        /// Any string can be set as a tag in this stub, while Unity throws for a tag that is not
        /// defined.
        /// </summary>
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            Attach(new Transform());
            Engine.objects.Add(this);
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy { get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        /// <summary>In the running scene (not a prefab, not destroyed) and active.</summary>
        internal bool Live { get { return !destroyed && !transform.root.gameObject.prefab && activeInHierarchy; } }

        internal void Attach(Component c)
        {
            c.owner = this;
            components.Add(c);
        }

        public void SetActive(bool value)
        {
            active = value;
            if (Live)
            {
                Engine.Wake(this);
            }
        }

        /// <summary>Awake runs at once when the object is active in the scene.</summary>
        public T AddComponent<T>() where T : Component, new() { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type);
            Attach(c);
            if (Live)
            {
                c.Wake();
            }
            return c;
        }

        public T GetComponent<T>() where T : Component
        {
            return components.OfType<T>().FirstOrDefault(c => !c.destroyed);
        }

        /// <summary>Calls the method on every behaviour of the object, enabled or not.</summary>
        public void SendMessage(string method)
        {
            foreach (MonoBehaviour b in components.OfType<MonoBehaviour>().ToList())
            {
                Engine.Send(b, method);
            }
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return Engine.Live().Where(g => g.tag == tag).ToArray();
        }
    }

    public class Component : Object
    {
        internal GameObject owner;
        internal bool awoken;

        public GameObject gameObject { get { return owner; } }
        public Transform transform { get { return owner.transform; } }
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public Animation animation { get { return GetComponent<Animation>(); } }

        public override string name
        {
            get { return owner.name; }
            set { owner.name = value; }
        }

        public string tag
        {
            get { return owner.tag; }
            set { owner.tag = value; }
        }

        public T GetComponent<T>() where T : Component { return owner.GetComponent<T>(); }

        public void SendMessage(string method) { owner.SendMessage(method); }

        internal void Wake()
        {
            if (!awoken)
            {
                awoken = true;
                Engine.Send(this, "Awake");
            }
        }
    }

    public class Transform : Component
    {
        Transform parentTransform;
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform root { get { return parentTransform == null ? this : parentTransform.root; } }

        /// <summary>The child keeps its world place and then follows its parent.</summary>
        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                Vector3 p = position;
                Quaternion r = rotation;
                if (parentTransform != null)
                {
                    parentTransform.children.Remove(this);
                }
                parentTransform = value;
                if (value != null)
                {
                    value.children.Add(this);
                }
                position = p;
                rotation = r;
            }
        }

        public Vector3 position
        {
            // A parent's scale is left out of position here, whereas Unity scales localPosition by
            // the parent's world scale; the parent setter likewise keeps localScale unchanged
            // instead of keeping world scale as Unity does.
            get { return parentTransform == null ? localPosition : parentTransform.position + parentTransform.rotation * localPosition; }
            set { localPosition = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * (value - parentTransform.position); }
        }

        public Quaternion rotation
        {
            get { return parentTransform == null ? localRotation : parentTransform.rotation * localRotation; }
            set { localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 up { get { return rotation * Vector3.up; } }

        public void LookAt(Vector3 point) { rotation = Quaternion.LookRotation(point - position); }

        public void RotateAround(Vector3 point, Vector3 axis, float degrees)
        {
            Quaternion q = Quaternion.AngleAxis(degrees, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field here, so changing it sends no OnEnable or OnDisable as Unity's property
        /// does.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine) { return Engine.Start(this, routine, null); }

        public Coroutine StartCoroutine(string method) { return StartCoroutine(method, null); }

        public Coroutine StartCoroutine(string method, object argument)
        {
            return Engine.Start(this, (IEnumerator)Engine.Send(this, method, argument), method);
        }

        public void StopCoroutine(string method)
        {
            foreach (Coroutine c in Engine.coroutines.Where(c => c.owner == this && c.method == method))
            {
                c.done = true;
            }
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    /// <summary>A running coroutine; yielding it waits until it has ended.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string method;
        internal bool done;
        internal bool endOfFrame;
        internal int resumeFrame = int.MaxValue;
        internal float resumeTime = float.MaxValue;
        internal List<Coroutine> waiting = new List<Coroutine>();

        internal bool Ready { get { return !endOfFrame && (Engine.frameCount >= resumeFrame || Time.time >= resumeTime); } }

        /// <summary>Runs to the next yield and reads what it waits for.</summary>
        internal void Step()
        {
            resumeFrame = int.MaxValue;
            resumeTime = float.MaxValue;
            endOfFrame = false;
            if (done || !owner || !owner.gameObject.Live)
            {
                done = true;
                return;
            }
            bool more;
            try
            {
                more = routine.MoveNext();
            }
            catch (Exception e)
            {
                // The error goes through Debug.Log here, where Unity logs it as an exception; in
                // both cases the coroutine ends.
                Debug.Log("Exception: " + e);
                more = false;
            }
            if (!more)
            {
                done = true;
                foreach (Coroutine c in waiting)
                {
                    c.Step();
                }
                return;
            }
            object current = routine.Current;
            if (current is WaitForSeconds w)
            {
                resumeTime = Time.time + w.seconds;
            }
            else if (current is WaitForEndOfFrame)
            {
                endOfFrame = true;
            }
            else if (current is Coroutine c && !c.done)
            {
                c.waiting.Add(this);
            }
            else
            {
                resumeFrame = Engine.frameCount + 1;
            }
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ContextMenu : Attribute
    {
        /// <summary>
        /// The item text is dropped; Unity keeps it as menuItem.
        /// </summary>
        public ContextMenu(string item) { }
    }
}
