/*
 * On Awake, takes this object's skinned mesh renderer and hands it to the shared combiner to merge
 * materials across sub-meshes.
 */
using UnityEngine;

namespace Assets.Plugins.MobaEditor.Scripts.MeshHelper
{
    public class AutoSkinnedMeshCombiner : MonoBehaviour
    {
        private SkinnedMeshRenderer mRenderer;
        void Awake()
        {
            mRenderer = this.GetComponent<SkinnedMeshRenderer>();
            SkinnedMeshCombiner.Shared.CombineMaterialsForSubMeshes(mRenderer);
        }
    }
}
