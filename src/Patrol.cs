/*
 * Behaviour-tree action node that keeps the NPC wandering: it sends the agent to random points
 * within patrolRadius, idles five seconds after each arrival, and starts a random bark every
 * twenty seconds. It listens to FieldOfView's static sighting events for its own agent and returns
 * Failure once the player is seen, otherwise Running.
 */
using UnityEngine;
using TheKiwiCoder;
using System.Collections.Generic;

[System.Serializable]
public class Patrol : ActionNode
{
    //Variables associated with the AI getting a position around them
    public float patrolRadius = 10;
    private bool playerSighted;

    /// <summary>
    /// Static, so every Patrol node shares one value, which ReturnToPatrol reads; each node writes
    /// it on its own first start, so it holds the latest starter's point.
    /// </summary>
    public static Vector3 spawnPoint;
    bool spawned = false;

    //Variables regarding random breaks in the AI's patrol
    private bool isPaused = false;
    float pauseTimer = 5;

    //Variables associated with Animation
    private Animator npcAnimator;

    //Variables associated with Barking
    Yarn.Unity.DialogueRunner dsYarnBark;
    public string barkStartNode;
    private List<string> barkList = new List<string>() { "B1", "B2", "B3", "B4", "B5", "B6", "B7", "B8"};
    private float barkTimer = 20f;

    protected override void OnStart()
    {
        // The Animator is taken from the first child of the agent's first child.
        npcAnimator = context.gameObject.transform.GetChild(0).gameObject.transform.GetChild(0).gameObject.transform.GetComponent<Animator>();
        dsYarnBark = GameObject.FindGameObjectWithTag("Bark System").GetComponent<Yarn.Unity.DialogueRunner>();

        if (!spawned)
        {
            spawnPoint = context.gameObject.transform.GetChild(1).gameObject.transform.position;
        }
        spawned = true;

        playerSighted = false;
        FieldOfView.PlayerFound += PlayerSighted;
        FieldOfView.PlayerLost += PlayerLost;

        npcAnimator.CrossFade("Walk Patrol", 0.1f);

        context.ai.maxSpeed = 1;
    }

    protected override void OnStop()
    {
        FieldOfView.PlayerFound -= PlayerSighted;
        FieldOfView.PlayerLost -= PlayerLost;
    }

    protected override State OnUpdate()
    {
        // Arrival stops the agent and starts a pause; the path check below picks the next point in
        // the same frame, but the agent stays stopped until pauseTimer counts down from 5.
        if (context.ai.reachedEndOfPath == true && isPaused == false)
        {
            Debug.Log("Switch To Idle Animation");
            context.ai.isStopped = true;
            isPaused = true;
            npcAnimator.CrossFade("Patrol Idle", 0.1f);
        }
        else if (isPaused == true)
        {
            Debug.Log("Paused Patrol");
            if (pauseTimer <= 0)
            {
                context.ai.isStopped = false;
                isPaused = false;
                pauseTimer = 5;
                npcAnimator.CrossFade("Walk Patrol", 0.1f);

            }
            else if (pauseTimer > 0)
            {
                pauseTimer -= Time.deltaTime;
            }
        }

        // Returning here skips the sighting check and bark countdown for this frame.
        if (context.ai.pathPending == false && (context.ai.reachedEndOfPath == true || context.ai.hasPath == false))
        {
            Debug.Log("Searching for Position");
            context.ai.destination = PickRandomPointWander();
            context.ai.SearchPath();
            return State.Running;
        }

        if (playerSighted)
        {
            Debug.Log("PlayerSighted");
            return State.Failure;
        }

        if (barkTimer <= 0)
        {
            Debug.Log("I am about to bark");
            PatrolBark();
            barkTimer = 20;
        }
        else if (barkTimer > 0)
        {
            Debug.Log("I think I will not bark yet");
            barkTimer -= Time.deltaTime;
        }

        return State.Running;

    }

    /// <summary>
    /// To select a random area to wander to
    /// </summary>
    private Vector3 PickRandomPointWander()
    {
        // Y is zeroed before adding the agent's position, so a sample (0.3, 0.8, -0.4) with radius
        // 10 gives offset (3, 0, -4).
        Vector3 point = Random.insideUnitSphere * patrolRadius;

        point.y = 0;
        point += context.transform.position;

        return point;
    }

    private void PlayerSighted(GameObject gameObject)
    {
        if (gameObject == this.context.gameObject)
        {
            Debug.Log("Running in Patrol can see");
            playerSighted = true;
        }
    }
    private void PlayerLost(GameObject gameObject)
    {
        if (gameObject == this.context.gameObject)
        {
            Debug.Log("Running in Patrol cannot see");
            playerSighted = false;
        }
    }

    private void PatrolBark()
    {
        //Start a random bark dialogue
        Debug.Log("Bark Bark, I am a dog");
        // Integer Random.Range excludes its upper bound, so indices run 0 to 7.
        int randomIndex = UnityEngine.Random.Range(0, barkList.Count);
        barkStartNode = barkList[randomIndex];
        dsYarnBark.StartDialogue(barkStartNode);
    }
}
