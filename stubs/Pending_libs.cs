// Pending declarations for the libs helper (types owned by other helpers); deleted on merge.
namespace UnityEngine
{
    public class Camera : Behaviour { }
    public class Texture2D : Object { }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour { public Color color { get; set; } }
    public class Image : Graphic { }
}
