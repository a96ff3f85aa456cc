/*
 * Declares a MonoBehaviour component that has no members of its own.
 */
using UnityEngine;

namespace Plugins.MobaEditor.Scripts.BasicExtension
{
    public class GameObjectExt : MonoBehaviour
    {
   
    }

}
