using System.Collections;
using System.Collections.Generic;
using UnityEngine;

//Behaviour Tree inherits Node Class, Traverses tree to determine action of AI.
public class BehaviourTree : Node
{
    //Default method to name the tree.
    public BehaviourTree()
    {
        // Root node. Process forwards to the current child, so the tree is expected to hold
        // exactly one top-level node.
        name = "Tree";
    }

    //Named Behaviour Tree
    public BehaviourTree(string n)
    {
        name = n;
    }

    //Returns the current node you are processing. Overrides Node.Process
    public override Status Process()
    {
        // Throws if no child was added before the first tick.
        return children[currentChild].Process();
    }

    //Displays in console the trees current nodes. 
    public void PrintTree()
    {
        string treePrintOut = "";

        //Create a stack to determine levels
        var stack = new Stack<NodeLevel>();
        var node = this;
        stack.Push(new NodeLevel { level = 0, node = node });
        

        //Will print nodes until stack is empty.
        while (stack.Count != 0)
        {
            var nextNode = stack.Pop();
            treePrintOut += new string('-', nextNode.level) + nextNode.node.name + "\n";
            // Children are pushed in reverse so they pop, and print, in their original order
            // (depth first).
            for (int i = nextNode.node.children.Count - 1; i >= 0; i--)
            {
                stack.Push(new NodeLevel { level = nextNode.level + 1, node = nextNode.node.children[i] });
            }

            //Prints to console.
            Debug.Log(treePrintOut);
        }
    }

    //Struct for determining node level.
    private struct NodeLevel
    {
        public int level;
        public Node node;
    }

}
