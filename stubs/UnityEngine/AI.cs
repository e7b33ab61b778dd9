// Stand-in for Unity's navigation agent (UnityEngine.AI.NavMeshAgent): walks straight to its destination.
namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        public Vector3 destination { get; private set; }
        public Vector3 pathEndPosition { get; private set; }
        bool hasPath;

        public bool SetDestination(Vector3 target)
        {
            destination = target;
            pathEndPosition = target;
            hasPath = true;
            // Always true here, where Unity returns false when the agent cannot request a path.
            return true;
        }

        void Update()
        {
            if (!hasPath) return;
            transform.position = Vector3.MoveTowards(transform.position, destination, speed * Time.deltaTime);
        }
    }
}
