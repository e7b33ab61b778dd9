/*
 * Quest goal tracking how many of ThingToObtain the player holds: collection events add, removal
 * events subtract, and each change re-checks completion against RequiredAmount. On completion,
 * when YarnDependency is set, the named dialogue variable is set to true.
 */
using UnityEngine;

public class GenericFetchGoal : QuestGoal
{
    public string ThingToObtain;

    public override void Initialize()
    {
        base.Initialize();
        VariableStorage = FindObjectOfType<QuatelixVariableStorage>();
        GameEvents.ItemCollected += ItemsObtained;
        GameEvents.ItemRemoved += ItemsDropped;
    }

    protected override void EvaluateGoal()
    {
        base.EvaluateGoal();
        if (CurrentAmount >= RequiredAmount)
        {
            Complete();
        }
    }

    void ItemsObtained(string item, int amount)
    {
        if (item == ThingToObtain)
        {
            CurrentAmount += amount;
            EvaluateGoal();
        }
    }

    void ItemsDropped(string item, int amount)
    {
        if (item == ThingToObtain)
        {
            // Drops lower the count, so with RequiredAmount 5, collecting 3, dropping 1 and then
            // collecting 3 completes the goal at 5.
            CurrentAmount -= amount;
            EvaluateGoal();
        }
    }

    protected override void Complete()
    {
        base.Complete();
        // if there is a dependency set here, update that var in yarn
        if (YarnDependency)
        {
            VariableStorage.TryGetValue(VariableNameInVariableStorage, out bool _);
            VariableStorage.SetValue(VariableNameInVariableStorage, true);
        }
    }
}
