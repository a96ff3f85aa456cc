/*
 * Tracks whether something is inside a scene trigger and reports each entry or exit only once per
 * transition, passing the trigger's type to the caller's callback. Subclasses can hook each
 * transition through OnEnterTrigger and OnLeaveTrigger.
 */
using System;
using UnityEngine;

public class SceneTrigger : MonoBehaviour
{

    public SceneTriggerType triggerType;
    public bool InTrigger { get; private set; }

    [field: HideInInspector]
    public Collider TriggerCollider { get; private set; }

    // Use this for initialization
    private void Start()
    {
        // Keeps an already-assigned collider and otherwise takes the Collider on this GameObject.
        if (null == TriggerCollider)
        {
            TriggerCollider = gameObject.GetComponent<Collider>();
        }
    }


    protected virtual void OnEnterTrigger(Action<SceneTriggerType> enterAction)
    {
    }

    protected virtual void OnLeaveTrigger(Action<SceneTriggerType> leaveAction)
    {
    }


    /// <summary>
    /// Repeated calls are ignored until LeaveTrigger runs. The subclass hook runs before the
    /// callback, and a null callback is allowed.
    /// </summary>
    public void EnterTrigger(Action<SceneTriggerType> enterAction)
    {
        if (InTrigger == false)
        {
            InTrigger = true;
            OnEnterTrigger(enterAction);
            enterAction?.Invoke(triggerType);
        }
    }

    public void LeaveTrigger(Action<SceneTriggerType> leaveAction)
    {
        if (InTrigger)
        {
            InTrigger = false;
            OnLeaveTrigger(leaveAction);
            leaveAction?.Invoke(triggerType);
        }
    }
}
