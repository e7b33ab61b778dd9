/*
 * Exercises the quest system from goals up to dialogue. Goal ScriptableObjects advance when
 * GameEvents calls are raised, and a quest completes once all its goals do. QuestManager moves
 * quests between its available, active and completed dictionaries as Yarn dialogue assigns them.
 * Talking to an NPC swaps the input map and runs its node, and QuatelixVariableStorage keeps typed
 * variables. Every test builds its own objects through Host after StandIn.Reset, and any handler
 * it adds to a static GameEvents event is removed in a finally block.
 */
using System;
using System.Collections.Generic;
using Cinemachine;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class QuestTests
{
    /// <summary>
    /// Builds a goal of the given type with its RequiredAmount set, and the optional setup delegate
    /// fills the type-specific fields. A null setup leaves those fields at their defaults. The goal
    /// is returned uninitialized, so callers still run Initialize, either directly or through a
    /// Quest.
    /// </summary>
    static T Goal<T>(int required, Action<T> setup = null) where T : QuestGoal
    {
        var goal = ScriptableObject.CreateInstance<T>();
        goal.RequiredAmount = required;
        setup?.Invoke(goal);
        return goal;
    }

    /// <summary>
    /// Makes an uninitialized quest whose Info holds the name that the manager dictionaries and
    /// dialogue key on, plus the main/side flag. The goals array is copied into a new list, and an
    /// empty params list gives a quest with no goals.
    /// </summary>
    static Quest NewQuest(string name, bool main, params QuestGoal[] goals)
    {
        var quest = ScriptableObject.CreateInstance<Quest>();
        quest.StaticInfo = new Quest.Info { QuestName = name, MainQuest = main };
        quest.Goals = new List<QuestGoal>(goals);
        return quest;
    }

    /// <summary>
    /// Clear runs after SetActive(true), so anything present once the component is active is
    /// discarded and the test starts from an empty store.
    /// </summary>
    static QuatelixVariableStorage Storage()
    {
        var go = Host.Make("Variables");
        var storage = go.AddComponent<QuatelixVariableStorage>();
        go.SetActive(true);
        storage.Clear();
        return storage;
    }

    [Fact]
    public void EachGoalAdvancesOnItsEventAndCompletesAtItsAmount()
    {
        // Every test calls StandIn.Reset before building anything, so it works only with the
        // objects it creates itself.
        StandIn.Reset();
        var storage = Storage();
        // The fetch goal needs 3 Feathers, and because YarnDependency is set it writes
        // $hasFeathers into the variable storage once complete.
        var fetch = Goal<GenericFetchGoal>(3, g => { g.ThingToObtain = "Feather"; g.YarnDependency = true; g.VariableNameInVariableStorage = "$hasFeathers"; });
        var build = Goal<GenericBuildGoal>(1, g => g.ThingToBuild = "Shelter");
        var talk = Goal<GenericDialogueGoal>(2, g => g.personToTalkTo = "Engineer");
        var reach = Goal<GenericLocationGoal>(1, g => g.LocationToReach = "Tower");
        // Each goal is initialized by hand because none of them belongs to a quest.
        foreach (QuestGoal goal in new QuestGoal[] { fetch, build, talk, reach }) goal.Initialize();

        // Trace: 2 Feathers leave the fetch goal at 2 of 3, and the 5 Stones match no goal, so the
        // goal is incomplete and the Yarn variable is not yet written. The third Feather reaches 3
        // and sets $hasFeathers to true.
        GameEvents.CollectItem("Feather", 2);
        GameEvents.CollectItem("Stone", 5);
        Assert.False(fetch.Completed);
        Assert.False(storage.Contains("$hasFeathers"));
        GameEvents.CollectItem("Feather", 1);
        Assert.True(fetch.Completed);
        Assert.True(storage.TryGetValue("$hasFeathers", out bool has) && has);
        // Removing a Feather drops the count back to 2 and clears Completed, so completion follows
        // the current amount rather than staying set.
        GameEvents.RemoveItem("Feather", 1);
        Assert.False(fetch.Completed);
        Assert.Equal(2, fetch.CurrentAmount);

        // The dialogue goal needs two endDialogue events for the same person, and after the first
        // one it is still incomplete.
        GameEvents.BuildSomething("Shelter", 1);
        GameEvents.endDialogue("Engineer");
        Assert.False(talk.Completed);
        GameEvents.endDialogue("Engineer");
        GameEvents.ReachLocation("Tower");
        Assert.True(build.Completed && talk.Completed && reach.Completed);
    }

    [Fact]
    public void QuestCompletesWhenAllItsGoalsDo()
    {
        StandIn.Reset();
        var first = Goal<GenericLocationGoal>(1, g => g.LocationToReach = "Dock");
        var second = Goal<GenericLocationGoal>(1, g => g.LocationToReach = "Lighthouse");
        // Only the quest is initialized here, so the test also covers the quest initializing its
        // own goals.
        var quest = NewQuest("Errand", false, first, second);
        quest.Initialize();
        // Collects every quest announced through AQuestWasCompleted, and the handler comes off the
        // static event in finally.
        var completed = new List<Quest>();
        GameEvents.QuestsCompleted handler = completed.Add;
        GameEvents.AQuestWasCompleted += handler;
        try
        {
            GameEvents.ReachLocation("Dock");
            Assert.False(quest.Completed);
            GameEvents.ReachLocation("Lighthouse");
            Assert.True(quest.Completed);
            // The event may fire more than once, but every announcement must carry this quest.
            Assert.NotEmpty(completed);
            Assert.All(completed, q => Assert.Same(quest, q));
        }
        finally { GameEvents.AQuestWasCompleted -= handler; }
    }

    [Fact]
    public void QuestsAssignedInDialogueBecomeActiveAndMoveToCompletedWhenDone()
    {
        StandIn.Reset();
        var mainGoal = Goal<GenericBuildGoal>(1, g => g.ThingToBuild = "Raft");
        var main = NewQuest("testQuest2", true, mainGoal);
        var otherMain = NewQuest("testQuest1", true);
        var side = NewQuest("TTFAFP2", false, Goal<GenericLocationGoal>(1, g => g.LocationToReach = "Ridge"));
        var managerObject = Host.Make("QuestManager");
        // The manager receives its three quests through the _allQuestsInGame field. Quest names
        // are the keys of AvailableQuests, ActiveSideQuests and CompletedQuests.
        var manager = Host.Add<QuestManager>(managerObject, ("_allQuestsInGame", new List<Quest> { main, otherMain, side }));
        managerObject.SetActive(true);
        // The extra node First only runs assignTestQuest1, which selects the main quest named
        // testQuest1, that is otherMain.
        var runner = Host.Runner("Dialogue Runner", extraYarn: "title: First\n---\n<<assignTestQuest1>>\n===\n");

        runner.StartDialogue("First");
        StandIn.Run(0.1f);
        Assert.Equal(otherMain, manager.ActiveQuest);
        // Assigning a second main quest replaces the active one, and the assigned quest stays
        // listed in AvailableQuests.
        runner.StartDialogue("TestQuest2");
        StandIn.Run(0.1f);
        Assert.Equal(main, manager.ActiveQuest);
        Assert.True(manager.AvailableQuests.ContainsKey("testQuest2"));
        // A side quest goes into ActiveSideQuests under its name, while ActiveQuest keeps the main
        // quest.
        runner.StartDialogue("TTFAFPartTwo");
        StandIn.Run(0.1f);
        Assert.Equal(side, manager.ActiveSideQuests["TTFAFP2"]);
        Assert.Equal(main, manager.ActiveQuest);
        // Running the same side node again logs no error and leaves the side quest where it was,
        // so a duplicate assignment is ignored.
        var log = Host.Capture(() => { runner.StartDialogue("TTFAFPartTwo"); StandIn.Run(0.1f); });
        Assert.DoesNotContain("Error", log);
        Assert.Equal(side, manager.AvailableQuests["TTFAFP2"]);
        Assert.Equal(side, manager.ActiveSideQuests["TTFAFP2"]);

        // Building the raft completes testQuest2: ActiveQuest becomes null, and the quest moves
        // into CompletedQuests and out of AvailableQuests. The later TestQuest2 dialogue does not
        // make it active again.
        GameEvents.BuildSomething("Raft", 1);
        Assert.Null(manager.ActiveQuest);
        Assert.Equal(main, manager.CompletedQuests["testQuest2"]);
        Assert.False(manager.AvailableQuests.ContainsKey("testQuest2"));
        runner.StartDialogue("TestQuest2");
        StandIn.Run(0.1f);
        Assert.Null(manager.ActiveQuest);
        // Reaching the ridge completes the side quest and empties ActiveSideQuests. ActivateQuest
        // on that completed name, followed by another Ridge event, still leaves it empty.
        GameEvents.ReachLocation("Ridge");
        Assert.Equal(side, manager.CompletedQuests["TTFAFP2"]);
        Assert.Empty(manager.ActiveSideQuests);
        manager.ActivateQuest("TTFAFP2");
        GameEvents.ReachLocation("Ridge");
        Assert.Empty(manager.ActiveSideQuests);
    }

    /// <summary>
    /// Holds the parts of one talkable NPC: the tagged root, its child talk trigger and the
    /// YarnInteractable on that child.
    /// </summary>
    class Npc
    {
        public GameObject root, talk;
        public YarnInteractable yarn;
    }

    /// <summary>
    /// Builds an NPC whose child talk object has a 3 by 2 by 3 trigger box, a CheckPlayerNear and a
    /// YarnInteractable wired to the shared PlayerInput, interact action and start node. The child
    /// gets its own tag, which is Untagged unless one is given. Both objects are activated, child
    /// first, only after every component is added.
    /// </summary>
    static Npc Talker(string name, string tag, string node, PlayerInput input, InputActionReference interact, Vector3 at, string talkTag = "Untagged")
    {
        var npc = new Npc { root = Host.Make(name, at, tag) };
        npc.talk = Host.Make(name + "Talk", at, talkTag, npc.root.transform);
        Host.Box(npc.talk, new Vector3(3, 2, 3), trigger: true);
        npc.talk.AddComponent<CheckPlayerNear>();
        npc.yarn = Host.Add<YarnInteractable>(npc.talk, ("inputs", input), ("interactInput", interact), ("conversationStartNode", node));
        npc.talk.SetActive(true);
        npc.root.SetActive(true);
        return npc;
    }

    [Fact]
    public void TalkingNearAnNpcRunsItsNodeInTheUiMapAndQuestsAndTagsSteerTheTalk()
    {
        StandIn.Reset();
        var player = Host.PlayerUnderComponents(new Vector3(0, 1, -10));
        var input = Host.Input(out var interact);
        // Greeting sets the tag twice, Firewatcher and then QuestBox, yet the check_tag line is
        // expected to print Firewatcher. Box only assigns testQuest1.
        var runner = Host.Runner("Dialogue Runner", extraYarn:
            "title: Greeting\n---\nFirewatcher: Hello.\n<<set_tag Firewatcher>>\n<<set_tag QuestBox>>\nYou spoke to {check_tag()}.\n===\n" +
            "title: Box\n---\n<<assignTestQuest1>>\n===\n");
        var managerObject = Host.Make("QuestManager");
        Host.Add<QuestManager>(managerObject, ("_allQuestsInGame", new List<Quest> { NewQuest("testQuest1", true, Goal<GenericBuildGoal>(1, g => g.ThingToBuild = "Raft")) }));
        managerObject.SetActive(true);
        var firewatcher = Talker("Firewatcher", "Firewatcher", "Greeting", input, interact, new Vector3(0, 1, 0));
        var box = Talker("QuestBox", "QuestBox", "Box", input, interact, new Vector3(20, 1, 0), "QuestBox");
        StandIn.Step();

        // Pressing interact while the player is outside both talk boxes starts no dialogue.
        interact.action.Press();
        interact.action.Release();
        StandIn.Step();
        Assert.False(runner.IsDialogueRunning);

        player.transform.position = new Vector3(0, 1, 0);
        StandIn.Step();
        // This press stays held until the player stands at the QuestBox, which is why that later
        // step releases before pressing again.
        interact.action.Press();
        // While the conversation runs, input is on the UI map, and the NPC, PlayerMovement and
        // PlayerStateMachine all report being in conversation. Host.Capture gathers the log lines
        // the dialogue prints.
        var log = Host.Capture(() =>
        {
            StandIn.Step();
            Assert.True(runner.IsDialogueRunning);
            Assert.Equal("UI", input.currentActionMap.name);
            Assert.True(firewatcher.yarn.isCurrentConversation && PlayerMovement.inConversation && PlayerStateMachine.InConversation);
            StandIn.Run(0.1f);
        });
        Assert.Contains("Firewatcher: Hello.", log);
        Assert.Contains("You spoke to Firewatcher.", log);
        // Once the dialogue ends everything reverts: the Gameplay map is back and all three
        // conversation flags are false.
        Assert.Equal("Gameplay", input.currentActionMap.name);
        Assert.False(firewatcher.yarn.isCurrentConversation || PlayerMovement.inConversation || PlayerStateMachine.InConversation);

        player.transform.position = new Vector3(20, 1, 0);
        StandIn.Step();
        interact.action.Release();
        interact.action.Press();
        StandIn.Run(0.1f);
        // Building the raft completes the box's quest and moves the box's start node to
        // TestQuest2. Completing quests named TTFAFP1 and then TTFAFP2 advances the Firewatcher to
        // TTFAFPartTwo and then TTFAFPartThree. The quests passed there are fresh instances with
        // only a name and main flag.
        GameEvents.BuildSomething("Raft", 1);
        Assert.Equal("TestQuest2", box.yarn.conversationStartNode);
        GameEvents.CompleteQuest(NewQuest("TTFAFP1", true));
        Assert.Equal("TTFAFPartTwo", firewatcher.yarn.conversationStartNode);
        GameEvents.CompleteQuest(NewQuest("TTFAFP2", false));
        Assert.Equal("TTFAFPartThree", firewatcher.yarn.conversationStartNode);
    }

    [Fact]
    public void YarnCommandsRaiseTheirEventsAndDriveTheDialogueCamera()
    {
        StandIn.Reset();
        var camera = Host.Make("DialogueCam");
        var virtualCamera = camera.AddComponent<CinemachineVirtualCamera>();
        camera.SetActive(true);
        var target = Host.Make("Speaker");
        target.SetActive(true);
        // The All node runs every command in turn, and Off runs the deactivate command on its own.
        var runner = Host.Runner("Dialogue Runner", extraYarn: "title: All\n---\n<<questAccepted>>\n<<endDialogueFirewatcher>>\n" +
            "<<endDialogueEngineer>>\n<<endDialogueCustom Ranger>>\n<<endDialogueQuestBox>>\n<<assignTestQuest1>>\n<<assignTestQuest2>>\n" +
            "<<assignTTFAFPart1>>\n<<assignTTFAFPart2>>\n<<dialogueCameraActivate DialogueCam>>\n<<dialogueCameraLook DialogueCam Speaker>>\n===\n" +
            "title: Off\n---\n<<dialogueCamerDeactivate DialogueCam>>\n===\n");
        // These lists record dialogueEnded and NewQuest payloads, and both handlers come off the
        // static events in finally even if the dialogue throws.
        var ended = new List<string>();
        var given = new List<string>();
        GameEvents.DialogueCompleted onEnded = ended.Add;
        GameEvents.ActivateNewQuest onGiven = given.Add;
        GameEvents.dialogueEnded += onEnded;
        GameEvents.NewQuest += onGiven;
        try
        {
            runner.StartDialogue("All");
            StandIn.Run(0.3f);
        }
        finally
        {
            GameEvents.dialogueEnded -= onEnded;
            GameEvents.NewQuest -= onGiven;
        }
        // questAccepted is expected to report Mother and Child as the ended dialogue. The
        // endDialogue commands report their own names, and endDialogueCustom passes its argument
        // Ranger through. The four assign commands raise NewQuest with the quest names in that
        // order.
        Assert.Equal(new[] { "Mother and Child", "Firewatcher", "Engineer", "Ranger", "QuestBox" }, ended);
        Assert.Equal(new[] { "testQuest1", "testQuest2", "TTFAFP1", "TTFAFP2" }, given);
        // Activation sets the virtual camera's Priority to 11 and its LookAt to the named object's
        // transform, and the Off node brings Priority to 9.
        Assert.Equal(11, virtualCamera.Priority);
        Assert.Equal(target.transform, virtualCamera.LookAt);
        runner.StartDialogue("Off");
        StandIn.Step();
        Assert.Equal(9, virtualCamera.Priority);
    }

    [Fact]
    public void StorageKeepsTypedValuesRefusesBadNamesAndTypesAndRestoresWhatWasSaved()
    {
        StandIn.Reset();
        var storage = Storage();
        storage.SetValue("$gold", 12f);
        storage.SetValue("$name", "Ash");
        storage.SetValue("$met", true);
        // Variable names carry a leading $, so gold without it is neither found nor accepted.
        // Reading a float as a string throws InvalidCastException rather than returning false.
        Assert.True(storage.TryGetValue("$gold", out float gold) && gold == 12f);
        Assert.False(storage.TryGetValue("$missing", out string _));
        Assert.False(storage.Contains("gold"));
        Assert.Throws<ArgumentException>(() => storage.SetValue("gold", 1f));
        Assert.Throws<InvalidCastException>(() => storage.TryGetValue("$gold", out string _));

        // GetAllVariables returns the values split into three groups by type. After Clear they are
        // fed back through SetAllVariables, and every value comes back.
        var (floats, strings, bools) = storage.GetAllVariables();
        storage.Clear();
        Assert.False(storage.Contains("$gold"));
        storage.SetAllVariables(floats, strings, bools);
        Assert.True(storage.TryGetValue("$name", out string name) && name == "Ash");
        Assert.True(storage.TryGetValue("$met", out bool met) && met);

        // OnLoad with nothing saved by OnSave leaves the current values in place. After OnSave,
        // both the later change to $gold and the new $extra are undone by OnLoad: gold is 12 again
        // and $extra is gone.
        storage.OnLoad();
        Assert.True(storage.Contains("$gold"));
        storage.OnSave();
        storage.SetValue("$gold", 99f);
        storage.SetValue("$extra", false);
        storage.OnLoad();
        Assert.True(storage.TryGetValue("$gold", out gold) && gold == 12f);
        Assert.False(storage.Contains("$extra"));
    }
}
