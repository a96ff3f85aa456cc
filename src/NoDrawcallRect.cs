using UnityEngine;
using UnityEngine.UI;

public class NoDrawcallRect : Graphic
{
    public NoDrawcallRect()
    {
        useLegacyMeshGeneration = false;
    }
    /// <summary>
    /// Emits no vertices, so nothing is drawn, but the rect still receives raycasts.
    /// </summary>
    protected override void OnPopulateMesh(VertexHelper toFill)
    { 
        // This graphic doesn't even draw a single triangle (Does it? :O)
        toFill.Clear();
    }
}
