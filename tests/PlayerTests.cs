/*
 * Checks the player state machine, the PlayerMovement controller, health, death and oxygen by
 * driving input actions and reading states, positions and static values. Player builds a settled
 * rig on the ground. The camera's yaw sets the movement frame. The state machine gets walk 2, run
 * 4, sprint 6, crawl 1, crouched 1.5 and a roll of power 8 lasting 0.5 seconds. Rig reads the root
 * state name and, through the private _currentSubState field, the sub-state name. Travel gives
 * straight-line distance over a span, which the speed facts compare against those settings.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using Yarn.Unity;

public class PlayerTests
{
    class Rig
    {
        public GameObject go;
        public PlayerStateMachine psm;
        public CharacterController cc;
        public InputActionReference move = Host.Action("Move"), jump = Host.Action("Jump"), crawl = Host.Action("Crawl"),
            crouch = Host.Action("Crouch"), sprint = Host.Action("Sprint"), aim = Host.Action("Aim");
        public string Root => psm.CurrentState.StateName;
        /// <summary>
        /// Reads a private field by name and yields null when there is no sub-state.
        /// </summary>
        public string Sub => ((PlayerBaseState)Host.Get(psm.CurrentState, "_currentSubState"))?.StateName;
        public Vector3 Pos => go.transform.position;
    }

    /// <summary>The player as the level holds it, standing on the ground, settled.</summary>
    static Rig Player(float cameraYaw = 0, bool underPlayerComponents = false)
    {
        StandIn.Reset();
        Transform parent = null;
        if (underPlayerComponents)
        {
            parent = Host.Make("PlayerComponents").transform;
            parent.gameObject.SetActive(true);
        }
        // InConversation is static, so it is cleared before each rig.
        PlayerStateMachine.InConversation = false;
        Host.Ground();
        var camera = Host.Make("Camera");
        // Pitch 20 with the given yaw; yaw 90 makes forward input move along +x.
        camera.transform.eulerAngles = new Vector3(20, cameraYaw, 0);
        camera.SetActive(true);
        var r = new Rig();
        r.go = Host.Make("Player", new Vector3(0, 1, 0), "Player", parent);
        r.cc = r.go.AddComponent<CharacterController>();
        Host.Box(r.go, new Vector3(1, 0.4f, 2));
        var model = Host.Make("Model", parent: r.go.transform);
        var animator = model.AddComponent<Animator>();
        model.SetActive(true);
        r.psm = Host.Add<PlayerStateMachine>(r.go, ("MovementInputReference", r.move), ("JumpInputReference", r.jump),
            ("CrawlInputReference", r.crawl), ("CrouchRollInputReference", r.crouch), ("SprintInputReference", r.sprint),
            ("AimInputReference", r.aim), ("CameraTransform", camera.transform), ("WalkSpeed", 2f), ("RunSpeed", 4f),
            ("SprintSpeed", 6f), ("CrawlSpeed", 1f), ("CrouchedSpeed", 1.5f), ("RotationSpeed", 10f),
            ("_playerAnimator", animator), ("_maxJumpHeight", 1f), ("_maxJumpTime", 0.5f), ("_rollPower", 8f), ("_rollingTime", 0.5f));
        r.go.AddComponent<PlayerHealthManager>();
        r.go.AddComponent<PlayerInformation>();
        // Oxygen gives 5 seconds, which the fire fact brackets.
        Host.Add<PlayerOxeygenManager>(r.go, ("_timeToDeath", 5f));
        r.go.SetActive(true);
        // 0.2 seconds lets the player settle on the ground before the fact starts.
        StandIn.Run(0.2f);
        return r;
    }

    static float Travel(Rig r, float seconds)
    {
        var start = r.Pos;
        StandIn.Run(seconds);
        return Vector3.Distance(start, r.Pos);
    }

    [Fact]
    public void MovementInputMovesCameraRelativeAtWalkRunAndSprintSpeedAndTurnsThePlayer()
    {
        // Stick input 0.4 reads as Run at walk speed, 2 per second; full stick gives 4 and sprint
        // 6, each measured over one second after a 0.1 second settle.
        var r = Player(cameraYaw: 90);
        Assert.Equal(("Grounded", "Idle"), (r.Root, r.Sub));

        r.move.action.Perform(new Vector2(0, 0.4f));
        StandIn.Run(0.1f);
        Assert.Equal("Run", r.Sub);
        Assert.Equal(2f, Travel(r, 1f), 1);

        r.move.action.Perform(new Vector2(0, 1f));
        StandIn.Run(0.1f);
        var start = r.Pos;
        Assert.Equal(4f, Travel(r, 1f), 1);
        // With camera yaw 90, forward input moves only along +x and turns the player to face +x.
        Assert.Equal(0f, r.Pos.z - start.z, 2);
        Assert.True(Vector3.Angle(r.go.transform.forward, Vector3.right) < 2f);

        r.sprint.action.Press();
        StandIn.Run(0.1f);
        Assert.Equal(6f, Travel(r, 1f), 1);

        r.sprint.action.Release();
        r.move.action.Release();
        StandIn.Run(0.1f);
        Assert.Equal("Idle", r.Sub);
        // Zero travel to two decimals means no drift after release.
        Assert.Equal(0f, Travel(r, 0.5f), 2);
    }

    [Fact]
    public void JumpLeavesTheGroundAndLandsBackInGroundedAndALedgeIsLeftFromRest()
    {
        var r = Player();
        // Jump height 1 over 0.5 seconds lifts the player above 1.1 within 0.1 second and lands it
        // back near height 1 in Grounded within 1.5 seconds more.
        r.jump.action.Press();
        StandIn.Run(0.1f);
        Assert.Equal("Jump", r.Root);
        Assert.False(r.cc.isGrounded);
        Assert.True(r.Pos.y > 1.1f);

        r.jump.action.Release();
        StandIn.Run(1.5f);
        Assert.Equal("Grounded", r.Root);
        Assert.True(r.cc.isGrounded);
        Assert.Equal(1f, r.Pos.y, 1);

        // The 2x2x2 box centred at height 1 has its top at 2. Walking off it from rest must carry
        // the player past z 1.5 in half a second while height drops less than 0.3.
        var ledge = Host.Make("Ledge", new Vector3(0, 1, 0));
        Host.Box(ledge, new Vector3(2, 2, 2));
        ledge.SetActive(true);
        r.go.transform.position = new Vector3(0, 3, 0);
        StandIn.Run(10f);
        float top = r.Pos.y;
        r.move.action.Perform(new Vector2(0, 1f));
        StandIn.Run(0.5f);
        Assert.True(r.Pos.z > 1.5f && top - r.Pos.y < 0.3f);
    }

    [Fact]
    public void CrouchHoldsCrawlTogglesAndBothLeaveForGrounded()
    {
        var r = Player();
        // Crouch is held: pressed gives Stealth/Crouched at controller height 1, released returns
        // to Grounded at 1.75.
        r.crouch.action.Press();
        StandIn.Run(0.1f);
        Assert.Equal(("Stealth", "Crouched"), (r.Root, r.Sub));
        Assert.Equal(1f, r.cc.height);
        r.crouch.action.Release();
        StandIn.Run(0.1f);
        Assert.Equal("Grounded", r.Root);
        Assert.Equal(1.75f, r.cc.height);

        StandIn.Run(0.2f);
        // Crawl toggles: one press gives Stealth/Crawl with the crawling collider on and height
        // 0.1; a release and second press return to Grounded with it off.
        r.crawl.action.Press();
        StandIn.Run(0.1f);
        Assert.Equal(("Stealth", "Crawl"), (r.Root, r.Sub));
        Assert.True(r.psm.CrawlingCollider.enabled);
        Assert.Equal(0.1f, r.cc.height);

        r.crawl.action.Release();
        r.crawl.action.Press();
        StandIn.Run(0.1f);
        Assert.Equal("Grounded", r.Root);
        Assert.False(r.psm.CrawlingCollider.enabled);
    }

    [Fact]
    public void CrouchWhileRunningRollsAlongTheFacingThenCrouches()
    {
        var r = Player();
        r.move.action.Perform(new Vector2(0, 1f));
        StandIn.Run(0.5f);
        // Crouch while running enters Roll on the very next step.
        r.crouch.action.Press();
        StandIn.Step();
        Assert.Equal(("Stealth", "Roll"), (r.Root, r.Sub));
        Assert.True(r.psm.IsRolling);

        var start = r.Pos;
        StandIn.Run(0.4f);
        // Roll power 8 over 0.4 seconds gives about 3.2 along z, the facing, with no x drift; by
        // 0.7 seconds the 0.5 second roll has ended in Crouched.
        Assert.Equal(8f * 0.4f, r.Pos.z - start.z, 0);
        Assert.Equal(0f, r.Pos.x - start.x, 2);

        StandIn.Run(0.3f);
        Assert.Equal(("Stealth", "Crouched"), (r.Root, r.Sub));
        Assert.False(r.psm.IsRolling);
        r.crouch.action.Release();
        StandIn.Run(0.1f);
        Assert.Equal("Grounded", r.Root);
    }

    [Fact]
    public void ConversationWithAnNpcFreezesTheStateMachineUntilItEnds()
    {
        var r = Player(underPlayerComponents: true);
        var input = Host.Input(out var interact);

        var runner = Host.Make("Dialogue Runner");
        var project = ScriptableObject.CreateInstance<YarnProject>();
        project.AddSource("title: Chat\n---\n" + string.Concat(System.Linq.Enumerable.Repeat("Hello there.\n", 150)) + "===\n");
        Host.Add<DialogueRunner>(runner, ("yarnProject", project));
        runner.SetActive(true);

        // The NPC stands 1.5 ahead, and its 3x2x3 trigger with CheckPlayerNear covers the player,
        // so interact starts Chat.
        var npc = Host.Make("Npc", new Vector3(0, 1, 1.5f));
        npc.AddComponent<Pathfinding.RichAI>();
        var talk = Host.Make("Talk", new Vector3(0, 1, 1.5f), parent: npc.transform);
        Host.Box(talk, new Vector3(3, 2, 3), trigger: true);
        talk.AddComponent<CheckPlayerNear>();
        Host.Add<YarnInteractable>(talk, ("inputs", input), ("interactInput", interact), ("conversationStartNode", "Chat"));
        talk.SetActive(true);
        npc.SetActive(true);
        StandIn.Run(0.1f);

        r.move.action.Perform(new Vector2(0, 1f));
        StandIn.Run(0.2f);
        Assert.Equal("Run", r.Sub);
        // Interact sets both conversation flags on the next step; the running player then holds
        // its z for 0.06 seconds.
        interact.action.Press();
        StandIn.Step();
        Assert.True(PlayerStateMachine.InConversation);
        Assert.True(PlayerMovement.inConversation);
        StandIn.Step();
        var talkStart = r.Pos;
        StandIn.Run(0.06f);
        Assert.True(PlayerStateMachine.InConversation);
        Assert.Equal(talkStart.z, r.Pos.z, 3);

        // Three seconds later the conversation has ended, input is back on Gameplay and the NPC
        // faces the player within 5 degrees; the still-held move input resumes Run.
        StandIn.Run(3f);
        Assert.False(PlayerStateMachine.InConversation);
        Assert.Equal("Gameplay", input.currentActionMap.name);
        Assert.True(Vector3.Angle(npc.transform.forward, r.Pos - npc.transform.position) < 5f);
        StandIn.Run(0.1f);
        Assert.Equal("Run", r.Sub);
    }

    [Fact]
    public void DeathIsCountedAndInputNoLongerReachesTheStateMachine()
    {
        var r = Player();
        int deaths = PlayerInformation.Deaths;
        // Health starts at 1, as the equipment fact shows, so one point of damage is fatal and
        // adds one death.
        PlayerHealthManager.HandleDamage(1f);
        Assert.Equal(deaths + 1, PlayerInformation.Deaths);

        // After death, move and crawl presses must not reach the state machine, which stays Idle.
        r.move.action.Perform(new Vector2(0, 1f));
        r.crawl.action.Press();
        StandIn.Run(0.2f);
        Assert.False(r.psm.IsMovementPressed);
        Assert.False(r.psm.IsCrawlToggled);
        Assert.Equal("Idle", r.Sub);
    }

    [Fact]
    public void DisableAndEnableKeepOneSetOfInputCallbacks()
    {
        // One set of callbacks means one crawl press toggles once to true; a doubled set would
        // toggle twice back to false. While disabled, a release and press leave the toggle alone.
        var r = Player();
        r.psm.enabled = false;
        r.psm.enabled = true;
        r.crawl.action.Press();
        Assert.True(r.psm.IsCrawlToggled);

        r.psm.enabled = false;
        r.crawl.action.Release();
        r.crawl.action.Press();
        Assert.True(r.psm.IsCrawlToggled);
    }

    [Fact]
    public void EquipmentChangesHealthButRemovingItNeverLeavesLessThanOne()
    {
        var r = Player();
        var health = r.go.GetComponent<PlayerHealthManager>();
        // Base health 1 plus 2 is 3, minus 1 is 2, and removing 5 more stops at 1 instead of -3.
        health.AddingEquipment(2f);
        Assert.Equal(3f, PlayerHealthManager.Health);
        health.RemovingEquipment(1f);
        Assert.Equal(2f, PlayerHealthManager.Health);
        health.RemovingEquipment(5f);
        Assert.Equal(1f, PlayerHealthManager.Health);
    }

    [Fact]
    public void PlayerMovementStandsOnALedgeWalksOffCameraRelativeLandsOnTheGroundAndStopsInConversation()
    {
        StandIn.Reset();
        Host.Ground();
        var ledge = Host.Make("Ledge", new Vector3(0, 1, 0));
        Host.Box(ledge, new Vector3(2, 2, 2));
        ledge.SetActive(true);
        var move = Host.Action("Move");
        // Starting at height 5 over the 2-unit ledge, the player settles at height 3 within six
        // seconds.
        var player = Host.WalkingPlayer(new Vector3(0, 5, 0), 4f, move, cameraYaw: 90);
        StandIn.Run(6f);
        Assert.Equal(3f, player.transform.position.y, 2);

        // Forward input with yaw 90 moves along +x at 4 per second. In the first half second
        // height stays between 2.7 and 3, and after one second x is near 4 with z unchanged and
        // the player facing +x.
        move.action.Perform(new Vector2(0, 1));
        StandIn.Run(0.5f);
        Assert.InRange(player.transform.position.y, 2.7f, 3f);
        StandIn.Run(0.5f);
        Assert.Equal(4f, player.transform.position.x, 0);
        Assert.Equal(0f, player.transform.position.z, 2);
        Assert.True(Vector3.Angle(player.transform.forward, Vector3.right) < 1f);

        // inConversation stops horizontal motion, but the player still falls to ground height 1.
        PlayerMovement.inConversation = true;
        StandIn.Step();
        var talkStart = player.transform.position;
        StandIn.Run(2f);
        Assert.Equal(talkStart.x, player.transform.position.x, 3);
        Assert.Equal(1f, player.transform.position.y, 2);
        // Cleared because the flag is static.
        PlayerMovement.inConversation = false;
    }

    [Fact]
    public void AfterTheFireStartsOxygenRunsOutAndKillsThePlayer()
    {
        var r = Player();
        int deaths = PlayerInformation.Deaths;
        StandIn.Run(1f);
        // Fire starts one second in; with 5 seconds to death there is no death 4.8 seconds later,
        // one by 5.2, and health ends at or below zero.
        GameEvents.StartFire();
        StandIn.Run(4.8f);
        Assert.Equal(deaths, PlayerInformation.Deaths);
        StandIn.Run(0.4f);
        Assert.Equal(deaths + 1, PlayerInformation.Deaths);
        Assert.True(PlayerHealthManager.Health <= 0);
    }
}
