using Pathfinding;
using System;
using UnityEngine;
using UnityEngine.AI;

//Robber behaviour class for type of enemy
public class RobberBehaviour : MonoBehaviour
{
    //The robbers behaviour tree. 
    BehaviourTree tree;

    //Power for robber at start with max value.
    [Range(0, 1000)]
    public int money = 800;

    //Speed values for 3 different states.
    public float patrolSpeed = 3.5f;
    public float combatSpeed = 5.5f;
    public float searchSpeed = 2.5f;

    //Enums for tree actions
    public enum ActionState { IDLE, WORKING };

    //Current action state we are in with default = Idle
    ActionState state = ActionState.IDLE;

    //Tree Status Present Value
    Node.Status treeStatus = Node.Status.RUNNING;
    NavMeshAgent agent;

    //Point walking target
    public Transform[] patrolPoints;

    //Patrol destination points
    int destPoint = 0;

    //The player object.
    public GameObject player;

    //Quest box for value reference.
    public GameObject questBox;

    //Molotov prefab for grenade thrown.
    public GameObject molotov;

    //Player detection boolean
    bool playerSighted;

    //Threshold for distance of when to run, when to throw grenade, etc.
    public float distanceThreshold;

    //Grenade Delay for when to throw grenade again.
    public float grenadeDelay;

    //Checks to see if user threw grenade or not.
    bool grenadeTimer;

    //Event pattern call.
    public static event Action<Vector3> ThrowMolotov;

    //Event pattern for player sighted, invoked from field of view. Allows to act on player found by
    //observed field of view class.
    private void OnEnable()
    {
        FieldOfView.PlayerFound += PlayerSighted;
        FieldOfView.PlayerLost += PlayerLost;
    }

    //Behaviour tree formation on start.
    //Nodes created and formed within tree.
    void Start()
    {
        playerSighted = false;
        agent = GetComponent<NavMeshAgent>();
        tree = new BehaviourTree();
        // Patrol, Search and Attack run in order. Each leaf returns SUCCESS to pass control to the
        // next one.
        Sequence patrol = new Sequence("Patrol");
        Leaf patrolSetPath = new Leaf("PatrolSetPath", this.PatrolPath);
        Leaf search = new Leaf("Search", this.PatrolSearch);
        Leaf attack = new Leaf("Attack", this.PatrolFight);
        patrol.AddChild(patrolSetPath);
        patrol.AddChild(search);
        patrol.AddChild(attack);
        tree.AddChild(patrol);

    }
    public Node.Status HasMoney()
    {
        if (money >= 500)
        {
            return Node.Status.FAILURE;

        }

        return Node.Status.SUCCESS;
    }


    //Patrol method for behaviour tree. 
    public Node.Status PatrolPath()
    {
        // An empty patrol list fails immediately. The modulo at the advance step also needs a
        // non-zero length.
        if (patrolPoints.Length == 0)
        {
            return Node.Status.FAILURE;
        }

        // Seeing the player ends the patrol leaf with SUCCESS, which moves the sequence on to
        // Search.
        if(playerSighted)
        {
            return Node.Status.SUCCESS;
        }


        return GoToPatrolLocation(patrolPoints[destPoint].position);
    }

    //Search method for behaviour tree.
    public Node.Status PatrolSearch()
    {
        Debug.Log("Searching");
        state = ActionState.IDLE;

        // Without sight, Search succeeds immediately so the sequence moves on to Attack.
        if(!playerSighted)
        {
            return Node.Status.SUCCESS;
        }

        return GoToLocation(player.transform.position);
    }

    //Grenade throwing method for behaviour tree.
    private Node.Status PatrolFight()
    {
        Debug.Log("Throwing Grenade!");
        state = ActionState.IDLE;

        // At or beyond the threshold, Attack is skipped with SUCCESS, which completes the sequence
        // and restarts at Patrol.
        if (Vector3.Distance(player.transform.position, this.transform.position) >= distanceThreshold)
        {
            return Node.Status.SUCCESS;
        }

        return Attack(player.transform.position);

    }


    //Select a destination and walk there. If its not there anymore,
    //look for a new location.
    private Node.Status GoToLocation(Vector3 destination)
    {
        float distanceToTarget = Vector3.Distance(destination, this.transform.position);

        if (state == ActionState.IDLE)
        {
            agent.SetDestination(destination);
            Debug.Log("Working");
            state = ActionState.WORKING;
        }

        else if (state == ActionState.WORKING && destination != agent.pathEndPosition)
        {
            destination = player.transform.position;
            agent.SetDestination(destination);
            Debug.Log("Change Destination");
        }

        //If the player hides and is not seen, start patrol again
        else if(!playerSighted)
        {
            state = ActionState.IDLE;
            Debug.Log("ReturnToPatrol");
            return Node.Status.FAILURE;
        }

        //Start attack mode
        if (distanceToTarget < distanceThreshold)
        {
            state = ActionState.IDLE;
            agent.SetDestination(this.transform.position);
            Debug.Log("She's in range!");
            return Node.Status.SUCCESS;
        }

        //Look for a new location
        if (Vector3.Distance(agent.pathEndPosition, destination) >= 2)
        {
            state = ActionState.IDLE;
            Debug.Log("Failed");
            return Node.Status.FAILURE;
        }

        if (distanceToTarget < 2)
        {
            state = ActionState.IDLE;
            Debug.Log("Success");
            return Node.Status.SUCCESS;
        }

        return Node.Status.RUNNING;
    }

    //Select a patrol location predetermined by the object
    //Find new locations until player found or stolen money reached
    private Node.Status GoToPatrolLocation(Vector3 destination)
    {
        float distanceToTarget = Vector3.Distance(destination, this.transform.position);     

        if(state == ActionState.IDLE)
        {
            agent.SetDestination(destination);
            Debug.Log("Traveling");
            state = ActionState.WORKING;
        }

        else
        {
            //If player reappears, start searching for player
            if (playerSighted)
            {
                state = ActionState.IDLE;
                Debug.Log("SearchForPlayer");
                return Node.Status.FAILURE;
            }

            // Same 2-unit reachability test as GoToLocation.
            if (Vector3.Distance(agent.pathEndPosition, destination) >= 2)
            {
                Debug.Log("PathEnded" + agent.pathEndPosition.ToString());
                state = ActionState.IDLE;
                Debug.Log("Failure");
                return Node.Status.FAILURE;
            }

            if (distanceToTarget < 2)
            { 
                state = ActionState.IDLE;
                // Cycles through the points: with 3 points the order is 0, 1, 2, 0. RUNNING keeps
                // the sequence on Patrol.
                destPoint = (destPoint + 1) % patrolPoints.Length;
                Debug.Log("Success");
                return Node.Status.RUNNING;
            }

        };

        return Node.Status.RUNNING;

    }

       

    //Continuous attack loop until player leaves radius
    private Node.Status Attack(Vector3 attackPoint)
    {   
        float distanceToTarget = Vector3.Distance(attackPoint, this.transform.position);
        
        if(state == ActionState.IDLE)
        {
            Debug.Log("Attack!");
            state = ActionState.WORKING;
        }

        else
        {
            //If the player leaves radius or is not seen, stop grenade throw
            if(distanceToTarget >= distanceThreshold && playerSighted)
            {  
                state = ActionState.IDLE;
                Debug.Log("Get her!");
                return Node.Status.FAILURE;
            }

            else if(!playerSighted)
            {
                state = ActionState.IDLE;
                Debug.Log("Where'd she go?");
                return Node.Status.FAILURE;
            }
            
        }
        
        // One molotov per cooldown, and only while the player is in range and visible.
        if(distanceToTarget < distanceThreshold && playerSighted && !grenadeTimer)
        {       
            state = ActionState.IDLE;
            attackPoint = player.transform.position;
            // Instantiate comes before the event so the new molotov is already subscribed when the
            // target is broadcast.
            Instantiate(molotov, transform.position, transform.rotation);
            ThrowMolotov(attackPoint);
            grenadeTimer = true;
            Debug.Log("Flash out!");
            return Node.Status.RUNNING;
        }

        return Node.Status.RUNNING;
   }

    // Update is called once per frame
    //Runs the tree and performs grenade throw.
    void Update()
    {
        treeStatus = tree.Process();

        // The first cooldown uses the inspector value of grenadeDelay. After that it is reset to 3
        // s.
        if(grenadeTimer)
        {
            if(grenadeDelay > 0)
            {
                grenadeDelay -= Time.deltaTime;
            }

            else if(grenadeDelay <= 0)
            {
                grenadeTimer = false;
                grenadeDelay = 3f;
            }
        }
        
    }

    //Observer event pattern.
    //If player is sighted, start chase.
    private void PlayerSighted(GameObject gameObject)
    {
        // Logged for every enemy's sighting, before the ownership check below.
        Debug.Log("I have found the player");
        if (gameObject == this.gameObject )
        {
            playerSighted = true;
        }
    }

    //Observer event pattern.
    //If player is lost, or not sighted, search.
    private void PlayerLost(GameObject gameObject)
    {
        Debug.Log("I have lost the player");
        if (gameObject == this.gameObject)
        {
            playerSighted = false;
        }
    }

    //Observer pattern event.
    private void OnDisable()
    {
        FieldOfView.PlayerFound -= PlayerSighted;
        FieldOfView.PlayerLost -= PlayerLost;
    }
}
