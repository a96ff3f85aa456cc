namespace Plugins.MobaEditor.Scripts.Scene
{
    /// <summary>
    /// The player's fall stages, in order; Idle until StartQte is called.
    /// </summary>
    public enum PlayerFallStageType
    {
        Idle,
        BeginFall,
        FirstQte,
        MiddleFall,
        SecondQte,
        EndFall,
        OverHit,
    }

    /// <summary>
    /// The NPC's fall stages, in order; Idle until StartQte is called.
    /// </summary>
    public enum NpcFallStageType
    {
        Idle,
        BeginFall,
        Qte,
    }
}
