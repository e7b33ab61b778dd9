/*
 * Behaviour-tree action that keeps an NPC trailing the player until a Yarn dialogue command ends
 * the follow or the NPC reaches a gather area. OnStart registers the unfollow_player command on
 * the dialogue runner and subscribes to TriggerDetection.EnteredGatherArea. Each OnUpdate repaths
 * the agent to the player and turns it to face them when close.
 */
using System;
using TheKiwiCoder;
using UnityEngine;
using Yarn.Unity;

[System.Serializable]
public class Follow : ActionNode
{

    private bool followPlayer;
    private bool enteredGatherArea;
    private DialogueRunner dsYarn;
    private InMemoryVariableStorage variableStorage;
    GameObject player;
    Transform target;
    public float distanceThreshold;

    protected override void OnStart()
    {
        // The runner is found by its tag. When a Yarn script runs unfollow_player, followPlayer
        // becomes false and the next OnUpdate returns Failure.
        dsYarn = GameObject.FindGameObjectWithTag("Dialogue Runner").GetComponent<DialogueRunner>();
        dsYarn.AddCommandHandler("unfollow_player", UnFollowPlayer);

        followPlayer = true;
        enteredGatherArea = false;

        player = GameObject.Find("PlayerComponents");
        TriggerDetection.EnteredGatherArea += EnteredGatherArea;
    }

    protected override void OnStop()
    {
        TriggerDetection.EnteredGatherArea -= EnteredGatherArea;
        // Setting the destination to the body's own position leaves the agent with nowhere to go
        // after the node ends.
        context.ai.destination = context.gameObject.transform.GetChild(0).gameObject.transform.position;
    }

    protected override State OnUpdate()
    {
        target = player.transform.GetChild(0).gameObject.transform;
        context.ai.maxSpeed = 2f;
        // Taken before the destination is updated below, so it measures against last frame's
        // target, where the player was one update ago.
        float distanceToDestination = Vector3.Distance(context.ai.destination, context.gameObject.transform.GetChild(0).gameObject.transform.position);

        // Checked ahead of followPlayer, so reaching a gather area gives Success even if unfollow
        // was also requested.
        if (enteredGatherArea)
        {
            return State.Success;
        }

        if (!followPlayer)
        {
            return State.Failure;
        }

        if (target != null && context.ai != null)
        {
            Debug.Log("Following Player");
            context.ai.isStopped = false;
            context.ai.destination = target.position;
            context.ai.SearchPath();

        }


        // Inside distanceThreshold the agent is stopped. On the next frame the block above starts it
        // again, so it toggles while close.
        if (distanceToDestination < distanceThreshold)
        {
            context.ai.isStopped = true;
            rotateTowards(target.position);
            Debug.Log("Not Following Player");
        }


        return State.Running;
    }

    void FollowPlayerPhaseTwo()
    {
        followPlayer = false;
    }

    private void rotateTowards(Vector3 to)
    {
        float angularSpeed = 2.25f;


        var relpos = context.ai.position;
        var relrot = context.ai.rotation;

        to = new Vector3(to.x, 0.0f, to.z);

        relpos.y = 0.0f;
        relrot.x = 0.0f;
        relrot.z = 0.0f;

        var targetRotation = Quaternion.LookRotation((to - relpos).normalized);
        context.ai.rotation = Quaternion.Slerp(relrot, targetRotation, Time.deltaTime * angularSpeed);

        relpos.y = 0.0f;
        relrot.x = 0.0f;
        relrot.z = 0.0f;

    }

    void UnFollowPlayer()
    {
        followPlayer = false;
    }

    void EnteredGatherArea(GameObject gameObject)
    {
        Debug.Log("I should Gather");
        // Every gather-area event is logged, but only one naming this NPC sets the flag; later
        // ones change nothing.
        if (gameObject == context.gameObject && enteredGatherArea == false)
        {
            enteredGatherArea = true;
        }
    }

}
