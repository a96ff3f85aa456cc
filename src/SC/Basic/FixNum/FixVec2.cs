using System;

namespace SC.Basic.FixNum
{
    /// <summary>
    /// A 2D point in fixed-point numbers, kept as raw integers so that configs serialize exactly.
    /// </summary>
    [Serializable]
    public struct FixVec2
    {
        public long x;
        public long y;
    }
}
