using UnityEngine;

//Selector will run and select a child node to process and evaluate
//Inherits from Node base class
public class Selector : Node
{
    //Names selector node
    public Selector(string n)
    {
        name = n;
    }

    //Overridden function that processes selector value.
    public override Status Process()
    {
        // A selector stays on a RUNNING child. SUCCESS resets it to the first child, and FAILURE
        // tries the next child.
        Status childstatus = children[currentChild].Process();
        {
            if (childstatus == Status.RUNNING)
            {
                return Status.RUNNING;
            }

            if(childstatus == Status.SUCCESS)
            {
                currentChild = 0;
                return Status.SUCCESS;
            }

            currentChild++;

            // Once every child has failed, the selector resets and reports FAILURE.
            if(currentChild >= children.Count)
            {
                currentChild = 0;
                return Status.FAILURE;
            }
        }
            // After a single child fails, RUNNING is returned so the next child starts on the
            // following tick.
            return Status.RUNNING;
    }
        

}
