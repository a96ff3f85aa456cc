using UnityEngine;

namespace Plugins.MobaEditor.Scripts.Tools
{
    /// <summary>
    /// Runs in the editor as well, and Camera.main is null when no camera is tagged MainCamera.
    /// </summary>
    [ExecuteInEditMode]
    public class LookAtCamera:MonoBehaviour
    {
        void Update()
        {
            var cam = Camera.main;
            this.transform.rotation = cam.transform.rotation;
        }
    }
}
