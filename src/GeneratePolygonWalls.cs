/*
 * Builds thin walls between consecutive children of this object, run by hand from the component's
 * context menu. Each child except the last is turned to face the next child and given a
 * BoxCollider and a carving NavMeshObstacle sized to span the gap. The last child only marks the
 * final end point, so any collider or obstacle on it is removed. Child order sets the wall path,
 * and the path is open: the last child is not joined back to the first.
 */
using UnityEngine;
using UnityEngine.AI;

[AddComponentMenu("MobaEditor/GeneratePolygonWalls")]
public class GeneratePolygonWalls : MonoBehaviour
{
    [ContextMenu("Generate")]
    public void Generate()
    {
        var wallCount = gameObject.transform.childCount;
        for (var i = 0; i < wallCount - 1; i++)
        {
            var wallTarget = gameObject.transform.GetChild(i);
            var nextTarget = gameObject.transform.GetChild((i + 1));

            var wallStert = wallTarget.position;
            var wallEnd = nextTarget.position;
            // Facing the next child makes local +Z run along the wall, which is why the size and
            // center below put the length on Z.
            wallTarget.forward = wallEnd - wallStert;
            var boxCollider = wallTarget.gameObject.GetComponent<BoxCollider>();
            if (boxCollider == null)
            {
                boxCollider = wallTarget.gameObject.AddComponent<BoxCollider>();
            }
            // Example: children at (0,0,0) and (3,0,4) give length 5, so the box runs 5 units
            // forward from the child, 5 high from its origin, and 0.001 thick with one face at
            // local x 0.
            var length = (wallStert - wallEnd).magnitude;
            boxCollider.size = new Vector3(0.001f, 5, length);
            boxCollider.center = new Vector3(-0.0005f, 2.5f, length / 2);

            var navmeshObs = wallTarget.gameObject.GetComponent<NavMeshObstacle>();
            if (navmeshObs == null)
            {
                navmeshObs = wallTarget.gameObject.AddComponent<NavMeshObstacle>();
            }
            navmeshObs.size = new Vector3(0.001f, 5, length);
            navmeshObs.center = new Vector3(-0.0005f, 2.5f, length / 2);
            navmeshObs.carving = true;
        }

        // With fewer than two children no child is a wall end, so the cleanup is skipped.
        if (wallCount > 1)
        {
            var lastTarget = gameObject.transform.GetChild(wallCount - 1);
            var boxCollider = lastTarget.gameObject.GetComponent<BoxCollider>();
            if (boxCollider != null)
            {
                DestroyImmediate(boxCollider);
            }
            var navmeshObs = lastTarget.gameObject.GetComponent<NavMeshObstacle>();
            if (navmeshObs != null)
            {
                DestroyImmediate(navmeshObs);
            }
        }
    }
}
