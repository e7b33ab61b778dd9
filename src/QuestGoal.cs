/*
 * Base for a quest goal that counts progress toward a required amount; subclasses raise
 * CurrentAmount and call EvaluateGoal, which flips Completed either way and invokes
 * GoalCompletedStatus on each flip so listeners such as a quest can recheck.
 */
using UnityEngine;
using UnityEngine.Events;

//Class for initiating quest goals
public abstract class QuestGoal : ScriptableObject
{
    //Goal descriptions
    public string Description;

    //Current goal value
    public int CurrentAmount { get; protected set; }
    public int RequiredAmount = 1;

    //hidden goal value
    [Tooltip("Enable this if you want the specific goal's visibility to be toggled ")]
    public bool InitiallyHiddenGoal;


    //yarn dependancicies
    [Tooltip("Enable if this goal relates to a narrative requirement.")]
    public bool YarnDependency;

    [Tooltip("Only Reqired if there are Yarn Dependancies like obtaining a specific item. Variable should always begin with $")]
    public string VariableNameInVariableStorage;

    [Tooltip("Only Reqired if there are Yarn Dependancies")]
    public QuatelixVariableStorage VariableStorage;

    //goal completed status yes or no
    public bool Completed { get; protected set; }

    [HideInInspector]
    public UnityEvent GoalCompletedStatus;

    public virtual void Initialize()
    {
        Completed = false;
        // A fresh event each time drops all earlier listeners, so subscribe only after this call.
        GoalCompletedStatus = new UnityEvent();
    }

    protected virtual void EvaluateGoal()
    {
        // Events fire only on a change: with RequiredAmount 1, moving from 0 to 1 completes once,
        // further increases do nothing, and dropping back to 0 uncompletes.
        if (CurrentAmount >= RequiredAmount && !Completed)
        {
            Complete();
        }

        else if (CurrentAmount < RequiredAmount && Completed)
        {
            Uncomplete();
        }
    }

    protected virtual void Complete()
    {
        Completed = true;
        GoalCompletedStatus.Invoke();
    }

    protected virtual void Uncomplete()
    {
        Completed = false;
        GoalCompletedStatus.Invoke();
    }

}
