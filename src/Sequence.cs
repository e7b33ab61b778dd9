using UnityEngine;

//Sequence will run each child node in order.
//Inherits from Node base class
public class Sequence : Node
{

    //Names sequence node
    public Sequence(string n)
    {
        name = n;
    }

    //Overridden function that processes sequence value.
    public override Status Process()
    {
        // A sequence stays on a RUNNING child and advances to the next child on SUCCESS.
        Status childstatus = children[currentChild].Process();
        {
            if(childstatus == Status.RUNNING)
            {
                return Status.RUNNING;
            }

            // FAILURE is passed up and the sequence starts again from its first child.
            if(childstatus == Status.FAILURE)
            {
                currentChild = 0;
                return childstatus;
            }

            currentChild++;

            // SUCCESS is reported only after the last child succeeds, and the sequence wraps back
            // to its first child.
            if (currentChild >= children.Count)
            {
                currentChild = 0;
                return Status.SUCCESS;
            }
        }

        return Status.RUNNING;
    }
}
