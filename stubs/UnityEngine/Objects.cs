// Stand-in for the Unity engine's object model: objects, components, transforms and their messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        string _name;
        internal bool destroyed;

        public virtual string name { get { return _name; } set { _name = value; } }

        internal object MemberwiseCopy()
        {
            return MemberwiseClone();
        }

        public static implicit operator bool(Object o)
        {
            return !ReferenceEquals(o, null) && !o.destroyed;
        }

        public static GameObject Instantiate(GameObject original)
        {
            return Player.Clone(original);
        }

        public static void Destroy(Object obj)
        {
            Player.destroyQueue.Add(obj);
        }

        public static void DontDestroyOnLoad(Object obj)
        {
            GameObject go = obj as GameObject ?? ((Component)obj).gameObject;
            Transform root = go.transform;
            while (root.parent != null)
            {
                root = root.parent;
            }
            root.gameObject.kept = true;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject go in Player.objects.ToArray())
            {
                if (go.activeInHierarchy)
                {
                    T found = go.GetComponent<T>();
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }
    }

    public sealed class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool active = true;
        internal bool kept;

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            Attach(new Transform());
            Player.objects.Add(this);
        }

        public Transform transform { get { return (Transform)components[0]; } }

        public bool activeSelf { get { return active; } }

        public bool activeInHierarchy
        {
            get { return active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        /// <summary>
        /// Only whole names are compared here; Unity's GameObject.Find also reads a name containing
        /// '/' as a path down the hierarchy.
        /// </summary>
        public static GameObject Find(string name)
        {
            return Player.objects.FirstOrDefault(go => go.activeInHierarchy && go.name == name);
        }

        public void SetActive(bool value)
        {
            List<GameObject> tree = transform.Tree();
            List<bool> was = tree.ConvertAll(go => go.activeInHierarchy);
            active = value;
            for (int i = 0; i < tree.Count; i++)
            {
                if (tree[i].activeInHierarchy != was[i])
                {
                    foreach (Component c in tree[i].components.ToArray())
                    {
                        Player.Send(c, was[i] ? "OnDisable" : "OnEnable");
                    }
                }
            }
        }

        public T AddComponent<T>() where T : Component, new()
        {
            return (T)AddComponent(typeof(T));
        }

        internal Component AddComponent(Type type)
        {
            // UI components live on a RectTransform, as in Unity.
            if (type.Namespace == "UnityEngine.UI" && !(transform is RectTransform))
            {
                Transform old = transform;
                RectTransform rt = new RectTransform();
                rt.gameObject = this;
                components[0] = rt;
                old.CopyTo(rt);
            }
            Component c = (Component)Activator.CreateInstance(type);
            Attach(c);
            if (activeInHierarchy)
            {
                Player.Send(c, "OnEnable");
            }
            return c;
        }

        void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// This stub searches inactive descendants too; Unity's GetComponentInChildren by default
        /// skips components on inactive objects.
        /// </summary>
        public T GetComponentInChildren<T>()
        {
            foreach (GameObject go in transform.Tree())
            {
                T found = go.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default(T);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Setting enabled only stores the value here; in Unity it also calls OnEnable or OnDisable
        /// on the behaviour.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine co = new Coroutine { owner = this, body = routine };
            Player.Advance(co);
            return co;
        }
    }

    public class Transform : Component
    {
        Transform _parent;
        Vector3 _forward = new Vector3(0, 0, 1);
        internal List<Transform> children = new List<Transform>();

        /// <summary>
        /// position is stored as given and does not depend on the parent here; in Unity it is the
        /// world position, which moves with the parent and is kept when parent is reassigned.
        /// </summary>
        public Vector3 position { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Vector3 forward { get { return _forward; } set { _forward = value.normalized; } }
        public int childCount { get { return children.Count; } }

        public Transform parent
        {
            get { return _parent; }
            set
            {
                if (_parent != null)
                {
                    _parent.children.Remove(this);
                }
                _parent = value;
                if (value != null)
                {
                    value.children.Add(this);
                }
            }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        /// <summary>
        /// Only direct children's names are compared; Unity's Transform.Find, which FindChild
        /// stands for, also takes a path such as a/b.
        /// </summary>
        public Transform FindChild(string name)
        {
            return children.FirstOrDefault(c => c.name == name);
        }

        /// The object of this transform, then its descendants depth-first.
        internal List<GameObject> Tree()
        {
            List<GameObject> list = new List<GameObject> { gameObject };
            foreach (Transform child in children)
            {
                list.AddRange(child.Tree());
            }
            return list;
        }

        internal void CopyTo(Transform other)
        {
            other.position = position;
            other.localScale = localScale;
            other._forward = _forward;
            foreach (Transform child in children.ToArray())
            {
                child.parent = other;
            }
            if (_parent != null)
            {
                _parent.children[_parent.children.IndexOf(this)] = other;
                other._parent = _parent;
                _parent = null;
            }
        }
    }

    public class RectTransform : Transform
    {
    }
}
