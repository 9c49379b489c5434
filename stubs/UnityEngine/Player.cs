// Stand-in for the Unity player: the frame loop, coroutines, scene loading, the clock and input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator body;
        internal int frame;
        internal float wakeAt;
    }

    public class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    public static class Time
    {
        public static float unscaledTime { get; internal set; }
    }

    public enum KeyCode
    {
        Escape
    }

    public static class Input
    {
        internal static HashSet<KeyCode> down = new HashSet<KeyCode>();
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
    }

    public static class Application
    {
        internal static string pending;
        public static string loadedLevelName { get; internal set; }

        /// Loaded at the end of the frame, as in Unity.
        public static void LoadLevel(string name)
        {
            pending = name;
        }
    }

    /// What the host does in place of the Unity player.
    public static class Player
    {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<Object> destroyQueue = new List<Object>();
        static List<Coroutine> waiting = new List<Coroutine>();
        static List<Coroutine> endOfFrame = new List<Coroutine>();
        static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static int frame;

        public static void RegisterScene(string name, Action build)
        {
            scenes[name] = build;
        }

        /// The keys pressed during the next frame.
        public static void PressKey(KeyCode key)
        {
            Input.down.Add(key);
        }

        /// Runs one frame, then moves the clock on by the given seconds.
        public static void RunFrame(float seconds)
        {
            frame++;
            foreach (MonoBehaviour b in Live())
            {
                // Start is sent even to a behaviour whose enabled is false, unlike Unity, which
                // holds Start back until the script is enabled.
                if (!b.started && b && b.gameObject.activeInHierarchy)
                {
                    b.started = true;
                    if (Send(b, "Start") is IEnumerator routine)
                    {
                        b.StartCoroutine(routine);
                    }
                }
            }
            foreach (MonoBehaviour b in Live())
            {
                if (b.started && b && b.gameObject.activeInHierarchy && b.enabled)
                {
                    Send(b, "Update");
                }
            }
            List<Coroutine> due = waiting;
            waiting = new List<Coroutine>();
            foreach (Coroutine co in due)
            {
                // A yielded Coroutine or nested IEnumerator is not waited on here: it counts like
                // null, and the routine resumes the next frame, whereas Unity resumes it only
                // after that routine ends.
                bool ready = co.frame < frame && Time.unscaledTime >= co.wakeAt
                    && !(co.body.Current is CustomYieldInstruction cy && cy.keepWaiting);
                if (ready) Advance(co); else waiting.Add(co);
            }
            due = endOfFrame;
            endOfFrame = new List<Coroutine>();
            due.ForEach(Advance);
            foreach (Object obj in destroyQueue.ToArray())
            {
                DestroyNow(obj);
            }
            destroyQueue.Clear();
            Input.down.Clear();
            if (Application.pending != null)
            {
                string name = Application.pending;
                Application.pending = null;
                foreach (GameObject go in objects.ToArray())
                {
                    if (go.transform.parent == null && !go.kept)
                    {
                        DestroyNow(go);
                    }
                }
                Application.loadedLevelName = name;
                if (scenes.TryGetValue(name, out Action build))
                {
                    build();
                }
            }
            Time.unscaledTime += seconds;
        }

        /// Unity writes the player preferences when the application quits.
        public static void Quit()
        {
            PlayerPrefs.Save();
        }

        static List<MonoBehaviour> Live()
        {
            return objects.SelectMany(go => go.components.OfType<MonoBehaviour>()).ToList();
        }

        internal static void Advance(Coroutine co)
        {
            if (!co.owner || !co.owner.gameObject.activeInHierarchy || !co.body.MoveNext())
            {
                return;
            }
            co.frame = frame;
            co.wakeAt = co.body.Current is WaitForSeconds w ? Time.unscaledTime + w.seconds : 0;
            if (co.body.Current is WaitForEndOfFrame)
            {
                endOfFrame.Add(co);
            }
            else
            {
                waiting.Add(co);
            }
        }

        /// Calls a message (Start, Update, OnEnable, ...) by name, private ones included.
        internal static object Send(Component c, string message)
        {
            if (!(c is Behaviour) || c.destroyed)
            {
                return null;
            }
            for (Type t = c.GetType(); t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null)
                {
                    return m.Invoke(c, null);
                }
            }
            return null;
        }

        static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
            {
                return;
            }
            if (obj is Component c)
            {
                // OnDisable goes to disabled behaviours too, since enabled is not checked, and
                // OnDestroy is sent regardless of past state; Unity sends OnDisable only to
                // enabled behaviours on active objects and OnDestroy only to objects that were
                // once active.
                if (c.gameObject.activeInHierarchy) Send(c, "OnDisable");
                Send(c, "OnDestroy");
                c.destroyed = true;
                c.gameObject.components.Remove(c);
                return;
            }
            GameObject go = (GameObject)obj;
            List<GameObject> tree = go.transform.Tree();
            List<bool> was = tree.ConvertAll(g => g.activeInHierarchy);
            for (int i = 0; i < tree.Count; i++)
            {
                foreach (Component comp in tree[i].components.ToArray())
                {
                    if (was[i]) Send(comp, "OnDisable");
                    Send(comp, "OnDestroy");
                    comp.destroyed = true;
                }
                tree[i].destroyed = true;
                objects.Remove(tree[i]);
            }
            go.transform.parent = null;
        }

        /// Copies the object with its components and children; fields that point into the copied
        /// tree point at the copies.
        internal static GameObject Clone(GameObject original)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy = CloneTree(original, null, map);
            foreach (Object made in map.Values)
            {
                if (made is Component c && !(made is Transform))
                {
                    for (Type t = c.GetType(); t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
                    {
                        foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        {
                            if (f.GetValue(c) is Object target && map.TryGetValue(target, out Object mapped))
                            {
                                f.SetValue(c, mapped);
                            }
                        }
                    }
                }
            }
            foreach (GameObject go in copy.transform.Tree())
            {
                if (go.activeInHierarchy)
                {
                    // OnEnable goes to every behaviour on an active copy, disabled ones included,
                    // while Unity sends it only to enabled behaviours.
                    go.components.ForEach(comp => Send(comp, "OnEnable"));
                }
            }
            return copy;
        }

        static GameObject CloneTree(GameObject original, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject go = new GameObject(original.name);
            go.active = original.active;
            map[original] = go;
            if (original.transform is RectTransform)
            {
                go.components[0] = new RectTransform { gameObject = go };
            }
            Transform tr = go.transform;
            map[original.transform] = tr;
            tr.position = original.transform.position;
            tr.localScale = original.transform.localScale;
            tr.forward = original.transform.forward;
            tr.parent = parent;
            foreach (Component c in original.components.Skip(1))
            {
                Component cc = (Component)c.MemberwiseCopy();
                cc.gameObject = go;
                if (cc is MonoBehaviour mb)
                {
                    mb.started = false;
                }
                go.components.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in original.transform.children)
            {
                CloneTree(child.gameObject, tr, map);
            }
            return go;
        }
    }
}
