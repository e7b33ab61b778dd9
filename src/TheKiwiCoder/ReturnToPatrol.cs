/*
 * Behaviour-tree action node that walks the NPC back to Patrol's stored spawn point at speed 1
 * with the ReturnToPatrol animation. It returns Success once within distanceThreshold of that
 * point and Failure as soon as FieldOfView reports the player to this agent.
 */
using UnityEngine;

namespace TheKiwiCoder
{

    [System.Serializable]
    public class ReturnToPatrol : ActionNode
    {
        //Variables associated with path
        private bool playerSighted;
        private Vector3 returnPoint;

        //Variables Threshold
        public float distanceThreshold;

        //Variables associated with animation
        private Animator npcAnimator;


        protected override void OnStart()
        {
            npcAnimator = context.gameObject.transform.GetChild(0).gameObject.transform.GetChild(0).gameObject.transform.GetComponent<Animator>();

            playerSighted = false;
            // FieldOfView passes its own parent object, so these handlers react only when that
            // FieldOfView sits on a direct child of this agent.
            FieldOfView.PlayerFound += PlayerSighted;
            FieldOfView.PlayerLost += PlayerLost;
            // Read once here, so the target is whatever the latest-started Patrol recorded, or the
            // zero vector if none has started.
            returnPoint = Patrol.spawnPoint;

            context.ai.destination = returnPoint;
            context.ai.SearchPath();

            npcAnimator.CrossFade("ReturnToPatrol", 0.1f);

            context.ai.maxSpeed = 1f;
        }

        protected override void OnStop()
        {
            FieldOfView.PlayerFound -= PlayerSighted;
            FieldOfView.PlayerLost -= PlayerLost;
        }

        protected override State OnUpdate()
        {
            Debug.Log("Returning To Position");

            float distance = Vector3.Distance(context.ai.position, returnPoint);

            // Sighting is checked before arrival, so seeing the player at the spawn point still
            // yields Failure.
            if (playerSighted)
            {
                return State.Failure;
            }

            if (distance <= distanceThreshold)
            {
                Debug.Log("Arrived at spawn point");
                return State.Success;
            }
            return State.Running;
        }


        private void PlayerSighted(GameObject gameObject)
        {
            if (gameObject == this.context.gameObject)
            {
                Debug.Log("Running in CheckLastKnownPosition can see");
                playerSighted = true;
            }
        }
        private void PlayerLost(GameObject gameObject)
        {
            if (gameObject == this.context.gameObject)
            {
                Debug.Log("Running in CheckLastKnownPosition cannot see");
                playerSighted = false;
            }
        }
    }
}
