/*
 * Draws the near and far rectangles of the attached camera's view as editor gizmos, at distances
 * set on this component rather than the camera's clip planes. AlwaysShow picks which of the two
 * gizmo callbacks draws. The frame therefore shows either always or only while the object is
 * selected, and never twice. Both planes come from getCorners, which returns null when there is no
 * Camera, and then nothing is drawn.
 */
using UnityEngine;
namespace Plugins.MobaEditor.Scripts.Tools
{
    public class CameraView : MonoBehaviour
    {
        public bool AlwaysShow;


        public Color NearPlaneColor = Color.yellow;
        public float NearPlaneDistance = 0.3f;

        public Color FarPlaneColor = Color.red;
        public float FarPlaneDistance = 1.0f;

        private Camera m_thisCamera;

        /// <summary>
        /// Looks up the Camera once and caches it. The value stays null, and is looked up again on
        /// later reads, while the object has no Camera.
        /// </summary>
        public Camera ThisCamera
        {
            get
            {
                if (m_thisCamera == null)
                {
                    m_thisCamera = gameObject.GetComponent<Camera>();
                }
                return m_thisCamera;
            }
        }


        private void OnDrawGizmosSelected()
        {
            if (AlwaysShow)
            {
                return;
            }

            drawNearPlane();

            drawFarPlane();
        }

        private void OnDrawGizmos()
        {
            if (!AlwaysShow)
            {
                return;
            }

            drawNearPlane();

            drawFarPlane();
        }

        private Vector3[] getCorners(float distance)
        {
            if (ThisCamera == null)
            {
                return null;
            }
            Vector3[] corners = new Vector3[4];

            // Half extents come from the vertical field of view. For 60 degrees, aspect 16/9 and
            // distance 1, the half height is tan 30° ≈ 0.577 and the half width ≈ 1.026.
            float halfFOV = (ThisCamera.fieldOfView * 0.5f) * Mathf.Deg2Rad;
            float aspect = ThisCamera.aspect;

            float height = distance * Mathf.Tan(halfFOV);
            float width = height * aspect;



            // Corners are placed in the camera's own axes, so the rectangle turns with the camera.
            // Their order is upper-left, upper-right, lower-left, lower-right.
            Transform trans = ThisCamera.transform;

            // UpperLeft
            corners[0] = trans.position - (trans.right * width);
            corners[0] += trans.up * height;
            corners[0] += trans.forward * distance;

            // UpperRight   
            corners[1] = trans.position + (trans.right * width);
            corners[1] += trans.up * height;
            corners[1] += trans.forward * distance;

            // LowerLeft
            corners[2] = trans.position - (trans.right * width);
            corners[2] -= trans.up * height;
            corners[2] += trans.forward * distance;

            // LowerRight
            corners[3] = trans.position + (trans.right * width);
            corners[3] -= trans.up * height;
            corners[3] += trans.forward * distance;

            return corners;
        }


        private void drawNearPlane()
        {
            Vector3[] corners = getCorners(NearPlaneDistance);

            if (corners == null)
            {
                return;
            }

            Gizmos.color = NearPlaneColor;
            // The edges 0-1, 1-3, 3-2 and 2-0 trace the outline, given the corner order from
            // getCorners.
            Gizmos.DrawLine(corners[0], corners[1]);
            Gizmos.DrawLine(corners[1], corners[3]);
            Gizmos.DrawLine(corners[3], corners[2]);
            Gizmos.DrawLine(corners[2], corners[0]);
        }

        private void drawFarPlane()
        {
            Vector3[] corners = getCorners(FarPlaneDistance);

            if (corners == null)
            {
                return;
            }

            Gizmos.color = FarPlaneColor;
            // Same outline as the near plane, at FarPlaneDistance and in FarPlaneColor.
            Gizmos.DrawLine(corners[0], corners[1]);
            Gizmos.DrawLine(corners[1], corners[3]);
            Gizmos.DrawLine(corners[3], corners[2]);
            Gizmos.DrawLine(corners[2], corners[0]);
        }
    }
}
