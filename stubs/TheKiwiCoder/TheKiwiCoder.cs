// Stand-in for TheKiwiCoder's behaviour tree package: nodes with OnStart/OnUpdate/OnStop, action
// nodes, Sequencer and Selector composites, the Context they act on, and BehaviourTreeRunner.
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

namespace TheKiwiCoder
{
    public class Context
    {
        public GameObject gameObject;
        public Transform transform;
        public IAstarAI ai;

        public static Context CreateFromGameObject(GameObject gameObject) => new Context
        {
            gameObject = gameObject,
            transform = gameObject.transform,
            ai = gameObject.GetComponent<IAstarAI>(),
        };
    }

    public abstract class Node : ScriptableObject
    {
        public enum State { Running, Failure, Success }

        public State state = State.Running;
        public bool started;
        public Context context;

        public State Update()
        {
            if (!started)
            {
                OnStart();
                started = true;
            }
            state = OnUpdate();
            if (state != State.Running)
            {
                OnStop();
                started = false;
            }
            return state;
        }

        protected abstract void OnStart();
        protected abstract void OnStop();
        protected abstract State OnUpdate();
    }

    public abstract class ActionNode : Node { }

    public abstract class CompositeNode : Node
    {
        public List<Node> children = new List<Node>();
        protected int current;

        /// <summary>The child result that moves on to the next child; any other result ends the run.</summary>
        protected abstract State MovesOn { get; }

        protected override void OnStart() => current = 0;
        protected override void OnStop() { }

        protected override State OnUpdate()
        {
            for (; current < children.Count; current++)
            {
                var s = children[current].Update();
                if (s != MovesOn) return s;
            }
            return MovesOn;
        }
    }

    /// <summary>Runs its children in order; fails at the first failure, succeeds after the last success.</summary>
    public class Sequencer : CompositeNode
    {
        protected override State MovesOn => State.Success;
    }

    /// <summary>Tries its children in order; succeeds at the first success, fails after the last failure.</summary>
    public class Selector : CompositeNode
    {
        protected override State MovesOn => State.Failure;
    }

    public class BehaviourTreeRunner : MonoBehaviour
    {
        /// <summary>The tree asset's root node.</summary>
        public Node root;

        void Start() => Bind(root, Context.CreateFromGameObject(gameObject));

        static void Bind(Node node, Context context)
        {
            node.context = context;
            if (node is CompositeNode composite)
                foreach (var child in composite.children) Bind(child, context);
        }

        void Update() => root.Update();
    }
}
