// Stand-in for Unity's canvas types (Canvas, CanvasGroup, RectTransformUtility, UIVertex,
// UISystemProfilerApi), written for the scripts under src/. Not the engine's code: a canvas draws
// nothing; the screen-to-rect mapping computes for real.
namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        /// <summary>The camera a screen-space-camera or world-space canvas is seen through; null for an overlay canvas.</summary>
        public Camera worldCamera { get; set; }
    }

    /// <summary>Records what the scripts set; a change tells the UI components at and below it (OnCanvasGroupChanged).</summary>
    public sealed class CanvasGroup : Behaviour
    {
        bool m_Interactable = true, m_BlocksRaycasts = true;
        float m_Alpha = 1f;

        public bool interactable { get { return m_Interactable; } set { if (m_Interactable != value) { m_Interactable = value; Changed(); } } }
        public bool blocksRaycasts { get { return m_BlocksRaycasts; } set { if (m_BlocksRaycasts != value) { m_BlocksRaycasts = value; Changed(); } } }
        public float alpha { get { return m_Alpha; } set { if (m_Alpha != value) { m_Alpha = value; Changed(); } } }

        void Changed()
        {
            if (!gameObject.activeInHierarchy) return;
            foreach (var b in GetComponentsInChildren<EventSystems.UIBehaviour>())
                if (b.isActiveAndEnabled) EngineLoop.Send(b, "OnCanvasGroupChanged");
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// The point of the rect's plane under a screen point, in the rect's local space. With no
        /// camera (an overlay canvas) the screen point is a canvas point, looked at straight along z;
        /// with a camera, the camera's ray through the point is met with the rect's plane.
        /// False when the ray misses the plane.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Vector3 origin, direction;
            if (cam == null)
            {
                origin = new Vector3(screenPoint.x, screenPoint.y, 0f);
                direction = Vector3.forward;
            }
            else
            {
                var ray = cam.ScreenPointToRay(screenPoint);
                origin = ray.origin;
                direction = ray.direction;
            }
            var normal = rect.rotation * Vector3.back;
            float along = Vector3.Dot(direction, normal);
            if (Mathf.Abs(along) < 1e-6f) return false;
            float t = Vector3.Dot(rect.position - origin, normal) / along;
            if (cam != null && t < 0f) return false;
            localPoint = rect.InverseTransformPoint(origin + direction * t);
            return true;
        }
    }

    /// <summary>One vertex of a UI mesh.</summary>
    public struct UIVertex
    {
        public Vector3 position;
        public Vector3 normal;
        public Vector4 tangent;
        public Color32 color;
        public Vector2 uv0;
        public Vector2 uv1;

        public static UIVertex simpleVert => new UIVertex
        {
            position = Vector3.zero,
            normal = Vector3.back,
            tangent = new Vector4(1f, 0f, 0f, -1f),
            color = new Color32(255, 255, 255, 255),
            uv0 = Vector2.zero,
            uv1 = Vector2.zero,
        };
    }

    public static class UISystemProfilerApi
    {
        /// <summary>A named marker in Unity's UI profiler; does nothing here.</summary>
        public static void AddMarker(string name, Object obj) { }
    }
}
