// Stand-in for Unity's physics, navigation and scene management parts (Collider, BoxCollider,
// UnityEngine.AI.NavMeshObstacle, UnityEngine.SceneManagement), written for the scripts under src/.
// Not the engine's code: nothing is simulated; each keeps what the scripts set.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
        public Vector3 center { get; set; }
    }
}

namespace UnityEngine.AI
{
    public class NavMeshObstacle : Behaviour
    {
        public Vector3 size { get; set; } = Vector3.one;
        public Vector3 center { get; set; }
        public bool carving { get; set; }
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>The scripts only import this namespace; nothing in it is called.</summary>
    public static class SceneManager
    {
    }
}
