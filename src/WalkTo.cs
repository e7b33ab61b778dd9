/*
 * The target comes from TriggerDetection: the static placeToGather at start, then any later
 * InGatherArea event. The agent is repathed to that target on every update.
 */
using System;
using Pathfinding;
using TheKiwiCoder;
using UnityEngine;

/// <summary>
/// Walks to the gather point from TriggerDetection and returns Success when that point lies
/// within distanceThreshold.
/// </summary>
[System.Serializable]
public class WalkTo : ActionNode
{
    GameObject gatherPoint;
    Transform target;

    bool arrivedAtGatherPoint;

    public float distanceThreshold;
    protected override void OnStart()
    {
       // The handler is removed in OnStop, so only a running node reacts to gather-area events.
       TriggerDetection.InGatherArea += InGatherArea;
       gatherPoint = TriggerDetection.placeToGather;
       arrivedAtGatherPoint = false;
        
    }

    protected override void OnStop()
    {
        TriggerDetection.InGatherArea -= InGatherArea;
    }

    protected override State OnUpdate()
    {
        Debug.Log("HELLO: " + gatherPoint);
        // With no gather point stored there is nowhere to walk to.
        if (gatherPoint == null)
        {
            return State.Failure;
        }
        target = gatherPoint.transform;
        context.ai.maxSpeed = 2f;
        // Measured from the NPC's body (its first child), not from the agent's own position.
        float distanceToDestination = Vector3.Distance(target.position, context.gameObject.transform.GetChild(0).gameObject.transform.position);

        if (target != null && context.ai != null)
        {
            Debug.Log("Walking to Gather Point");
            context.ai.isStopped = false;
            context.ai.destination = target.position;
            context.ai.SearchPath();

        }


        if (distanceToDestination < distanceThreshold)
        {
            Debug.Log("Gathering Time!");
            return State.Success;

        }

        return State.Running;
    }

    /// <summary>
    /// Takes any gather area the event reports, with no check against this NPC, and replaces the
    /// one read at start.
    /// </summary>
    void InGatherArea(GameObject gatherArea)
    {
        Debug.Log("This specific point");
        gatherPoint = gatherArea;
        
    }
}
