using UnityEngine;

public class GenericDialogueGoal : QuestGoal
{
    public string personToTalkTo;

    public override void Initialize()
    {
        base.Initialize();
        GameEvents.dialogueEnded += dialogueComplete;
    }

    protected override void EvaluateGoal()
    {
        base.EvaluateGoal();
        if (CurrentAmount >= RequiredAmount)
        {
            // base.EvaluateGoal has completed the goal; it stops listening once the count is met.
            GameEvents.dialogueEnded -= dialogueComplete; // If we met our required amount, unsubscribe from the event
        }
    }

    void dialogueComplete(string characterName)
    {
        if (characterName == personToTalkTo)
        {
            CurrentAmount += 1;
            EvaluateGoal();
            Debug.Log("dialoguecompleted");
        }
    }
}
