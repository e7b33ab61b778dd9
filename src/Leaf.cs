using UnityEngine;

//Leaf is a child (or grandchild). Only children Behaviour Tree has access to. Holds Ticks (Attack, Patrol, Search).
//Inherits from Node.
public class Leaf : Node
{
    /// <summary>
    /// A leaf's work is any method returning Status, called once per tick.
    /// </summary>
    public delegate Status Tick();
    public Tick ProcessMethod;

    public Leaf()
    {

    }

    //Leaf Nomenclature
    public Leaf(string n, Tick pm)
    {
        name = n;
        ProcessMethod = pm;

    }

    //Overridden function for Node.Process()
    public override Status Process()
    {
        // A leaf with no method always fails.
        if (ProcessMethod != null )
        {
            return ProcessMethod();
        }

        return Status.FAILURE;
    }

}
