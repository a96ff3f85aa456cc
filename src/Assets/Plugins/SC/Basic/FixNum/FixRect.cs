using System;

namespace Assets.Plugins.SC.Basic.FixNum
{
    /// <summary>
    /// A rectangle in fixed-point numbers, kept as raw integers so that configs serialize exactly.
    /// </summary>
    [Serializable]
    public struct FixRect
    {
        public long x;
        public long y;
        public long width;
        public long height;
    }
}
