/*
 * Behaviour-tree action that keeps an NPC attacking the player while the player stays within
 * distanceThreshold. OnStart caches the NPC's animator, rigidbody and body from fixed child
 * indices, finds the player object by name, and subscribes to the FieldOfView sight events that
 * OnStop removes again. Each OnUpdate checks range first: if the player is too far it lets the
 * agent move again and returns Success. Otherwise it turns the agent toward the player. Melee NPCs
 * only keep running, while ranged NPCs fire projectiles in volleys timed by lastShotTime and
 * shotsFired.
 */
using UnityEngine;
using TheKiwiCoder;
using Pathfinding;
using Yarn.Unity;

[System.Serializable]
public class Attack : ActionNode
{
    GameObject player;
    Transform target;
    private bool playerSighted;
    /// <summary>
    /// Set in the inspector for melee NPCs; OnStart overwrites it with 10 for NPCs tagged AIRanged.
    /// </summary>
    public float distanceThreshold;
    Rigidbody npcRB;
    GameObject npcBody;
    Animator npcAnimator;

    GameObject attackTarget;

    [SerializeField] GameObject projectilePrefab;
    Transform projectileSpawnPoint;
    private float lastShotTime;
    private int shotsFired;



    protected override void OnStart()
    {
        playerSighted = true;
        // The animator sits on the first child of the NPC's first child, so this depends on that
        // hierarchy order.
        npcAnimator = context.gameObject.transform.GetChild(0).gameObject.transform.GetChild(0).gameObject.transform.GetComponent<Animator>();
        //if the npc is a ranged enemy, they will have their attack distance upped
        if (context.gameObject.tag == "AIRanged")
        {
            distanceThreshold = 10f;
            npcAnimator.CrossFade("Attack Enemy", 0.1f);
        }

        npcRB = context.gameObject.transform.GetChild(0).gameObject.transform.GetComponent<Rigidbody>();
        npcBody = context.gameObject.transform.GetChild(0).gameObject;
        FieldOfView.PlayerFound += PlayerSighted;
        FieldOfView.PlayerLost += PlayerLost;

        player = GameObject.Find("PlayerComponents");
        attackTarget = player.transform.GetChild(0).gameObject;
        // The spawn point is the third child of the NPC root, not of its body.
        projectileSpawnPoint = context.transform.GetChild(2).transform;

        context.ai.maxSpeed = 2f;
        // Negative infinity lets the first shot fire at once, since the 3 s check in OnUpdate
        // passes.
        lastShotTime = Mathf.NegativeInfinity;
        shotsFired = 0;
    }

    protected override void OnStop()
    {
        FieldOfView.PlayerFound -= PlayerSighted;
        FieldOfView.PlayerLost -= PlayerLost;
    }


    //attacks the player
    protected override State OnUpdate()
    {
        Debug.Log("attacking");
        target = player.transform.GetChild(0).gameObject.transform;

        //If the target gets out of range
        if (Vector3.Distance(context.ai.position, target.position) > distanceThreshold)
        {
            Debug.Log("I am no longer in range!");
            // Clearing every constraint lets the body's rigidbody move and rotate freely again
            // before the agent resumes its path.
            npcRB.constraints = RigidbodyConstraints.None;
            context.ai.isStopped = false;
            return State.Success;
        }

        rotateTowards(target.position);

        //Otherwise attack
        if (context.gameObject.tag == "AIMelee")
        {
            Debug.Log("Using Melee");
            return State.Running;
        }
        if (context.gameObject.tag == "AIRanged")
        {
            // The gate is 3 s between shots. After 5 shots, the branch below starts one more 3 s wait, so
            // the pattern is 5 shots, then a pause, roughly 6 s apart before the next volley.
            if (Time.time - lastShotTime < 3)
            {
                return State.Running;
            }

            // Example with shots at 0, 3, 6, 9 and 12 s: at 15 s shotsFired is 5, so no shot fires
            // and the timer restarts, and the sixth shot comes at 18 s.
            if (shotsFired >= 5)
            {
                lastShotTime = Time.time;
                shotsFired = 0;
                return State.Running;
            }

            // Aims from the spawn point at the player's first child, so the projectile's forward
            // axis points at the target when it spawns.
            Quaternion projectileRotation = Quaternion.LookRotation(attackTarget.transform.position - projectileSpawnPoint.position);
            Instantiate(projectilePrefab, projectileSpawnPoint.position, projectileRotation);
            lastShotTime = Time.time;
            shotsFired++;

            return State.Running;
            
        }

        return State.Running;
    }

    void PlayerSighted(GameObject gameObject)
    {
        if (gameObject == context.gameObject)
        {
            Debug.Log("Running in Attack can see");
            playerSighted = true;
        }
    }

    void PlayerLost(GameObject gameObject)
    {
        if (gameObject == context.gameObject)
        {
            Debug.Log("Running in Attack cannot see");
            playerSighted = false;
        }

    }

    /// <summary>
    /// Turns the agent toward a point on the horizontal plane only: both positions get y = 0, so
    /// the look direction has no pitch. Slerp with t = deltaTime × 2.25 closes a share of the
    /// remaining angle each frame, about 3.75% at 60 fps, so the turn eases in rather than
    /// snapping.
    /// </summary>
    private void rotateTowards(Vector3 to)
    {
        float angularSpeed = 2.25f;


        var relpos = context.ai.position;
        var relrot = context.ai.rotation;

        to = new Vector3(to.x, 0.0f, to.z);

        relpos.y = 0.0f;
        // These zero the x and z components of the quaternion itself, not Euler angles, and the
        // result is the Slerp start.
        relrot.x = 0.0f;
        relrot.z = 0.0f;

        var targetRotation = Quaternion.LookRotation((to - relpos).normalized);
        context.ai.rotation = Quaternion.Slerp(relrot, targetRotation, Time.deltaTime * angularSpeed);

        relpos.y = 0.0f;
        relrot.x = 0.0f;
        relrot.z = 0.0f;

    }
}
