/*
 * Quest goal that counts builds of ThingToBuild reported by GameEvents and completes once the
 * count reaches RequiredAmount. Completion stops listening and, when YarnDependency is set, writes
 * true to the named dialogue variable.
 */
using UnityEngine;

public class GenericBuildGoal : QuestGoal
{
    public string ThingToBuild;

    public override void Initialize()
    {
        base.Initialize();
        VariableStorage = FindObjectOfType<QuatelixVariableStorage>();
        GameEvents.SomethingWasBuilt += ObjectBuilt;
    }

    protected override void EvaluateGoal()
    {
        base.EvaluateGoal();
        if (CurrentAmount >= RequiredAmount)
        {
            Complete();
        }
    }

    /// <summary>
    /// Amounts add up across events: with RequiredAmount 3, a build of 2 followed by a build of 1
    /// completes the goal on the second.
    /// </summary>
    void ObjectBuilt(string item, int amount)
    {
        if (item == ThingToBuild)
        {
            CurrentAmount += amount;
            EvaluateGoal();
        }
    }

    protected override void Complete()
    {
        base.Complete();
        GameEvents.SomethingWasBuilt -= ObjectBuilt;
        // if there is a dependency set here, update that var in yarn
        if (YarnDependency)
        {
            VariableStorage.TryGetValue(VariableNameInVariableStorage, out bool _);
            VariableStorage.SetValue(VariableNameInVariableStorage, true);
        }
    }
}
