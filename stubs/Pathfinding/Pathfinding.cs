// Stand-in for the A* Pathfinding Project: the IAstarAI movement interface and RichAI, which walks a
// straight path to its destination.
using UnityEngine;

namespace Pathfinding
{
    public interface IAstarAI
    {
        Vector3 destination { get; set; }
        Vector3 position { get; }
        Quaternion rotation { get; set; }
        float maxSpeed { get; set; }
        bool isStopped { get; set; }
        bool reachedEndOfPath { get; }
        bool hasPath { get; }
        bool pathPending { get; }
        void SearchPath();
    }

    public class RichAI : MonoBehaviour, IAstarAI
    {
        public float endReachedDistance = 0.2f;
        public float maxSpeed { get; set; } = 1f;
        public bool isStopped { get; set; }
        public Vector3 destination { get; set; } = Vector3.positiveInfinity;
        public Vector3 position => transform.position;
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        public bool hasPath { get; private set; }
        /// <summary>
        /// Paths never pend here: SearchPath and Update set hasPath at once, while the real RichAI
        /// calculates paths asynchronously over later frames.
        /// </summary>
        public bool pathPending => false;
        public bool reachedEndOfPath => hasPath && Vector3.Distance(position, destination) <= endReachedDistance;

        public void SearchPath() => hasPath = !float.IsInfinity(destination.x);

        void Update()
        {
            if (isStopped || float.IsInfinity(destination.x)) return;
            hasPath = true;
            transform.position = Vector3.MoveTowards(transform.position, destination, maxSpeed * Time.deltaTime);
        }
    }
}

namespace Pathfinding.Sample
{
    internal static class Unused { }
}
