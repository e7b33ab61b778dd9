/*
 * Tracks a quest made of goals: Initialize resets completion, initializes each goal and subscribes
 * to its event, so any goal change rechecks all goals and reports the quest when every one is
 * done.
 */
using System.Collections.Generic;
using UnityEngine;
using Yarn.Unity;

//Will check if quest is completed.
public class Quest : ScriptableObject
{
  [Header("Info")]
  public Info StaticInfo;


  public List<QuestGoal> Goals;

  public bool Completed { get; protected set; }

  [System.Serializable]
  public struct Info
  {
    public string QuestName;
    public string QuestDescription;
    public float TimerSeconds;
    public bool MainQuest;

  }

  //yarn dependancies
  public bool QuestAvailable { get; protected set; }


  public void Initialize()
  {
    Completed = false;
    foreach (var goal in Goals)
    {
      goal.Initialize();
      // Must follow goal.Initialize, which replaces the event and would drop this listener.
      goal.GoalCompletedStatus.AddListener(() => { CheckGoals(); }); 
    }
  }

  //If quest is completed
  private void CheckGoals()
  {
    Completed = Goals.TrueForAll(g => g.Completed);

    if(Completed)
    {
            Debug.Log("questcomplete");
      GameEvents.CompleteQuest(this);
    }
  }

  }
