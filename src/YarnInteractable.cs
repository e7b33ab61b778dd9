/*
 * Lets the player start an NPC's Yarn conversation by pressing the interact action while nearby.
 * Update reads CheckPlayerNear and the input action. StartConversation switches the input map to
 * UI, sets static conversation flags and starts the dialogue; EndConversation, run on the runner's
 * onDialogueComplete event, undoes all of it. While talking, the parent's RichAI is turned toward
 * the player, and quest-completion events choose the node the next conversation starts from. The
 * set_tag command and check_tag function share one static tag.
 */
using Pathfinding;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using Yarn.Unity;

public class YarnInteractable : MonoBehaviour
{
    private DialogueRunner dsYarn;
    private InMemoryVariableStorage variableStorage;

    public string conversationStartNode;
    public bool interactable;
    public bool isCurrentConversation;
    public bool check;

    /// <summary>
    /// Static, so set_tag and check_tag work across all instances: the last SetTag call that passed
    /// its check decides what check_tag returns.
    /// </summary>
    static string myTag;

    CheckPlayerNear checkPlayerNear;
    IAstarAI ai;
    GameObject player;
    Transform playerModel;

    [SerializeField] PlayerInput inputs;
    [SerializeField] InputActionReference interactInput;

    void Awake()
    {
        dsYarn = FindObjectOfType<DialogueRunner>();
        // Every instance adds this listener and hears every dialogue completion; EndConversation
        // filters by isCurrentConversation.
        dsYarn.onDialogueComplete.AddListener(EndConversation); //when DS runner tells the listener the dialogue is over, end conversation w/ NPC
        dsYarn.AddCommandHandler<GameObject>("set_tag", SetTag);
        dsYarn.AddFunction<string>("check_tag", CheckTag);
        checkPlayerNear = this.gameObject.GetComponent<CheckPlayerNear>();
        variableStorage = FindObjectOfType<InMemoryVariableStorage>();
    }

    void OnEnable()
    {
        GameEvents.AQuestWasCompleted += CheckQuestProgress;
    }

    void Start()
    {
        player = GameObject.Find("PlayerComponents");
        playerModel = player.transform.GetChild(0).gameObject.transform;
    }

    void Update()
    {
        // interactable is never cleared when the player walks away, but the playerNear term in the
        // next check still blocks starting a talk from afar.
        if (checkPlayerNear.playerNear && !isCurrentConversation)
        {
            interactable = true;
            check = true;
        }

        if (checkPlayerNear.playerNear && interactable && interactInput.action.WasPerformedThisFrame())
        {
            StartConversation();
        }

        // keeps turning the npc towards the player for the length of the talk
        if (isCurrentConversation)
        {
            rotateTowards(playerModel.position);
        }

    }


    private void StartConversation()
    {
        interactable = false;
        isCurrentConversation = true; //to turn off yarn interactable so other NPCs cant start
        // Switching to the UI map keeps gameplay input away from the player during dialogue;
        // EndConversation switches back to Gameplay.
        inputs.SwitchCurrentActionMap("UI");
        Debug.Log("current map: " + inputs.currentActionMap);
        PlayerMovement.inConversation = true;
        PlayerStateMachine.InConversation = true;
        //sets the npc to rotate towards player
        rotateTowards(playerModel.position);

        dsYarn.StartDialogue(conversationStartNode);

    }

    private void EndConversation()
    {
        // Only the NPC that started the talk restores input and flags; the others ignore the
        // event.
        if (isCurrentConversation)
        {
            inputs.SwitchCurrentActionMap("Gameplay");
            Debug.Log("current map: " + inputs.currentActionMap);
            PlayerMovement.inConversation = false;
            PlayerStateMachine.InConversation = false;
            isCurrentConversation = false;
            interactable = true;

        }
    }


    /// <summary>
    /// Runs on every completed quest; only the completions named below change
    /// conversationStartNode, and others leave it as it was.
    /// </summary>
    private void CheckQuestProgress(Quest quest)
    {
        Debug.Log("Changeconversationnode");
        // The QuestBox check uses this object's tag, while the others use the parent's tag. A
        // missing parent throws at the first parent check.
        if (this.gameObject.tag == "QuestBox")
        {
            if (quest.StaticInfo.QuestName == "testQuest1")
            {
                conversationStartNode = "TestQuest2";
            }
        }

        // Firewatcher and Engineer use the same mapping: TTFAFP1 leads to TTFAFPartTwo and TTFAFP2
        // to TTFAFPartThree.
        if (this.gameObject.transform.parent.tag == "Firewatcher")
        {
            Debug.Log("FirewatcherQuestCheck");
            if (quest.StaticInfo.QuestName == "TTFAFP1")
            {
                conversationStartNode = "TTFAFPartTwo";
            }

            else if (quest.StaticInfo.QuestName == "TTFAFP2")
            {
                conversationStartNode = "TTFAFPartThree";
            }
        }
        if (this.gameObject.transform.parent.tag == "Engineer")
        {
            Debug.Log("EngineerQuestCheck");
            if (quest.StaticInfo.QuestName == "TTFAFP1")
            {
                conversationStartNode = "TTFAFPartTwo";
            }

            else if (quest.StaticInfo.QuestName == "TTFAFP2")
            {
                conversationStartNode = "TTFAFPartThree";
            }
        }
       
    }
    
    public void SetTag(GameObject talker)
    {
        // The tag is stored only if the talker's first child reports the player near, so calls for
        // distant NPCs leave myTag unchanged.
        if (talker.transform.GetChild(0).GetComponent<CheckPlayerNear>().playerNear)
        {
            myTag = talker.gameObject.tag;
            Debug.Log("settag " + myTag);
        }
    }

    public static string CheckTag()
    {
        Debug.Log("returntag " + myTag);
        // Returns null until some SetTag call has passed its check.
        return myTag;
    }

    private void rotateTowards(Vector3 to)
    {
        // The agent is on the parent object; if the parent has no RichAI, the call does nothing.
        // Positions are flattened and the turn eased by deltaTime × 2.25, as in the behaviour-tree
        // nodes.
        if (this.gameObject.transform.parent.GetComponent<RichAI>() != null)
        {
            ai = this.gameObject.transform.parent.GetComponent<RichAI>();

            float angularSpeed = 2.25f;
            var relpos = ai.position;
            var relrot = ai.rotation;
            to = new Vector3(to.x, 0.0f, to.z);
            relpos.y = 0.0f;
            relrot.x = 0.0f;
            relrot.z = 0.0f;
            var targetRotation = Quaternion.LookRotation((to - relpos).normalized);
            ai.rotation = Quaternion.Slerp(relrot, targetRotation, Time.deltaTime * angularSpeed);

            relpos.y = 0.0f;
            relrot.x = 0.0f;
            relrot.z = 0.0f;
        }
    }

    void OnDisable()
    {
        GameEvents.AQuestWasCompleted -= CheckQuestProgress;
    }
}
