/*
 * Recolours a UI mesh with a vertical gradient. A first pass finds the lowest and highest vertex
 * y, and a second sets each vertex colour by its relative height, replacing whatever colour it
 * had.
 */
using UnityEngine;
using UnityEngine.UI;
[AddComponentMenu("UI/Effects/VerticalGradient")]
public class VerticalGradient : BaseMeshEffect
{
    [SerializeField] private Color32 top = Color.white;
    [SerializeField] private Color32 bottom = Color.black;

    public override void ModifyMesh(VertexHelper vh)
    {
        if (!IsActive() || vh.currentVertCount <= 0)
        {
            return;
        }

        int count = vh.currentVertCount;
        float bottomY = float.MaxValue;
        float topY = float.MinValue;
        UIVertex vertex = new UIVertex();
        for (int i = 0; i < count; i++)
        {
            vh.PopulateUIVertex(ref vertex, i);
            float y = vertex.position.y;
            if (y < bottomY)
            {
                bottomY = y;
            }
            if (y > topY)
            {
                topY = y;
            }
        }

        float h = topY - bottomY;
        for (int i = 0; i < count; i++)
        {
            vh.PopulateUIVertex(ref vertex, i);
            // Relative height sets the blend: with bottomY -50 and topY 50, a vertex at y 0 gets t
            // = 0.5, halfway between bottom and top.
            vertex.color = Color32.Lerp(bottom, top, (vertex.position.y - bottomY) / h);
            vh.SetUIVertex(vertex, i);
        }
    }
}
