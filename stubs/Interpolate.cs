// Stand-in for Interpolate, the spline helper from outside the project that WeaponTrail calls: a
// uniform Catmull-Rom curve through the given nodes. Not the helper's code.
using System.Collections.Generic;
using UnityEngine;

public static class Interpolate
{
    /// <summary>
    /// The curve through the nodes: the first node, then slices + 1 points per segment at even
    /// steps, the last on the segment's end node. Open curves take their end tangents from the end
    /// nodes (the end node stands in for the missing neighbour); a loop closes back to the first node.
    /// </summary>
    public static IEnumerable<Vector3> NewCatmullRom(Vector3[] nodes, int slices, bool loop)
    {
        int n = nodes.Length;
        if (n == 0) yield break;
        yield return nodes[0];
        if (n < 2) yield break;
        int segments = loop ? n : n - 1;
        for (int s = 0; s < segments; s++)
        {
            var p0 = Node(nodes, s - 1, loop);
            var p1 = nodes[s];
            var p2 = Node(nodes, s + 1, loop);
            var p3 = Node(nodes, s + 2, loop);
            for (int i = 1; i <= slices + 1; i++)
                yield return i == slices + 1 ? p2 : CatmullRom(p0, p1, p2, p3, (float)i / (slices + 1));
        }
    }

    static Vector3 Node(Vector3[] nodes, int i, bool loop)
    {
        int n = nodes.Length;
        return loop ? nodes[(i % n + n) % n] : nodes[i < 0 ? 0 : i > n - 1 ? n - 1 : i];
    }

    static Vector3 CatmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
    {
        float t2 = t * t, t3 = t2 * t;
        return 0.5f * (2f * p1 + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (3f * p1 - p0 - 3f * p2 + p3) * t3);
    }
}
