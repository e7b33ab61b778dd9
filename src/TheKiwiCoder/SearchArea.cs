/*
 * Behaviour-tree action node that searches around the NPC for twenty seconds at speed 1: whenever
 * the agent has no path or has reached its end, it picks a random point within searchRadius of
 * where it stands. It returns Success when the timer runs out and Failure when FieldOfView reports
 * the player to this agent.
 */
using UnityEngine;

namespace TheKiwiCoder
{

    [System.Serializable]
    public class SearchArea : ActionNode
    {
        //Variables associated with position/sight of the player
        private bool playerSighted;

        //Variables associated with searching for player
        private float searchTimer;
        public float searchRadius;


        //Variables regarding animation
        private Animator npcAnimator;

        protected override void OnStart()
        {
            npcAnimator = context.gameObject.transform.GetChild(0).gameObject.transform.GetChild(0).gameObject.transform.GetComponent<Animator>();

            playerSighted = false;

            // Reset on every start, so each run of the node gets a fresh twenty-second search.
            searchTimer = 20;
            FieldOfView.PlayerFound += PlayerSighted;
            FieldOfView.PlayerLost += PlayerLost;
            npcAnimator.CrossFade("Search Area", 0.1f);

            context.ai.maxSpeed = 1f;
        }

        protected override void OnStop()
        {
            FieldOfView.PlayerFound -= PlayerSighted;
            FieldOfView.PlayerLost -= PlayerLost;
        }

        protected override State OnUpdate()
        {
            //Timer
            Debug.Log(searchTimer);

            if (searchTimer > 0)
            {
                // Picking a new point returns early, so on that frame neither the sighting check
                // nor the timer decrement runs.
                if (context.ai.pathPending == false && (context.ai.reachedEndOfPath == true || context.ai.hasPath == false))
                {
                    Debug.Log("Searching for Position");
                    context.ai.destination = PickRandomPointSearch();
                    context.ai.SearchPath();
                    return State.Running;
                }
            }
            else if (searchTimer <= 0)
            {
                return State.Success;
            }
            //Player has been found
            if (playerSighted)
            {
                return State.Failure;
            }

            searchTimer -= Time.deltaTime;

            return State.Running;
        }

        /// <summary>
        /// To select a random area to wander to
        /// </summary>
        private Vector3 PickRandomPointSearch()
        {
            // Y is zeroed before adding the agent's position; with searchRadius 5, a sample (0.2,
            // 0.9, -0.6) becomes offset (1, 0, -3).
            Vector3 point = Random.insideUnitSphere * searchRadius;

            point.y = 0;
            point += context.transform.position;

            return point;
        }

        private void PlayerSighted(GameObject gameObject)
        {
            // FieldOfView sends its parent object, so this matches only when that FieldOfView sits
            // on a direct child of this agent.
            if (gameObject == this.context.gameObject)
            {
                Debug.Log("Running in SearchArea can see");
                playerSighted = true;
            }
        }

        private void PlayerLost(GameObject gameObject)
        {
            if (gameObject == this.context.gameObject)
            {
                Debug.Log("Running in SearchArea cannot see");
                playerSighted = false;
            }
        }
    }
}
