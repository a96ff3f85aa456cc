// Pending declarations of types owned by other helpers, only so that the UI stand-in compiles.
// Deleted when the branches are merged.
namespace UnityEngine
{
    public class Shader : Object { public static Shader Find(string name) { return null; } }
    public class Material : Object { public Material(Shader shader) { } public Material(Material source) { } }
    public class Camera : Behaviour { public Ray ScreenPointToRay(Vector3 position) { return default(Ray); } }
    public struct Ray { public Vector3 origin, direction; }
}
