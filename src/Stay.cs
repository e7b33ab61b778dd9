/*
 * Behaviour-tree action that keeps running until a Yarn script runs the follow_player command;
 * that sets followPlayer, and the next update returns Failure.
 */
using TheKiwiCoder;
using UnityEngine;
using Yarn.Unity;

[System.Serializable]
public class Stay : ActionNode
{
    bool followPlayer; //Depending where we are in dialogue should be false

    DialogueRunner dsYarn;
    InMemoryVariableStorage variableStorage;

    GameObject player;

    bool playerNear;
    
    protected override void OnStart()
    {
        dsYarn = GameObject.FindGameObjectWithTag("Dialogue Runner").GetComponent<DialogueRunner>();
        dsYarn.AddCommandHandler("follow_player", FollowPlayer);

        player = GameObject.Find("PlayerComponents");

        // Reset on every start, so a follow_player command from an earlier run does not carry
        // over.
        followPlayer = false;
    }

    protected override void OnStop()
    {

    }


    protected override State OnUpdate()
    {
        Debug.Log("staying");

        Debug.Log("still staying");

        Debug.Log("dsyarn is " +  dsYarn.gameObject.name);

        if (followPlayer)
        {
            Debug.Log("I will now follow");
            return State.Failure;
        }
        
        return State.Running;
    }

    public void FollowPlayer()
    {
        Debug.Log("I am Following");
        followPlayer = true;
    }
}
