using UnityEngine;

namespace Plugins.MobaEditor.Scripts.Tools
{
    /// <summary>
    /// Runs in the editor as well, and Camera.main is null when no camera is tagged MainCamera;
    /// then the object keeps its rotation.
    /// </summary>
    [ExecuteInEditMode]
    public class LookAtCamera:MonoBehaviour
    {
        void Update()
        {
            var cam = Camera.main;
            if (cam == null) return;
            this.transform.rotation = cam.transform.rotation;
        }
    }
}
