/*
 * Static handlers bound to Yarn dialogue commands by their YarnCommand attribute; the attribute
 * string, not the method name, is what a Yarn script calls. They end named dialogues through
 * GameEvents.endDialogue, hand out quests by id through GameEvents.GiveNewQuest, and switch or aim
 * Cinemachine virtual cameras for dialogue shots.
 */
using Cinemachine;
using UnityEngine;
using Yarn.Unity;

public class YarnFunctions
{
    [YarnCommand("questAccepted")]
    public static void QuestAccepted()
    {
        GameEvents.endDialogue("Mother and Child");
        Debug.Log("QuestAccepted");
    }

    [YarnCommand("endDialogueFirewatcher")]
    public static void EndDialogueFirewatcher()
    {
        GameEvents.endDialogue("Firewatcher");
    }

    [YarnCommand("endDialogueEngineer")]
    public static void EndDialogueEngineer()
    {
        GameEvents.endDialogue("Engineer");
    }
    
    /// <summary>
    /// Lets a script pass any dialogue name instead of a fixed one.
    /// </summary>
    [YarnCommand("endDialogueCustom")]
    public static void enddialogueCustom(string s)
    {
        GameEvents.endDialogue(s);
        Debug.Log("Choice Made");
    }

    [YarnCommand("endDialogueQuestBox")]
    public static void endDialogueQuestBox()
    {
        GameEvents.endDialogue("QuestBox");
        Debug.Log("DIALOGUE OVER");
    }

    [YarnCommand("assignTestQuest1")]
    public static void assignTestQuest1()
    {
        GameEvents.GiveNewQuest("testQuest1");
        Debug.Log("QuestAssigned");
    }

    [YarnCommand("assignTestQuest2")]
    public static void assignTestQuest2()
    {
        GameEvents.GiveNewQuest("testQuest2");
        Debug.Log("QuestAssigned");
    }

    [YarnCommand("assignTTFAFPart1")]
    public static void assignTTFAFPart1()
    {
        GameEvents.GiveNewQuest("TTFAFP1");
        Debug.Log("TTFAFPart1 Accepted");
    }

    [YarnCommand("assignTTFAFPart2")]
    public static void assignTTFAFPart2()
    {
        GameEvents.GiveNewQuest("TTFAFP2");
        Debug.Log("TTFAFPart2 Accepted");
    }

    /// <summary>
    /// Cinemachine makes the highest-priority active virtual camera live, so 11 puts this one above
    /// any at 10 or lower. A null argument only logs.
    /// </summary>
    [YarnCommand("dialogueCameraActivate")]
    public static void dialogueCameraActivate(GameObject dialogueCamera)
    {
        if (dialogueCamera != null)
        {
            dialogueCamera.GetComponent<CinemachineVirtualCamera>().Priority = 11;
        }
        else if (dialogueCamera == null)
        {
            Debug.Log("virt cam is null");
        }
    }

    /// <summary>
    /// Priority 9 drops this camera below any at 10 or higher, so one of those takes over. A null
    /// argument is ignored without a log.
    /// </summary>
    [YarnCommand("dialogueCamerDeactivate")]
    public static void dialogueCameraDeactivate(GameObject dialogueCamera)
    {
        if (dialogueCamera != null)
        {
            dialogueCamera.GetComponent<CinemachineVirtualCamera>().Priority = 9;
        }
    }

    /// <summary>
    /// No null check here: both objects must exist, and the camera object must carry a
    /// CinemachineVirtualCamera.
    /// </summary>
    [YarnCommand("dialogueCameraLook")]
    public static void dialogueCameraLook(GameObject dialogueCamera, GameObject target1)
    {
        dialogueCamera.GetComponent<CinemachineVirtualCamera>().LookAt = target1.transform;
    }
}
