/*
 * Draws a one-unit red line in the Scene view from the object's position along its forward axis,
 * showing which way it faces.
 */
using UnityEngine;

namespace Assets.Plugins.MobaEditor.Scripts.GizmosHelper
{
    class ForwardIndicator : MonoBehaviour
    {
        private void Update()
        {

        }

        private void OnDrawGizmos()
        {
            Gizmos.color = Color.red;
            Gizmos.DrawLine(transform.position, transform.position + transform.forward);
        }
    }
}
