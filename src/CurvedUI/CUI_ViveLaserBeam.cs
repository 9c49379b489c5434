using UnityEngine;
using UnityEngine.UI;

namespace CurvedUI {
	public class CUI_ViveLaserBeam : MonoBehaviour
	{
		
		//Reference to the laser beam transform
		[SerializeField]
		private Transform LaserBeamTransform;

		//Reference to the laser beam dot
		[SerializeField]
		private Transform LaserBeamDot;

        protected void Update()
        {
            //This ray is the one used for raycasting
            Ray ray = new Ray(transform.position, transform.forward);

            // Nothing is rescaled unless both references are assigned.
            if (LaserBeamTransform && LaserBeamDot)
            {

                //by default, we set the beam length to be long
                float length = 10000;

                //this ray has cast "long" regardless of user settings
                RaycastHit infinity_hit;
                // Casts at most 10000 units; with no hit the beam stays at 10000. On a CurvedUI
                // surface, only Graphics under the pointer with depth other than -1 shorten it, so
                // pointing at empty canvas still leaves 10000.
                if (Physics.Raycast(ray, out infinity_hit, length))
                {
                    //save the real hit distance
                    length = Vector3.Distance(infinity_hit.point, transform.position);


                    //if the raycast hit a CurvedUI
                    if (infinity_hit.transform.GetComponent<CurvedUIRaycaster>() != null)
                    {
                        //Get the graphics hit by CurvedUI
                       
                        int hits = infinity_hit.transform.GetComponent<CurvedUIRaycaster>().GetObjectsUnderPointer().FindAll(x => (x.GetComponent<Graphic>() != null && x.GetComponent<Graphic>().depth != -1)).Count;

                        //if it did not hit any graphic, the beam stays long; otherwise this is the distance to the CurvedUI surface
                        length = hits == 0 ? 10000 : Vector3.Distance(infinity_hit.point, transform.position);
                    }
                }

                // length here is the hit distance, e.g. 3.2 for a hit 3.2 units away.
                LaserBeamTransform.localScale = CalculationMethods.ModifyZ(LaserBeamTransform.localScale, length);
            }
		}
	}
}
