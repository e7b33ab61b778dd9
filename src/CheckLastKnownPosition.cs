/*
 * Behaviour-tree action that walks the NPC to the player position Chase last stored. It returns
 * Success on arrival, or Failure once FieldOfView reports that this NPC sees the player again.
 */
using Pathfinding;
using System;
using TheKiwiCoder;
using UnityEngine;

[System.Serializable]
public class CheckLastKnownPosition : ActionNode
{

    public Vector3 searchPoint;
    bool playerSighted;
    public float distanceThreshold;

    Animator npcAnimator;


    protected override void OnStart()
    {
        npcAnimator = context.gameObject.transform.GetChild(0).gameObject.transform.GetChild(0).gameObject.transform.GetComponent<Animator>();
        // Starts unsighted, unlike Chase, so only a new PlayerFound event for this NPC can cut the
        // search short.
        playerSighted = false;
        FieldOfView.PlayerFound += PlayerSighted;
        FieldOfView.PlayerLost += PlayerLost;
        // Read once here; if no Chase node has stopped yet, this is the default zero vector. The
        // path is also requested only once, not every frame.
        searchPoint = Chase.LastKnownPosition;
        context.ai.destination = searchPoint;
        context.ai.SearchPath();

        npcAnimator.CrossFade("CheckLastKnownPosition", 0.1f);

        context.ai.maxSpeed = 2f;

        
    }

    protected override void OnStop()
    {
        FieldOfView.PlayerFound -= PlayerSighted;
        FieldOfView.PlayerLost -= PlayerLost;
    }

    //move the AI to the last known position of the player
    protected override State OnUpdate()
    {
        Debug.Log("CheckLastKnownPosition");
        float distanceToDestination = Vector3.Distance(context.ai.position, searchPoint);

        //This is to leave the loop if it sees the player again mid-move
        if (playerSighted)
        {
            // The sight check comes before the arrival check, so seeing the player wins even when
            // the agent is already within distanceThreshold.
            return State.Failure;
        }
        // Uses <=, so with a threshold of 1.5 a distance of exactly 1.5 already succeeds, and with
        // 0 only an exact arrival counts.
        if (distanceToDestination <= distanceThreshold)
        {
            Debug.Log("Arrived at search point");
            return State.Success;
        }
        

        return State.Running;
    }

    void PlayerSighted(GameObject gameObject)
    {
        if (gameObject == context.gameObject)
        {
            Debug.Log("Running in CheckLastKnownPosition can see");
            playerSighted = true;
        }
    }

    void PlayerLost(GameObject gameObject)
    {
        if (gameObject == context.gameObject)
        {
            Debug.Log("Running in CheckLastKnownPosition cannot see");
            playerSighted = false;
        }
    }
}
