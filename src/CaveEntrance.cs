/*
 * Switches cave visuals when the player enters or leaves a scene trigger. On entry it shows the
 * cave-edge rocks, hides the surrounding cliff rocks and turns on the cave light; on leaving it
 * undoes each of these. The roof Animator's state integer is set from the inherited triggerType: a
 * border event sets 1 on entry and 2 on leaving, and a cave event sets 3 and 4. Any other trigger
 * type leaves the roof alone.
 */
using System;
using UnityEngine;

public class CaveEntrance : SceneTrigger
{
    public GameObject CaveRoof; //屋顶

    public Renderer CaveRocks; //洞边上的石头

    public Renderer[] CliffRocks; // 环境石头

    public GameObject CaveLight; //洞内光源

    /// <summary>
    /// Cached in OnEnable. It stays null when there is no roof or the roof has no Animator, and
    /// then the roof state calls are skipped.
    /// </summary>
    private Animator roofAnimator;

    private void OnEnable()
    {
        if (CaveRoof != null)
        {
            roofAnimator = CaveRoof.GetComponent<Animator>();
        }
    }

    protected override void OnEnterTrigger(Action<SceneTriggerType> enterAction)
    {
        if (CaveRocks != null)
        {
            CaveRocks.enabled = true;
        }

        if (CaveRoof != null)
        {
            if (triggerType == SceneTriggerType.CaveBorderEvent)
            {
                if (roofAnimator != null)
                {
                    roofAnimator.SetInteger("state", 1);
                }
            }
            else if (triggerType == SceneTriggerType.CaveEvent)
            {
                if (roofAnimator != null)
                {
                    roofAnimator.SetInteger("state", 3);
                }
            }
        }

        // Null slots in CliffRocks are skipped; the array itself must be set, or the loop throws.
        for (int i = 0; i < CliffRocks.Length; ++i)
        {
            Renderer rock = CliffRocks[i];
            if (rock != null)
            {
                rock.enabled = false;
            }
        }

        CaveLight?.SetActive(true);
    }

    protected override void OnLeaveTrigger(Action<SceneTriggerType> leaveAction)
    {
        if (CaveRocks != null)
        {
            CaveRocks.enabled = false;
        }

        if (CaveRoof != null)
        {
            if (triggerType == SceneTriggerType.CaveBorderEvent)
            {
                if (roofAnimator != null)
                {
                    roofAnimator.SetInteger("state", 2);
                }
            }
            else if (triggerType == SceneTriggerType.CaveEvent)
            {
                if (roofAnimator != null)
                {
                    roofAnimator.SetInteger("state", 4);
                }
            }
        }

        // Re-enables each cliff rock hidden on entry.
        for (int i = 0; i < CliffRocks.Length; ++i)
        {
            Renderer rock = CliffRocks[i];
            if (rock != null)
            {
                rock.enabled = true;
            }
        }

        CaveLight?.SetActive(false);
    }
}
