/// <summary>
/// What a SceneTrigger zone stands for; CaveEntrance sets the roof animator's state from it.
/// </summary>
public enum SceneTriggerType
{
    CaveBorderEvent,
    CaveEvent,
}
