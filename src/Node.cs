using System.Collections.Generic;
using System;
using UnityEngine;
//Node class is base class from behaviour tree and inherits to behaviour, leaf, composite, selector, sequence.
public class Node
{
    //Status values for Behaviour Tree processing
    public enum Status
    {
        /// <summary>
        /// RUNNING keeps a composite on the same child next tick. SUCCESS and FAILURE let it decide
        /// whether to move on.
        /// </summary>
        SUCCESS,
        RUNNING,
        FAILURE
    }

    //Nodes keep track of these values
    public Status status;
    public List<Node> children = new List<Node>();
    /// <summary>
    /// Index of the child being ticked. Composites advance or reset it; the base class never
    /// changes it.
    /// </summary>
    public int currentChild = 0;
    public String name; 

    //Overridable Methods
    public Node()
    {

    }

    //Creating a node and giving it a name
    public Node(string n)
    {
        name = n; 
    }

    //Processes current nodes in the tree.
    public virtual Status Process()
    {
        // Default behaviour forwards to the current child and throws when there are no children.
        return children[currentChild].Process();
    }

    //Adds a node to the tree.
    public void AddChild(Node n)
    {
        children.Add(n);
    }


}
