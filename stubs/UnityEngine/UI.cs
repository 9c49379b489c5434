// Stand-in for Unity's UI components and events.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    /// <summary>
    /// Its depth is 0 for every drawn graphic here, unlike Unity, where it counts the draw order on
    /// the canvas.
    /// </summary>
    public class Graphic : MonoBehaviour
    {
        /// The draw order on its canvas; -1 while it is not drawn (disabled or inactive).
        public int depth { get { return enabled && gameObject.activeInHierarchy ? 0 : -1; } }
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Text : Graphic
    {
        public string text = string.Empty;
    }

    public class Toggle : MonoBehaviour
    {
        public bool isOn;
    }

    public class InputField : MonoBehaviour
    {
        public string text = string.Empty;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    public class UnityEvent<T0, T1, T2>
    {
        List<UnityAction<T0, T1, T2>> listeners = new List<UnityAction<T0, T1, T2>>();

        public void AddListener(UnityAction<T0, T1, T2> call) { listeners.Add(call); }
        public void RemoveListener(UnityAction<T0, T1, T2> call) { listeners.Remove(call); }

        public void Invoke(T0 arg0, T1 arg1, T2 arg2)
        {
            foreach (UnityAction<T0, T1, T2> call in listeners.ToArray())
            {
                call(arg0, arg1, arg2);
            }
        }
    }
}
