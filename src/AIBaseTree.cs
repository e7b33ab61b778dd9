using Yarn.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;
using UnityEngine.AI;
using Cinemachine;

/// <summary>
/// Guard brain. It builds a behaviour tree in Start and ticks it once per frame in Update. Every
/// leaf method returns a Node.Status that the tree uses to pick the next branch.
/// </summary>
public class AIBaseTree : MonoBehaviour
{
    //The AI's tree using the behaviour tree library
    BehaviourTree tree;

    //The values for the world radius the AI will patrol. 
    public float patrolRadius = 20f;

    //The values for the world radius the AI will search randomly for their target in.
    public float searchRadius = 20f;

    //Ridgidbodies
    private Rigidbody npcRB;

    /// <summary>
    /// First child of this object, the visible body. It is turned toward the player during attacks.
    /// </summary>
    private GameObject npcBody;

    //Animator

    private Animator npcAnimator;

    //Navigation agent
    private NavMeshAgent agent;
    
    //Enums for tree actions
    public enum ActionState
    {
        IDLE,
        WORKING
    };

    //The current action state we are in. Default is Idle. 
    ActionState state = ActionState.IDLE;

    //Node.Status Present Value
    Node.Status treeStatus = Node.Status.RUNNING;
    
    //The Player that the AI will chase and try to catch.
    public GameObject player;

    //The player target the AI will chase and try to catch.
    public Transform target;

    //The last detected position of the AI's target. 
    Vector3 lastKnownPosition;

    //The spawnpoint of the AI
    public Vector3 spawnPoint;

    //The Ai position check.
    private bool lastKnownPositionChecked = false;

    //Search timer
    private float searchTimer; 

    //Checks if search is completed.
    private bool searchComplete;

    //Checks if the AI has returned to it's patrol;
    private bool returnedToPatrol;

    //Checks if the AI has paused its patrol.
    private bool isPaused;

    //Boolean States
    private IAstarAI ai;

    private bool playerSighted; 

    private bool inRange;

    private bool resetAttack;

    //Threshold the AI needs to be within to determine if the player is in range.
    public float distanceThreshold;

    //Bark System for dialogue
    //Detection Barks
    private DialogueRunner dsYarnBark;

    //Start Node for AI
    public string barkStartNode;

    //Detection Barks for the AI
    private List<string> barkList = new List<string> { "B1", "B2", "B3", "B4", "B5", "B6", "B7", "B8" };

    //Behaviour Tree Nodes
    Leaf aiBaseNode;

    //Selector 
    Selector patrol;

    //Patrol Leaf
    Leaf patrolWander;

    //Sequences
    Sequence patrolChase;
    Sequence patrolSearch;

    //Chase Leafs
    Leaf chaseAttack;
    Leaf chaseChasing;

    //Search Leafs
    Leaf searchSearchArea;
    Leaf searchReturnToPatrol;

     
    /// <summary>
    /// Sight events are broadcast for every enemy, so each handler filters by its own GameObject.
    /// Subscribing here means a disabled guard stops reacting.
    /// </summary>
    private void OnEnable()
    {
        FieldOfView.PlayerFound += PlayerSighted;
        FieldOfView.PlayerLost += PlayerLost;
        // The Animator must sit on the first child of the first child. It is fetched here rather
        // than in Start so it is set before any leaf can run.
        npcAnimator = this.gameObject.transform.GetChild(0).gameObject.transform.GetChild(0).gameObject.transform.GetComponent<Animator>();
    }

    // Start is called before the first frame update
    void Start()
    {

        //Initialize Variables
        //Rigidbody reference
        npcRB = this.gameObject.transform.GetChild(0).gameObject.transform.GetComponent<Rigidbody>();
        npcBody = this.gameObject.transform.GetChild(0).gameObject;

        //AI Reference
        ai = GetComponent<IAstarAI>();

        //Dialogue System Reference
        dsYarnBark = GameObject.FindGameObjectWithTag("Bark System").GetComponent<DialogueRunner>();

        //Sets the Spawnpoint
        // Spawn point is the position of the second child, read once here. Moving that child later
        // does not change where the guard returns.
        spawnPoint = this.gameObject.transform.GetChild(1).gameObject.transform.position;

        //Creates new behaviour tree
        tree = new BehaviourTree();

        //Creates Nodes and add them to the behaviour tree;

        //Selector Node
        patrol = new Selector("Patrol");

        //Patrol Wander Leaf
        patrolWander = new Leaf("Wander", PatrolWander);

        //Sequence
        patrolChase = new Sequence("Chase");
        patrolSearch = new Sequence("Search");

        //Chase Leafs
        chaseAttack = new Leaf("Attack", ChaseAttack);
        chaseChasing = new Leaf("Chase1", ChaseChasing); 

        //Search Leafs
        searchSearchArea = new Leaf("SearchArea", SearchArea); 
        searchReturnToPatrol = new Leaf("ReturnToPatrol", ReturnToPatrol);

        //Add Children to parent nodes
        patrol.AddChild(patrolWander);
        patrol.AddChild(patrolChase);
        // Chase runs Chasing and then Attack. Attack is reached only after Chasing returns
        // SUCCESS.
        patrolChase.AddChild(chaseChasing);
        patrolChase.AddChild(chaseAttack);
        patrol.AddChild(patrolSearch);
        // Search walks to the last known spot first, then returns to the spawn point.
        patrolSearch.AddChild(searchSearchArea);
        patrolSearch.AddChild(searchReturnToPatrol);
        tree.AddChild(patrol);
    }





    //BEHAVIOUR TREE METHODS

    public Node.Status PatrolWander()
    {
        // Returning FAILURE here is what makes the selector leave Wander for Chase. This only
        // happens when the guard is sighted and IDLE.
        if (playerSighted && state == ActionState.IDLE)
        {
            npcAnimator.SetBool("IsPatrolling", false);
            npcAnimator.SetBool("IsChasing", true);
            npcAnimator.SetBool("IsSearching", false);
            npcAnimator.CrossFade("Chase", 0.1f);
            Debug.Log("I WILL CHASE");
            return Node.Status.FAILURE;
        }

        return Patrolling();

 
    }

    /// <summary>
    /// Patrol loop: walk to a random point, pause for 5 s, pick another point. The state is IDLE
    /// only on the first tick after entering or after the player is found.
    /// </summary>
    public Node.Status Patrolling()
    {
        if (state == ActionState.IDLE)
        {
            // Scheduled only while IDLE, and the state becomes WORKING right below, so barks are
            // scheduled once per patrol entry: first after 5 s, then every 10 s.
            InvokeRepeating("PatrolBark", 5f, 10f);
        }

        npcAnimator.SetBool("IsPatrolling", true);
        npcAnimator.SetBool("IsChasing", false);
        npcAnimator.SetBool("IsSearching", false);

        if (state == ActionState.IDLE)
        {
            npcAnimator.SetBool("PatrolWalking", true);
        }

        state = ActionState.WORKING;

        if(playerSighted)
        {
            Debug.Log("I HAVE FOUND HER");
            // Cancels the pause coroutine and the barks so neither restarts movement or dialogue
            // mid-chase. The state is reset to IDLE so PatrolWander can fail over to Chase next
            // tick.
            StopCoroutine("ResumeAI");
            CancelInvoke("PatrolBark");
            ai.isStopped = false;
            isPaused = false;
            state = ActionState.IDLE;
            // On SUCCESS the selector resets to Wander. Next tick Wander sees the player while
            // IDLE and returns FAILURE, which hands control to Chase.
            return Node.Status.SUCCESS;
        }
        
        Debug.Log("Walking Animation" + npcAnimator.GetBool("PatrolWalking"));

        // isPaused stops ResumeAI from being started again every frame while the guard is standing
        // at the end of its path.
        if (ai.reachedEndOfPath && !isPaused)
        {
            ai.isStopped = true;
            isPaused = true;
            npcAnimator.SetBool("PatrolWalking", false);
            npcAnimator.CrossFade("Patrol Idle", 0.1f);
            StartCoroutine("ResumeAI");
        }

        else if (!ai.pathPending)
        {
            // A new point is requested only when no path is being calculated, so an in-flight path
            // request is never replaced.
            if (ai.reachedEndOfPath || !ai.hasPath)
            {
                
                ai.destination = PickRandomPointWander();
                ai.SearchPath();
            }
        }

        return Node.Status.RUNNING;
        
    }

    public Node.Status ChaseChasing()
    {

        if (!playerSighted && state == ActionState.IDLE)
        {
            Debug.Log("HI I WORKED");
            return Node.Status.FAILURE;
        }

        if (inRange)
        {
            Debug.Log("target in range");
            return Node.Status.SUCCESS;
        }

        // The chase target is the player's first child, not the player root.
        return Chasing(player.transform.GetChild(0).gameObject.transform);
    }

    //AI follows player // Player can see it running. The AI will follow the player till they are no longer seen.
    public Node.Status Chasing(Transform playerLocation)
    {
        if (state == ActionState.IDLE )
        {
            npcAnimator.CrossFade("Chase Enemy", 0.1f);
        }
        
        
        npcAnimator.SetBool("IsPatrolling", false);
        npcAnimator.SetBool("IsChasing", true);
        npcAnimator.SetBool("IsSearching", false);
        npcAnimator.SetBool("Chasing", true);

        state = ActionState.WORKING;

        target = playerLocation;

        float distance = Vector3.Distance(target.position, this.gameObject.transform.GetChild(0).gameObject.transform.position);

        if (target != null && ai != null)
        {
            ai.destination = target.position;
        }

        // Losing sight records the last known position and fails. The failure ends the Chase
        // sequence and sends the selector on to Search.
        if (!playerSighted)
        {
            state = ActionState.IDLE;
            searchComplete = false;
            returnedToPatrol = false;
            lastKnownPosition = target.position;
            npcAnimator.SetBool("IsPatrolling", false);
            npcAnimator.SetBool("IsChasing", false);
            npcAnimator.SetBool("IsSearching", true);
            npcAnimator.SetBool("CheckLastKnown", true);
            npcAnimator.CrossFade("CheckLastKnownPosition", 0.1f);
            Debug.Log("I've lost her!");
            return Node.Status.FAILURE; 
        }

        // In range stops the agent and hands over to Attack. Attack is the next leaf in the same
        // sequence.
        if (distance < distanceThreshold && playerSighted)
        {
            Debug.Log("She's in range!");
            ai.isStopped = true;
            inRange = true;
            npcAnimator.SetBool("Chasing", false);
            npcAnimator.SetBool("Attacking", true);
            npcAnimator.CrossFade("Attack Enemy", 0.1f);
            return Node.Status.SUCCESS;
        }

        return Node.Status.RUNNING;
    }

    //Attack Leaf
    public Node.Status ChaseAttack()
    {
        // When out of range, SUCCESS finishes the Chase sequence. The selector then resets to
        // Wander, which re-enters Chase while the player is still seen.
        if(!inRange)
        {
            Debug.Log("Continuing Pursuit!");
            return Node.Status.SUCCESS;
        }

        return AttackType();
    }

    //Set Attack state
    public Node.Status AttackType()
    {
        state = ActionState.WORKING;
        
        target = player.transform.GetChild(0).gameObject.transform;
        // Distance is taken from the agent position, while Chasing measures from the body.
        float distance = Vector3.Distance(ai.position, target.position);

        //Restricts enemy movement.
        npcRB.constraints = RigidbodyConstraints.FreezePositionX;
        npcRB.constraints |= RigidbodyConstraints.FreezePositionY;
        npcRB.constraints |= RigidbodyConstraints.FreezeRotationX;
        npcBody.transform.LookAt(target.position);

        //Check if player has left range.
        if (distance > distanceThreshold)
        {
            //Resumes enemy movement.
            npcRB.constraints = RigidbodyConstraints.None;
            ai.isStopped = false;
            inRange = false;
            npcAnimator.SetBool("Chasing", true);
            npcAnimator.SetBool("Attacking", false);
            npcAnimator.CrossFade("Chase Enemy", 0.1f);
            return Node.Status.SUCCESS;
        }

        return Node.Status.RUNNING;
    }

    public Node.Status SearchArea()
    {
        Debug.Log("Searching");

        if (playerSighted && state == ActionState.IDLE )
        {
            npcAnimator.SetBool("IsPatrolling", false);
            npcAnimator.SetBool("IsChasing", true);
            npcAnimator.SetBool("IsSearching", false);
            npcAnimator.CrossFade("Chase", 0.1f);
            Debug.Log("Does this even fucking work?");
            return Node.Status.FAILURE;
        }
        

        // searchComplete is cleared when Chasing records a loss, so the next search runs in full.
        if(searchComplete && state == ActionState.IDLE)
        {
            searchComplete = false;
            Debug.Log("Does this even fucking work like honestly?");
            return Node.Status.SUCCESS;
        }

        return Search();

    }

    /// <summary>
    /// Search runs in three phases: walk to the last known position, start a 10 s timer on arrival,
    /// then roam random points until the timer runs out.
    /// </summary>
    public Node.Status Search()
    {
        if (state == ActionState.IDLE)
        {
            npcAnimator.CrossFade("CheckLastKnownPosition", 0.1f);
        }

        state = ActionState.WORKING;

        npcAnimator.SetBool("IsPatrolling", false);
        npcAnimator.SetBool("IsChasing", false);
        npcAnimator.SetBool("IsSearching", true);


        float distance = Vector3.Distance(ai.position, lastKnownPosition);

        if (ai != null)
        {
            // Both branches use a strict comparison, so a distance exactly equal to the threshold
            // matches neither branch.
            if (distance > distanceThreshold && !lastKnownPositionChecked)
            {
                Debug.Log("Checking Last Known Position!");
                ai.destination = lastKnownPosition;
            }

            else if (distance < distanceThreshold && !lastKnownPositionChecked)
            {
                Debug.Log("Commencing Search!");
                lastKnownPositionChecked = true;
                npcAnimator.SetBool("SearchArea", true);
                npcAnimator.CrossFade("Search Area", 0.1f);
                // Search lasts 10 s after the guard reaches the last known spot.
                searchTimer = 10f;
                
            }

            else if (lastKnownPositionChecked)
            {
                Debug.Log("Searching!");
                searchTimer -= Time.deltaTime;
                if (!ai.pathPending)
                {
                    if (ai.reachedEndOfPath || !ai.hasPath)
                    {
                        // New roam points are chosen only while time remains. After that, the
                        // guard finishes its current path or stands still until the timer check
                        // below.
                        if (searchTimer > 0)
                        {
                            ai.destination = PickRandomPointSearch();
                            ai.SearchPath();
                        }

                        
                    }
                }

                if ( searchTimer <= 0 && lastKnownPositionChecked)
                {
                    Debug.Log("Search Complete!");
                    state = ActionState.IDLE;
                    lastKnownPositionChecked = false;
                    searchComplete = true;
                    npcAnimator.SetBool("SearchArea", false);
                    npcAnimator.SetBool("ReturnToPatrol", true);
                    npcAnimator.CrossFade("ReturnToPatrol", 0.1f);
                    return Node.Status.SUCCESS;
                }
            }


            // Seeing the player mid-search fails this leaf. The selector then moves on through the
            // remaining children.
            if(playerSighted)
            {
                state = ActionState.IDLE;
                return Node.Status.FAILURE;
            }

        }

        return Node.Status.RUNNING;
    }

    public Node.Status ReturnToPatrol()
    {
        if (playerSighted && state == ActionState.IDLE)
        {
            npcAnimator.SetBool("IsPatrolling", false);
            npcAnimator.SetBool("IsChasing", true);
            npcAnimator.SetBool("IsSearching", false);
            Debug.Log("No but seriously?");
            return Node.Status.FAILURE;
        }

        if(returnedToPatrol && state == ActionState.IDLE)
        {
            Debug.Log("Please tell me if this fucking works?");
            return Node.Status.SUCCESS;
        }

        return WalkBackToSpawnPoint(spawnPoint);
    }

    /// <summary>
    /// Sets the spawn point as the destination every tick and reports SUCCESS once the agent is
    /// within distanceThreshold of it.
    /// </summary>
    public Node.Status WalkBackToSpawnPoint(Vector3 returnPoint)
    {
        state = ActionState.WORKING;

        if (ai != null)
        {
            ai.destination = returnPoint;
        }

        if (Vector3.Distance(ai.position, ai.destination) < distanceThreshold)
        {
            Debug.Log("I have returned to my position");
            returnedToPatrol = true;
            state = ActionState.IDLE;
            return Node.Status.SUCCESS;
        }

        if (playerSighted)
        {
            Debug.Log("There she is!");
            state = ActionState.IDLE;
            return Node.Status.FAILURE;
        }



        return Node.Status.RUNNING;
    }




    // Update is called once per frame
    void Update()
    {
        //Runs the AI Behaviour Tree
        treeStatus = tree.Process();
        Debug.Log(playerSighted);
        Debug.Log("Patrol Animation" + npcAnimator.GetBool("IsPatrolling"));
        Debug.Log("Chase Animation" + npcAnimator.GetBool("IsChasing"));
        Debug.Log("Search Animation" + npcAnimator.GetBool("IsSearching"));
        Debug.Log(npcAnimator.GetCurrentAnimatorStateInfo(0).speed);
        Debug.Log("CheckingLastKnownAnimation" + npcAnimator.GetBool("CheckLastKnown"));
    }

    //Picks a random point for the AI to patrol
    Vector3 PickRandomPointWander()
    {
        // Random offset within patrolRadius on the flat plane, centred on the current position
        // rather than the spawn. With radius 20, the next point is up to 20 units away
        // horizontally.
        Vector3 point = UnityEngine.Random.insideUnitSphere * patrolRadius;
        point.y = 0f;
        point = point + this.transform.position;
        return point;
    }

    //Picks a random point for the ai to search
    Vector3 PickRandomPointSearch()
    {
        // Same sampling with searchRadius, centred on wherever the guard is when it picks the
        // point.
        Vector3 point = UnityEngine.Random.insideUnitSphere * searchRadius;
        point.y = 0f;
        point = point + this.transform.position;
        return point;
    }


    //Pause patrol Coroutine
    IEnumerator ResumeAI()
    {
        // Pause length at each patrol endpoint before walking resumes.
        yield return new WaitForSeconds(5f);
        Debug.Log("Paused Patrol");
        ai.isStopped = false;
        isPaused = false;
        npcAnimator.SetBool("PatrolWalking", true);
        npcAnimator.CrossFade("Walk Patrol", 0.1f);
        yield return new WaitForSeconds(0.1f);
        yield return Node.Status.RUNNING;
    }

    //Observer event pattern.
    //If player is sighted, start chase.
    private void PlayerSighted(GameObject gameObject)
    {
        // Every enemy receives the event, so only the one whose object matches reacts.
        if (gameObject == this.gameObject)
        {
            Debug.Log("I HAVE ACTUALLY REALLY FIND THE PLYTRE");
            playerSighted = true;
            npcAnimator.SetBool("CanSeePlayer", true);
        }
    }

    //Observer event pattern.
    //If player is lost, or not sighted, search.
    private void PlayerLost(GameObject gameObject)
    {
        if (gameObject == this.gameObject)
        {
            playerSighted = false;
            npcAnimator.SetBool("CanSeePlayer", false);
            Debug.Log("I can no longer see the player");
        }
    }

    //Bark System

    private void PatrolBark()
    {
        // The int overload of Random.Range excludes its upper bound, giving an index from 0 to 7
        // over the eight bark nodes.
        int selectBark = UnityEngine.Random.Range(0, barkList.Count);
        barkStartNode = barkList[selectBark];
        dsYarnBark.StartDialogue(barkStartNode);
    }

    //Observer pattern event.
    private void OnDisable()
    {
        // Unsubscribing prevents static events from calling into a disabled or destroyed guard.
        FieldOfView.PlayerFound -= PlayerSighted;
        FieldOfView.PlayerLost -= PlayerLost;
    }


}
