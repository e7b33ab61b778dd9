/*
 * Quest goal met by one arrival at LocationToReach: the reach event sets the count straight to
 * RequiredAmount, which completes the goal and unsubscribes it. When YarnDependency is set,
 * completion also marks the named dialogue variable true.
 */
using UnityEngine;

public class GenericLocationGoal : QuestGoal
{
    public string LocationToReach;
    
    public override void Initialize()
    {
        base.Initialize();
        VariableStorage = FindObjectOfType<QuatelixVariableStorage>();
        GameEvents.LocationReached += LocationReached;
    }

    protected override void EvaluateGoal()
    {
        base.EvaluateGoal();
        if (CurrentAmount >= RequiredAmount)
        {
            Complete();
        }
    }

    void LocationReached(string locationName)
    {
        if (locationName == LocationToReach)
        {
            // Jumping straight to the requirement means one matching event meets the >= test in
            // EvaluateGoal whatever RequiredAmount is.
            CurrentAmount = RequiredAmount;
            EvaluateGoal();
        }
    }

    protected override void Complete()
    {
        base.Complete();
        GameEvents.LocationReached -= LocationReached;
        // if there is a dependency set here, update that var in yarn
        if (YarnDependency)
        {
            VariableStorage.TryGetValue(VariableNameInVariableStorage, out bool _);
            VariableStorage.SetValue(VariableNameInVariableStorage, true);
        }
    }
}
