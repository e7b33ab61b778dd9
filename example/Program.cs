// Plays the game from its main menu on the stand-in engine: the host builds the two scenes, clicks
// New Game and gives a fixed script of input, printing the player and the guard once a second.
using System;
using System.IO;
using System.Linq;
using Pathfinding;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;
using Yarn.Unity;

static class Program
{
    /// <summary>
    /// Each action is a bare InputAction with no action map, so its enabled check is always true
    /// and the Perform, Press and Release calls in Main are never ignored.
    /// </summary>
    static readonly InputActionReference Move = Action("Move"), Jump = Action("Jump"), Crawl = Action("Crawl"),
        Crouch = Action("Crouch"), Sprint = Action("Sprint"), Aim = Action("Aim"), Interact = Action("Interact");

    /// <summary>
    /// Both are set by Level and read by Play, so Play needs Level to have run first.
    /// </summary>
    static PlayerStateMachine player;
    static Animator guardAnimator;

    static InputActionReference Action(string name) => InputActionReference.Create(new InputAction(name));

    /// <summary>
    /// Objects start inactive, and each builder switches them on only after Add has set their
    /// fields, children before parents; the parent is set before the position, so the position
    /// given is in world space.
    /// </summary>
    static GameObject Make(string name, Vector3 position, string tag = "Untagged", Transform parent = null)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        go.tag = tag;
        go.transform.SetParent(parent);
        go.transform.position = position;
        return go;
    }

    /// <summary>
    /// Adds the component, then passes each (field, value) pair to StandIn.Set; the names are the
    /// component's own member names, private ones such as _playerAnimator included.
    /// </summary>
    static T Add<T>(GameObject go, params (string field, object value)[] fields) where T : Component
    {
        var component = go.AddComponent<T>();
        foreach (var (field, value) in fields) StandIn.Set(component, field, value);
        return component;
    }

    /// <summary>
    /// Builds the menu scene: a DataPersistanceManager with the file name save.game, an event
    /// system carrying PlayerInput, and a UI document read from UI/MainMenu.uxml beside the
    /// program, whose controller gets that event system and its own Cancel action.
    /// </summary>
    static void MainMenu()
    {
        Add<DataPersistanceManager>(Make("DataPersistanceManager", Vector3.zero), ("fileName", "save.game")).gameObject.SetActive(true);
        var system = Make("EventSystem", Vector3.zero);
        var events = system.AddComponent<EventSystem>();
        system.AddComponent<PlayerInput>();
        system.SetActive(true);
        var menu = Make("MainMenu", Vector3.zero);
        Add<UIDocument>(menu, ("visualTreeAsset", VisualTreeAsset.FromFile(Path.Combine(AppContext.BaseDirectory, "UI", "MainMenu.uxml"))));
        Add<MainMenuUIController>(menu, ("eventSystem", events), ("CancelInputReference", Action("Cancel")));
        menu.SetActive(true);
    }

    static void Level()
    {
        // A 200 by 1 by 200 box centred at y -0.5 puts the ground's top face at y 0.
        var ground = Make("Ground", new Vector3(0, -0.5f, 0));
        ground.AddComponent<BoxCollider>().size = new Vector3(200, 1, 200);
        ground.SetActive(true);

        var camera = Make("Main Camera", new Vector3(0, 3, -6));
        camera.SetActive(true);
        var components = Make("PlayerComponents", Vector3.zero);
        var body = Make("Player", new Vector3(0, 1, 0), "Player", components.transform);
        // Layer 8 is the one selected by the guard's FieldOfView targetMask, 1 << 8 = 256.
        body.layer = 8;
        body.AddComponent<CharacterController>();
        body.AddComponent<BoxCollider>().size = new Vector3(1, 0.4f, 2);
        var model = Make("Model", new Vector3(0, 1, 0), parent: body.transform);
        var animator = model.AddComponent<Animator>();
        model.SetActive(true);
        player = Add<PlayerStateMachine>(body, ("MovementInputReference", Move), ("JumpInputReference", Jump),
            ("CrawlInputReference", Crawl), ("CrouchRollInputReference", Crouch), ("SprintInputReference", Sprint),
            ("AimInputReference", Aim), ("CameraTransform", camera.transform), ("WalkSpeed", 2f), ("RunSpeed", 4f),
            ("SprintSpeed", 6f), ("CrawlSpeed", 1f), ("CrouchedSpeed", 1.5f), ("RotationSpeed", 10f), ("_playerAnimator", animator),
            ("_maxJumpHeight", 1f), ("_maxJumpTime", 0.5f), ("_rollPower", 8f), ("_rollingTime", 0.5f));
        body.AddComponent<PlayerHealthManager>();
        body.AddComponent<PlayerInformation>();
        body.SetActive(true);
        components.SetActive(true);

        var barks = Make("Bark System", Vector3.zero, "Bark System");
        Add<DialogueRunner>(barks, ("yarnProject", YarnProject.FromFiles(Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Dialogue"), "*.yarn"))));
        barks.SetActive(true);

        // At (30, 0, 30) the guard is about 42 units from the player's start at (0, 1, 0), well
        // beyond the 12 unit viewRadius of its cone.
        var guard = Make("Guard", new Vector3(30, 0, 30));
        guard.AddComponent<RichAI>().maxSpeed = 3f;
        var guardBody = Make("Body", guard.transform.position, parent: guard.transform);
        guardBody.AddComponent<Rigidbody>().isKinematic = true;
        var guardModel = Make("Model", guard.transform.position, parent: guardBody.transform);
        guardAnimator = guardModel.AddComponent<Animator>();
        guardModel.SetActive(true);
        guardBody.SetActive(true);
        Make("Spawn", guard.transform.position, parent: guard.transform).SetActive(true);
        var cone = Make("FieldOfView", guard.transform.position + Vector3.up, parent: guard.transform);
        Add<FieldOfView>(cone, ("viewRadius", 12f), ("viewAngle", 90f), ("meshResolution", 0.2f),
            ("targetMask", (LayerMask)(1 << 8)), ("obstacleMask", (LayerMask)(1 << 9)));
        cone.SetActive(true);
        Add<AIBaseTree>(guard, ("player", components), ("distanceThreshold", 2f));
        guard.SetActive(true);

        // The 2 by 2 by 2 trigger centred at (0, 1, 10.5) spans z 9.5 to 11.5, ahead of the
        // player's start at z 0.
        var pile = Make("Woodpile", new Vector3(0, 1, 10.5f));
        var trigger = pile.AddComponent<BoxCollider>();
        trigger.size = new Vector3(2, 2, 2);
        trigger.isTrigger = true;
        Add<CollectablePile>(pile, ("InteractInput", Interact), ("_itemContainedHere", "Wood"), ("_amountIfNotRandom", 2));
        pile.SetActive(true);

        var quests = Make("QuestManager", Vector3.zero);
        Add<QuestManager>(quests, ("_allQuestsInGame", new System.Collections.Generic.List<Quest>()));
        quests.SetActive(true);
    }

    /// <summary>
    /// Counts steps of 0.02 s each, so Play(0.3f) runs 0.3 / 0.02 rounded = 15 steps and Play(1f)
    /// runs 50; a state name that differs across a step is printed straight away.
    /// </summary>
    static void Play(float seconds)
    {
        for (int i = 0; i < Mathf.RoundToInt(seconds / 0.02f); i++)
        {
            string before = player.CurrentState.StateName;
            StandIn.Step();
            if (player.CurrentState.StateName != before)
                Console.WriteLine($"== player {before} -> {player.CurrentState.StateName} at {player.transform.position}");
            // The periodic line fires whenever frameCount is a multiple of 50; the guard's
            // animator shows a dash until its first cross-fade sets currentState.
            if (Time.frameCount % 50 == 0)
                Console.WriteLine($"== t={Time.time:F0}s player {player.CurrentState.StateName} at {player.transform.position}, guard {guardAnimator.currentState ?? "-"}");
        }
    }

    static void Main()
    {
        // The folder is deleted recursively at start, so each run begins without anything a
        // previous run wrote there.
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "stealth-game-example");
        if (Directory.Exists(Application.persistentDataPath)) Directory.Delete(Application.persistentDataPath, true);
        StandIn.Reset();
        // Scenes are registered by asset path but SceneContent is keyed by bare scene name;
        // LoadScene(0) means the first entry, MainMenu.unity.
        StandIn.BuildScenes.AddRange(new[] { "Assets/Scenes/MainMenu.unity", "Assets/Scenes/Level1.unity" });
        StandIn.SceneContent["MainMenu"] = MainMenu;
        StandIn.SceneContent["Level1"] = Level;
        GameEvents.ItemCollected += (item, amount) => Console.WriteLine($"== Collected {amount} x {item}");
        SceneManager.LoadScene(0);
        StandIn.Step();

        Console.WriteLine("== Clicking New Game");
        UnityEngine.Object.FindObjectOfType<MainMenuUIController>().newGameButton.Click();
        Console.WriteLine($"== Loaded scene {SceneManager.GetActiveScene().name}");

        Play(1f);
        // A later Perform on Move while it is still performed raises only performed again, not
        // started, and replaces the value.
        Move.action.Perform(new Vector2(0, 0.4f));
        Play(2f);
        Jump.action.Press();
        Play(0.3f);
        Jump.action.Release();
        Play(0.7f);
        Move.action.Perform(new Vector2(0, 1f));
        Play(1.2f);
        // Release cancels Move and clears its value, so reading it afterwards gives a zero
        // Vector2.
        Move.action.Release();
        Play(0.8f);
        Console.WriteLine("== Interacting");
        // Press and Release fall in the same gap between steps; outside a frame Press marks the
        // action as performed for frame frameCount + 1, so WasPerformedThisFrame can still report
        // it on the next step.
        Interact.action.Press();
        Interact.action.Release();
        Play(4f);
    }
}
