namespace CyneTra
{
    /// <summary>
    /// How an EffectBind is placed: once at its target, following a bone, or tracking (not yet
    /// supported by EffectBind.Refesh).
    /// </summary>
    public enum BindType
    {
        none,
        follow,
        track,
    }
}
