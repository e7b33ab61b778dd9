/*
 * A static hub of events that lets gameplay scripts signal each other without holding references.
 * Each entry is a delegate type, an event and a static method that raises it. Every raise method
 * first checks the event for null, so calling it with no subscribers does nothing. Because the
 * events are static, subscribers stay attached until they remove themselves, which is why
 * CollectablePile and FireTimer unsubscribe in OnDestroy or OnDisable.
 */
using UnityEngine;

public static class GameEvents
{
    public delegate void DialogueCompleted(string characterName);
    public static event DialogueCompleted dialogueEnded;
    /// <summary>
    /// The log line is written on every call, even when nothing is subscribed.
    /// </summary>
    public static void endDialogue(string characterName)
    {
        Debug.Log("Checking for OR dialogue command");
        if (dialogueEnded != null)
        {
            dialogueEnded(characterName);
        }
    }

    public delegate void InventoryChange(string objName, int amount);
    public static event InventoryChange ItemCollected;
    public static event InventoryChange ItemRemoved;
    /// <summary>
    /// CollectablePile calls this with its item name and amount when the player takes a pile.
    /// </summary>
    public static void CollectItem(string objName, int amount)
    {
        if (ItemCollected != null)
        {
            ItemCollected(objName, amount);
        }
    }
    /// <summary>
    /// Mirrors CollectItem for items leaving the inventory, and uses the same name-and-amount
    /// delegate.
    /// </summary>
    public static void RemoveItem(string objName, int amount)
    {
        if(ItemRemoved != null)
        {
            ItemRemoved(objName, amount);
        }
    }

    public delegate void AwakeNotifier();
    public static event AwakeNotifier SceneAwoken; 
    public static void NotifySceneAwoken()
    {
        if (SceneAwoken != null)
        {
            // Unlike endDialogue, this log is written only when at least one listener is
            // subscribed.
            Debug.Log("I hate everything about scenemanagement");
            SceneAwoken();
        }
    }

    public delegate void ExitStageLeft(string newScene, string oldScene);
    public static event ExitStageLeft SceneChange;
    /// <summary>
    /// Arguments go new scene first, then old scene, matching the delegate.
    /// </summary>
    public static void ChangeScene(string newScene, string oldScene)
    {
        if(SceneChange != null)
        {
            SceneChange(newScene, oldScene);
        }
    }

    public delegate void SoundNotifier(string sound, Vector3 soundOrigin);
    public static event SoundNotifier SoundListenersNotified;
    /// <summary>
    /// KnockOver and WallKnock raise this with a label and the world position the sound comes from.
    /// </summary>
    public static void NotifySoundListeners(string sound, Vector3 soundOrigin)
    {
        Debug.Log("Sound Notificaion");
        if(SoundListenersNotified != null)
        {
            SoundListenersNotified(sound, soundOrigin);
        }
    }

    /// <summary>
    /// FireTimer listens for this to start thickening the fog, and PlayerOxeygenManager to start
    /// lowering the oxygen.
    /// </summary>
    public delegate void FireNotification();
    public static event FireNotification FireStarted;
    public static void StartFire()
    {
        if(FireStarted != null)
        {
            FireStarted();
        }
    }

    public delegate void PlayerBuiltAThing(string objName, int amount);
    public static event PlayerBuiltAThing SomethingWasBuilt;
    public static void BuildSomething(string objName, int amount)
    {
        if(SomethingWasBuilt != null)
        {
            SomethingWasBuilt(objName, amount);
        }
    }

    public delegate void PlayerArrivedAtLocation(string locationName);
    public static event PlayerArrivedAtLocation LocationReached;
    public static void ReachLocation(string locationName)
    {
        if (LocationReached != null)
        {
            LocationReached(locationName);
        }
    }

    public delegate void QuestsCompleted(Quest quest);
    public static event QuestsCompleted AQuestWasCompleted;
    /// <summary>
    /// Passes the Quest object itself, whereas GiveNewQuest identifies a quest only by its name.
    /// </summary>
    public static void CompleteQuest(Quest quest)
    {
        if (AQuestWasCompleted != null)
        {
            AQuestWasCompleted(quest);
        }
    }

    public delegate void ActivateNewQuest(string questName);
    public static event ActivateNewQuest NewQuest;
    public static void GiveNewQuest(string questName)
    {
        if (NewQuest != null)
        {
            NewQuest(questName);
        }
    }

    public delegate void PlayerDeath();
    public static event PlayerDeath PlayerDead;
    public static void KillPlayer()
    {
        if (PlayerDead != null)
        {
            PlayerDead();
        }
    }
}
