// Stand-in for the CurvedUI curved-canvas package.
using System.Collections.Generic;
using UnityEngine;

namespace CurvedUI
{
    /// Sits on a curved canvas; every active child of the canvas counts as under the pointer.
    public class CurvedUIRaycaster : MonoBehaviour
    {
        public List<GameObject> GetObjectsUnderPointer()
        {
            List<GameObject> found = new List<GameObject>();
            for (int i = 0; i < transform.childCount; i++)
            {
                if (transform.GetChild(i).gameObject.activeInHierarchy)
                {
                    found.Add(transform.GetChild(i).gameObject);
                }
            }
            return found;
        }
    }

    public static class CalculationMethods
    {
        public static Vector3 ModifyZ(Vector3 v, float z)
        {
            return new Vector3(v.x, v.y, z);
        }
    }
}
