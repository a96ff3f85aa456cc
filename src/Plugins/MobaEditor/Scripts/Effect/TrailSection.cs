using UnityEngine;

namespace Plugins.MobaEditor.Scripts.Effect
{
    /// <summary>
    /// One recorded section of a weapon trail: the begin and end points and when it was made.
    /// </summary>
    public class TrailSection
    {
        public Vector3 BeginPoint;
        public Vector3 EndPoint;
        public float CreateTime;
    }
}
