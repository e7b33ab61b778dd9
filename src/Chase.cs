/*
 * Behaviour-tree action that repaths the NPC's agent toward the player every frame until the
 * player is close enough or out of sight. Sight comes from FieldOfView events filtered to this
 * NPC. The player's position at stop time goes into the static LastKnownPosition, which
 * CheckLastKnownPosition reads later.
 */
using UnityEngine;
using TheKiwiCoder;
using Pathfinding;

[System.Serializable]
public class Chase : ActionNode
{
    GameObject player;
    Transform target;
    private bool playerSighted;
    public float distanceThreshold;

    /// <summary>
    /// Static, so every Chase node shares one value; whichever node stopped last sets it.
    /// </summary>
    public static Vector3 LastKnownPosition;

    Animator npcAnimator;

    protected override void OnStart()
    {
        Debug.Log("ChaseStarted");
        playerSighted = true;
        npcAnimator = context.gameObject.transform.GetChild(0).gameObject.transform.GetChild(0).gameObject.transform.GetComponent<Animator>(); 
        //If the npc is ranged, they can see much farther before they stop chasing
        if (context.gameObject.tag == "AIRanged")
        {
            distanceThreshold = 10f;
        }


        FieldOfView.PlayerFound += PlayerSighted;
        FieldOfView.PlayerLost += PlayerLost;

        player = GameObject.Find("PlayerComponents");
        npcAnimator.CrossFade("Chase Enemy", 0.1f);

        context.ai.maxSpeed = 2f;
    }

    protected override void OnStop()
    {
        // Stores where the player was on the last update, whether the node ended in Success or
        // Failure.
        LastKnownPosition = target.position;
        FieldOfView.PlayerFound -= PlayerSighted;
        FieldOfView.PlayerLost -= PlayerLost;

    }

    //Chase the player while it stays in sight
    protected override State OnUpdate()
    {
        Debug.Log("Chasing");
        Debug.Log("PlayerSighted" + playerSighted.ToString());

        target = player.transform.GetChild(0).gameObject.transform;

        // Measured from the NPC's body (its first child) rather than from the agent position.
        float distanceToDestination = Vector3.Distance(target.position, context.gameObject.transform.GetChild(0).gameObject.transform.position);

        // The path is refreshed before the sight and range checks, so even on Failure the
        // destination is the player's current spot.
        if (target != null && context.ai != null)
        {
            context.ai.isStopped = false;
            context.ai.destination = target.position;
            context.ai.SearchPath();
        }

        //This is to leave the loop if it loses sight of the player
        if (!playerSighted)
        {
            return State.Failure;
        }

        // The agent stays stopped until some node sets isStopped false again, as Attack does when
        // the player leaves its range. With the ranged threshold of 10, a distance of 9.9
        // succeeds.
        if (distanceToDestination < distanceThreshold && playerSighted)
        {
            Debug.Log("She's in range!");
            context.ai.isStopped = true;
            return State.Success;
        }

        //Go towards the player
        return State.Running;
    }

    void PlayerSighted(GameObject gameObject)
    {
        if (gameObject == context.gameObject)
        {
            Debug.Log("Running in Chase can see");
            playerSighted = true;
        }
    }

    void PlayerLost(GameObject gameObject)
    {
        if (gameObject == context.gameObject)
        {
            Debug.Log("Running in Chase cannot see");
            playerSighted = false;
        }
    }

}
