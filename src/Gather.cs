/*
 * Behaviour-tree action that waits five seconds of game time and then returns Success.
 */
using Pathfinding;
using System;
using TheKiwiCoder;
using UnityEngine;

[System.Serializable]
public class Gather : ActionNode
{
    float gatherTimer;

    protected override void OnStart()
    {
        gatherTimer = 5;
    }

    protected override void OnStop()
    {
        
    }

    protected override State OnUpdate()
    {
        if (gatherTimer > 0)
        {
            Debug.Log("I'm Gathering!");
        }
        else if (gatherTimer <= 0)
        {
            Debug.Log("Gathered!");
            return State.Success;
        }
        // Decremented after the check, so Success comes on the first update after 5 s have passed,
        // about 300 updates at 60 fps.
        gatherTimer -= Time.deltaTime;
        return State.Running;
    }
}
