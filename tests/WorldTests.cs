/*
 * Covers world interactions, each test in its own fresh scene: trigger-range prompts and piles,
 * sound events from knocks, noise hearing, equipment selection and melee, the fishing net, fire
 * spread with fog, and the camera components. Player presence is tested by moving a tagged Player
 * object in and out of trigger boxes and stepping. Input is driven by pressing or performing
 * actions made by Host. Timing is checked by advancing StandIn with Run and comparing values or
 * events just before and after the expected moment.
 */
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using Xunit;

public class WorldTests
{
    /// <summary>
    /// Returns an active, Player-tagged object with a CharacterController at the given position.
    /// </summary>
    static GameObject Player(Vector3 position)
    {
        var player = Host.Make("Player", position, "Player");
        player.AddComponent<CharacterController>();
        player.SetActive(true);
        return player;
    }

    /// <summary>
    /// Runs body while recording every SoundListenersNotified call with its sound name and
    /// position. The listener is removed in finally, so later tests do not hear through it.
    /// </summary>
    static List<(string sound, Vector3 at)> ListenForSounds(System.Action body)
    {
        var heard = new List<(string, Vector3)>();
        GameEvents.SoundNotifier listener = (sound, at) => heard.Add((sound, at));
        GameEvents.SoundListenersNotified += listener;
        try { body(); }
        finally { GameEvents.SoundListenersNotified -= listener; }
        return heard;
    }

    [Fact]
    public void PromptCanvasAndPlayerNearFollowThePlayerInAndOut()
    {
        StandIn.Reset();
        var npc = Host.Make("Npc", new Vector3(0, 1, 5));
        Host.Box(npc, new Vector3(3, 2, 3), trigger: true);
        var canvas = npc.AddComponent<Canvas>();
        canvas.enabled = false;
        Host.Add<NPCInteract>(npc, ("_commandsPromptCanvas", canvas));
        var near = npc.AddComponent<CheckPlayerNear>();
        npc.SetActive(true);
        var player = Player(new Vector3(0, 1, -5));

        // At z -5 the player is outside the NPC's box. Moving to z 4 enables the prompt canvas and
        // playerNear, and moving back clears both.
        StandIn.Step();
        Assert.False(canvas.enabled);
        player.transform.position = new Vector3(0, 1, 4);
        StandIn.Step();
        Assert.True(canvas.enabled);
        Assert.True(near.playerNear);
        player.transform.position = new Vector3(0, 1, -5);
        StandIn.Step();
        Assert.False(canvas.enabled);
        Assert.False(near.playerNear);
    }

    [Fact]
    public void PileGivesOnlyWhileThePlayerIsNearSwapsItsMeshesAndSpawnerPlacesOnePrefab()
    {
        StandIn.Reset();
        var interact = Host.Action("Interact");
        var full = Host.Make("Full");
        var empty = Host.Make("Empty");
        full.SetActive(false);
        empty.SetActive(true);
        var pile = Host.Make("Pile", new Vector3(0, 1, 5));
        Host.Box(pile, new Vector3(3, 2, 3), trigger: true);
        // Before activation full is inactive and empty is active. Activating the pile inverts
        // that, so it starts showing full and hiding empty.
        Host.Add<CollectablePile>(pile, ("InteractInput", interact), ("_itemContainedHere", "Berries"), ("_randomAmount", true),
            ("_meshesToTurnOff", new[] { full }), ("_meshesToTurnOn", new[] { empty }));
        pile.SetActive(true);
        Assert.True(full.activeSelf);
        Assert.False(empty.activeSelf);
        var player = Player(new Vector3(0, 1, -5));

        var collected = new List<(string, int)>();
        GameEvents.InventoryChange handler = (item, amount) => collected.Add((item, amount));
        GameEvents.ItemCollected += handler;
        try
        {
            // Pressing while far gives nothing. Near the pile, two presses yield a single
            // ItemCollected of 1 to 3 Berries, so the pile gives only once, and the meshes are
            // swapped.
            StandIn.Step();
            interact.action.Press();
            interact.action.Release();
            Assert.Empty(collected);
            player.transform.position = new Vector3(0, 1, 5);
            StandIn.Step();
            interact.action.Press();
            interact.action.Release();
            interact.action.Press();
            Assert.Single(collected);
            Assert.Equal("Berries", collected[0].Item1);
            Assert.InRange(collected[0].Item2, 1, 3);
            Assert.False(full.activeSelf);
            Assert.True(empty.activeSelf);
        }
        finally { GameEvents.ItemCollected -= handler; }

        // Both prefabs are registered as assets, and the spawner creates exactly one clone of one
        // of them at its own position (3, 0, 4).
        var prefabs = new[] { "Rock", "Bush" }.Select(n => { var p = Host.Make(n); StandIn.Asset(p); return p; }).ToArray();
        var spawner = Host.Make("Spawner", new Vector3(3, 0, 4));
        Host.Add<CollectablePileSpawn>(spawner, ("_allowedToSpawn", prefabs));
        spawner.SetActive(true);
        var spawned = new[] { "Rock(Clone)", "Bush(Clone)" }.Select(GameObject.Find).Where(g => g != null).ToList();
        Assert.Single(spawned);
        Assert.Equal(new Vector3(3, 0, 4), spawned[0].transform.position);
    }

    [Fact]
    public void WallKnockAndKnockOverSoundOnlyWithThePlayerNearAndTheKnockOverOnce()
    {
        StandIn.Reset();
        Host.Ground();
        var interact = Host.Action("Interact");
        var wall = Host.Make("Wall", new Vector3(0, 1, 5));
        Host.Box(wall, new Vector3(3, 2, 3), trigger: true);
        Host.Add<WallKnock>(wall, ("_interactReference", interact));
        wall.SetActive(true);
        var stack = Host.Make("Stack", new Vector3(10, 1, 5));
        Host.Box(stack, new Vector3(3, 2, 3), trigger: true);
        Rigidbody Item(string name, float y)
        {
            var item = Host.Make(name, new Vector3(10, y, 5));
            var rb = item.AddComponent<Rigidbody>();
            rb.isKinematic = true;
            item.SetActive(true);
            return rb;
        }
        var top = Item("Top", 2f);
        var middle = Item("Middle", 1f);
        Host.Add<KnockOver>(stack, ("_interactReference", interact), ("_topItemRb", top), ("_middleItemRb", middle), ("_knockOverForce", 2f));
        stack.SetActive(true);
        var player = Player(new Vector3(0, 1, -5));
        StandIn.Step();

        // Pressing while far from the wall makes no sound. Near it, one press gives one Wall Knock
        // at the wall's position.
        var heard = ListenForSounds(() =>
        {
            interact.action.Press();
            interact.action.Release();
            player.transform.position = new Vector3(0, 1, 5);
            StandIn.Step();
            interact.action.Press();
            interact.action.Release();
        });
        Assert.Equal(new[] { ("Wall Knock", new Vector3(0, 1, 5)) }, heard);

        // Two presses at the stack produce a single Items Falling sound at the stack. Both bodies
        // become non-kinematic, and the top one moves at (0, 0, 2), matching _knockOverForce of 2
        // along z.
        heard = ListenForSounds(() =>
        {
            player.transform.position = new Vector3(10, 1, 5);
            StandIn.Step();
            interact.action.Press();
            interact.action.Release();
            interact.action.Press();
            interact.action.Release();
        });
        Assert.Equal(new[] { ("Items Falling", new Vector3(10, 1, 5)) }, heard);
        Assert.False(top.isKinematic);
        Assert.False(middle.isKinematic);
        Assert.Equal(new Vector3(0, 0, 2), top.velocity);
    }

    [Fact]
    public void ListenForNoiseHearsOnlyAFastPlayerWithinFifteenUnits()
    {
        // Each call resets the world, builds a walking player at the origin with the given speed
        // and a Guard at the given distance along x, walks forward for half a second and returns
        // the log.
        string Listen(float speed, float distance)
        {
            StandIn.Reset();
            Host.Ground();
            var move = Host.Action("Move");
            Host.WalkingPlayer(new Vector3(0, 1, 0), speed, move);
            var listener = Host.Make("Guard", new Vector3(distance, 1, 0));
            listener.AddComponent<ListenForNoise>();
            listener.SetActive(true);
            move.action.Perform(new Vector2(0, 1));
            return Host.Capture(() => StandIn.Run(0.5f));
        }

        // Speed 6 at 10 units is heard; speed 3 at 10 units or speed 6 at 20 units is not. So
        // hearing needs both enough speed and a distance somewhere between 10 and 20.
        Assert.Contains("I HEAR YOU WALKING", Listen(6f, 10f));
        Assert.DoesNotContain("I HEAR YOU WALKING", Listen(3f, 10f));
        Assert.DoesNotContain("I HEAR YOU WALKING", Listen(6f, 20f));
    }

    [Fact]
    public void DPadSelectsTheHeldItemAndOnlyTheKnifeDamagesTheTargetInReachOncePerCooldown()
    {
        StandIn.Reset();
        var dpad = Host.Action("DPad");
        var melee = Host.Action("Melee");
        var player = Host.Make("Player", new Vector3(0, 1, 0), "Player");
        player.AddComponent<CharacterController>();
        Host.Box(player, new Vector3(1, 2, 3), trigger: true);
        // Four slots: the Knife and Net children plus two null slots, and each null slot is
        // labelled Empty.
        var tools = new[] { "Knife", "Net" }.Select(n => { var t = Host.Make(n, parent: player.transform); t.SetActive(true); return t; })
            .Concat(new GameObject[] { null, null }).ToArray();
        var texts = Enumerable.Range(0, 4).Select(i => { var t = Host.Make("Slot" + i); t.SetActive(true); return t.AddComponent<TextMeshProUGUI>(); }).ToArray();
        Host.Add<PlayerEquipmentManager>(player, ("_equippedToolsOrWeapons", tools), ("_selectionOptions", texts), ("DPadInputs", dpad));
        Host.Add<PlayerMelee>(player, ("_meleeReference", melee));
        player.SetActive(true);
        var enemy = Host.Make("Enemy", new Vector3(0, 1, 1), "Enemy");
        Host.Box(enemy, Vector3.one);
        var health = Host.Add<NPCHealthManager>(enemy, ("_maxHealth", 10f));
        enemy.SetActive(true);
        StandIn.Step();

        // After the first step the first slot is held and the other tool is hidden.
        Assert.Equal(tools[0], PlayerEquipmentManager.CurrentlyHeldToolOrWeapon);
        Assert.False(tools[1].activeSelf);
        Assert.Equal(new[] { "Knife", "Net", "Empty", "Empty" }, texts.Select(t => t.text));

        // Two quick presses land one hit of 2, taking health from 10 to 8. After 0.9 seconds
        // another press lands, taking it from 8 to 6.
        melee.action.Press();
        melee.action.Press();
        Assert.Equal(8f, health.Health);
        StandIn.Run(0.9f);
        melee.action.Press();
        Assert.Equal(6f, health.Health);

        // DPad right selects slot 1: the Net is held and shown, the Knife is hidden, and only slot
        // 1's text is red. Melee with the Net held does no damage.
        dpad.action.Perform(new Vector2(1, 0));
        Assert.Equal(tools[1], PlayerEquipmentManager.CurrentlyHeldToolOrWeapon);
        Assert.True(tools[1].activeSelf);
        Assert.False(tools[0].activeSelf);
        Assert.Equal(new[] { Color.white, Color.red, Color.white, Color.white }, texts.Select(t => t.color));
        StandIn.Run(0.9f);
        melee.action.Press();
        Assert.Equal(6f, health.Health);

        // After the player is destroyed, a DPad press changes nothing and slot 1 stays red.
        UnityEngine.Object.Destroy(player);
        StandIn.Step();
        dpad.action.Perform(new Vector2(0, 1));
        Assert.Equal(Color.red, texts[1].color);
    }

    [Fact]
    public void NetChargesWhileHeldIsThrownOnlyWhenHeldCatchesAFishAndReturnsToThePlayer()
    {
        StandIn.Reset();
        Host.Ground();
        var tool = Host.Action("Tool");
        var dpad = Host.Action("DPad");
        var player = Host.Make("Player", new Vector3(0, 1, 0), "Player");
        player.AddComponent<CharacterController>();
        var hand = Host.Make("Hand", new Vector3(0, 1, 1), parent: player.transform);
        var knife = Host.Make("Knife", parent: hand.transform);
        knife.SetActive(true);
        var net = Host.Make("Net", new Vector3(0, 1, 1), parent: hand.transform);
        var rb = net.AddComponent<Rigidbody>();
        var collider = net.AddComponent<MeshCollider>();
        collider.size = new Vector3(0.3f, 0.3f, 0.3f);
        collider.isTrigger = true;
        Host.Add<FishingNetBehaviour>(net, ("ToolActionReference", tool));
        net.SetActive(true);
        hand.SetActive(true);
        var texts = Enumerable.Range(0, 4).Select(i => Host.Make("Slot" + i).AddComponent<TextMeshProUGUI>()).ToArray();
        Host.Add<PlayerEquipmentManager>(player, ("_equippedToolsOrWeapons", new[] { knife, net, null, null }), ("_selectionOptions", texts), ("DPadInputs", dpad));
        player.SetActive(true);
        var fish = Host.Make("Fish", new Vector3(0, 0.5f, 8), "Fish");
        Host.Box(fish, Vector3.one, trigger: true);
        fish.SetActive(true);
        StandIn.Step();

        // The net is switched on again after the first step. With the Knife held, a tool press
        // does not throw it: it stays under the hand with zero velocity.
        net.SetActive(true);
        tool.action.Press();
        StandIn.Step();
        tool.action.Release();
        Assert.Equal(hand.transform, net.transform.parent);
        Assert.Equal(Vector3.zero, rb.velocity);

        // After selecting the net, holding Tool for 2 seconds throws it on release: it is
        // unparented and moves up and forward. With precision 0 both sides are rounded to whole
        // numbers before comparing, so this only pins each speed to the nearest unit.
        dpad.action.Perform(new Vector2(1, 0));
        tool.action.Press();
        StandIn.Run(2f);
        tool.action.Release();
        Assert.Null(net.transform.parent);
        Assert.Equal(5.5f, rb.velocity.z, 0);
        Assert.Equal(5.5f, rb.velocity.y, 0);

        // Within the next 2 seconds the net reaches the Fish trigger at z 8. The fish is
        // destroyed, which Unity's == null reports, and _fishCaught is 1.
        StandIn.Run(2f);
        Assert.True(fish == null);
        Assert.Equal(1, Host.Get(net.GetComponent<FishingNetBehaviour>(), "_fishCaught"));

        // Walking onto the net's x and z returns it to the hand at local zero.
        player.transform.position = new Vector3(net.transform.position.x, 1, net.transform.position.z);
        StandIn.Step();
        Assert.Equal(hand.transform, net.transform.parent);
        Assert.Equal(Vector3.zero, net.transform.localPosition);

        // A one-step charge gives a short throw, and the net comes back once the player stands
        // where it lies.
        tool.action.Press();
        StandIn.Step();
        tool.action.Release();
        StandIn.Run(0.2f);
        player.transform.position = net.transform.position;
        StandIn.Run(0.5f);
        Assert.Equal(hand.transform, net.transform.parent);
        Assert.Equal(Vector3.zero, net.transform.localPosition);
    }

    [Fact]
    public void FireStartsAtTheSpawnPointSpreadsToNearNeighboursAndThickensTheFog()
    {
        StandIn.Reset();
        var profile = ScriptableObject.CreateInstance<VolumeProfile>();
        var fog = profile.Add<Fog>();
        var fogObject = Host.Make("Fog");
        Host.Add<FireTimer>(fogObject, ("_fogProfile", profile), ("_smokeBuildUpTimer", 10f));
        fogObject.SetActive(true);
        // The fog profile's meanFreePath is 500 once FireTimer is active.
        Assert.Equal(500f, fog.meanFreePath.value);

        FireSpread Spawn(Vector3 at)
        {
            var go = Host.Make("FireSpawn", at, "FireSpawn");
            var spread = go.AddComponent<FireSpread>();
            go.SetActive(true);
            return spread;
        }
        // Fire spawn points sit at the origin, 8 units along x and 30 units along z, and the
        // manager places the fire prefab at the first one.
        var start = Spawn(Vector3.zero);
        var near = Spawn(new Vector3(8, 0, 0));
        var far = Spawn(new Vector3(0, 0, 30));
        var fire = Host.Make("Fire");
        StandIn.Asset(fire);
        var manager = Host.Make("QuestSpawnManager");
        Host.Add<QuestSpawnManager>(manager, ("_firePrefab", fire), ("fireSpawnLocation", start.transform));
        manager.SetActive(true);

        // Lists the positions of every Fire(Clone) transform in the scene.
        static List<Vector3> Fires() => Object.FindObjectsOfType<Transform>().Where(t => t.name == "Fire(Clone)").Select(t => t.position).ToList();
        StandIn.Run(2f);
        // After 2 seconds meanFreePath has dropped at about 49.5 per second, so it lies between
        // 500 − 99 = 401 and 500 − 94.05 = 405.95.
        Assert.InRange(fog.meanFreePath.value, 500f - 49.5f * 2f, 500f - 49.5f * 1.9f);
        StandIn.Run(3.1f);
        // By 5.1 seconds one fire stands at the origin. It is still alone at 17.9 seconds, and the
        // neighbour 8 units away has caught by 18.3. The point 30 units away never starts, even 30
        // seconds later.
        Assert.Equal(new[] { Vector3.zero }, Fires());
        StandIn.Run(12.8f);
        Assert.Single(Fires());
        StandIn.Run(0.4f);
        Assert.Equal(new[] { Vector3.zero, new Vector3(8, 0, 0) }, Fires());
        StandIn.Run(30f);
        Assert.Equal(2, Fires().Count);
        Assert.False(far.fireStarted);
    }

    [Fact]
    public void ThirdPersonCameraOrbitsAtItsDistanceAndClampsTheTilt()
    {
        StandIn.Reset();
        var look = Host.Action("Look");
        var target = Host.Make("Target", new Vector3(2, 1.5f, 2));
        target.SetActive(true);
        // The camera starts 5 units behind the target along z, and that orbit distance is kept
        // throughout.
        var camera = Host.Make("Camera", new Vector3(2, 1.5f, -3));
        Host.Add<ThirdPersonCamera>(camera, ("cameraTarget", target.transform), ("cameraInput", look));
        camera.SetActive(true);

        // A tilt input of 100 is clamped to 60 degrees, and -50 then gives 330, that is -30. A yaw
        // input of 2 for one step turns 10 degrees, and releasing keeps both angles.
        look.action.Perform(new Vector2(0, 100));
        StandIn.Step();
        Assert.Equal(60f, camera.transform.eulerAngles.x, 1);
        Assert.Equal(5f, Vector3.Distance(camera.transform.position, target.transform.position), 2);
        look.action.Perform(new Vector2(0, -50));
        StandIn.Step();
        Assert.Equal(330f, camera.transform.eulerAngles.x, 1);
        Assert.Equal(5f, Vector3.Distance(camera.transform.position, target.transform.position), 2);
        look.action.Perform(new Vector2(2, 0));
        StandIn.Step();
        look.action.Release();
        StandIn.Step();
        Assert.Equal(330f, camera.transform.eulerAngles.x, 1);
        Assert.Equal(10f, camera.transform.eulerAngles.y, 1);
        Assert.Equal(5f, Vector3.Distance(camera.transform.position, target.transform.position), 2);

        // Every gizmo line drawn ends on the 5-unit orbit.
        StandIn.DrawGizmos();
        Assert.All(StandIn.GizmoLines, l => Assert.Equal(5f, Vector3.Distance(l.to, target.transform.position), 2));
    }

    [Fact]
    public void CameraTargetFollowsXAndZAndEasesTheHeight()
    {
        StandIn.Reset();
        var player = Player(new Vector3(4, 2, 6));
        var smoother = Host.Make("CameraTarget");
        Host.Add<CameraTargetSmoother>(smoother, ("_smoothSpeed", 1f));
        smoother.SetActive(true);
        StandIn.Step();
        var p = smoother.transform.position;
        // x and z copy the player's 4 and 6 at once. y eases from 0 toward 2.539: the first step
        // covers 0.02 of the gap (0.05078), and after 10 seconds it rounds to 2.5 at one decimal.
        Assert.Equal((4f, 6f), (p.x, p.z));
        Assert.Equal(2.539f * 0.02f, p.y, 3);
        StandIn.Run(10f);
        Assert.Equal(2.539f, smoother.transform.position.y, 1);
    }

    [Fact]
    public void FreeLookAxisReturnsToTheTopAfterThreeSecondsWithoutInputAndInputStopsIt()
    {
        StandIn.Reset();
        var move = Host.Action("Move");
        var look = Host.Action("Look");
        var rig = Host.Make("FreeLook");
        var freeLook = rig.AddComponent<CinemachineFreeLook>();
        freeLook.m_YAxis.Value = 0.2f;
        Host.Add<CinemachineInputProvider>(rig, ("XYAxis", look));
        Host.Add<CameraController>(rig, ("CameraInputReference", look), ("MovementInputReference", move));
        rig.SetActive(true);

        // The vertical axis starts at 0.2. After a brief move it is unchanged at 2.9 seconds and
        // has risen above 0.3 by 3.4 seconds.
        move.action.Perform(new Vector2(0, 1));
        move.action.Release();
        StandIn.Run(2.9f);
        Assert.Equal(0.2f, freeLook.m_YAxis.Value, 3);
        StandIn.Run(0.5f);
        Assert.True(freeLook.m_YAxis.Value > 0.3f);
        // Look input holds the axis where it is for the next second, and after release it reaches
        // exactly 1 within 5 seconds.
        look.action.Perform(new Vector2(1, 0));
        float stopped = freeLook.m_YAxis.Value;
        StandIn.Run(1f);
        Assert.Equal(stopped, freeLook.m_YAxis.Value, 3);
        look.action.Release();
        StandIn.Run(5f);
        Assert.Equal(1f, freeLook.m_YAxis.Value);
    }

    [Fact]
    public void LookAtCameraTurnsAwayFromTheMainCamera()
    {
        StandIn.Reset();
        Host.Make("Main Camera", new Vector3(0, 0, -10)).SetActive(true);
        var sign = Host.Make("Sign", new Vector3(10, 0, 0));
        sign.AddComponent<LookAtCamera>();
        sign.SetActive(true);
        StandIn.Step();
        // With the sign at (10, 0, 0) and the camera at (0, 0, -10), the camera-to-sign direction
        // is (10, 0, 10). A forward along it means the sign faces away from the camera.
        Assert.True(Vector3.Angle(sign.transform.forward, new Vector3(10, 0, 10)) < 0.1f);
    }
}
