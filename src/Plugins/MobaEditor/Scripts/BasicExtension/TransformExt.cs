/*
 * Recursive helpers over a Transform hierarchy. They provide a depth-first search by name, a
 * pre-order walk that runs an action on a node and then on all its descendants, and destruction of
 * all direct children.
 */
using System;
using UnityEngine;

namespace Plugins.MobaEditor.Scripts.BasicExtension
{
    public static class TransformExt
    {
        /// <summary>
        /// Recursive Find Child By Name
        /// </summary>
        public static Transform FindChildByName(this Transform root, string name)
        {
            if (root == null)
            {
                return null;
            }

            // The root itself is checked before its children, so a matching root is returned;
            // otherwise the first match in depth-first child order wins.
            if (root.name == name)
            {
                return root;
            }

            foreach (Transform child in root)
            {
                var trans = FindChildByName(child, name);

                if (trans != null)
                {
                    return trans;
                }
            }

            return null;
        }

        public static void TraverseAllTransform(Transform root, Action<Transform> executeAction)
        {
            // A null root or a null action makes the walk a no-op.
            if (root == null || executeAction == null)
            {
                return;
            }

            executeAction?.Invoke(root);

            foreach(Transform child in root)
            {
                TraverseAllTransform(child, executeAction);
            }
        }

        public static void ExecuteActionForAllTransform(this Transform root, Action<Transform> executeAction)
        {
            TraverseAllTransform(root, executeAction);
        }

        public static void DestroyAllChild(this Transform root)
        {
            if (root == null)
            {
                return;
            }

            // Object.Destroy takes effect later in the frame, so the children remain in the
            // hierarchy during this loop and until then.
            foreach(Transform child in root)
            {
                UnityEngine.Object.Destroy(child.gameObject);
            }
        }
    }
}
