/*
 * Drives guard and companion behaviour trees frame by frame and checks node states, animator
 * states, positions and log text. Node sets private fields on a fresh node by name, and Composite
 * fills a selector or sequencer with children in order. Guard and Companion host a tree on a
 * BehaviourTreeRunner. Most facts loop StandIn.Step under a frame cap until a node has started or
 * reached a state, so a wait that never ends surfaces as a failed assertion rather than a hang.
 * Chase.LastKnownPosition, Patrol.spawnPoint and TriggerDetection.placeToGather are static, and
 * each fact begins with StandIn.Reset.
 */
using System.Linq;
using Pathfinding;
using TheKiwiCoder;
using UnityEngine;
using Xunit;
using KiwiNode = TheKiwiCoder.Node;

public class KiwiTests
{
    /// <summary>
    /// Field names are matched as written, so renaming a node's serialized field breaks every fact
    /// that sets it.
    /// </summary>
    static T Node<T>(params (string field, object value)[] fields) where T : KiwiNode
    {
        var node = ScriptableObject.CreateInstance<T>();
        foreach (var (field, value) in fields) StandIn.Set(node, field, value);
        return node;
    }

    static T Composite<T>(params KiwiNode[] children) where T : CompositeNode
    {
        var node = ScriptableObject.CreateInstance<T>();
        // Children keep the order given, which the selector facts rely on: patrol is tried before
        // chase, and chase before the search branch.
        node.children.AddRange(children);
        return node;
    }

    /// <summary>A guard as the level holds it: body with animator, spawn marker, muzzle, view cone.</summary>
    static (GameObject guard, RichAI ai, Animator animator, GameObject cone) Guard(KiwiNode root, Vector3 position, string tag = "AIMelee")
    {
        // The view cone is returned so facts can turn it toward or away from the player.
        var (guard, ai, animator, _) = Host.GuardRig(position, tag);
        // The muzzle sits one unit above the guard's position.
        Host.Make("Muzzle", position + Vector3.up, parent: guard.transform).SetActive(true);
        var cone = Host.Cone(guard.transform);
        Host.Add<BehaviourTreeRunner>(guard, ("root", root));
        guard.SetActive(true);
        return (guard, ai, animator, cone);
    }

    [Fact]
    public void PatrolWandersPausesBarksAndFailsOnlyOnItsOwnGuardsSighting()
    {
        StandIn.Reset();
        // The player starts 8 units ahead of the guard along +z.
        Host.PlayerUnderComponents(new Vector3(0, 1, 8));
        Host.Runner("Barks", "Bark System");
        var patrol = Node<Patrol>();
        var (_, ai, animator, cone) = Guard(patrol, Vector3.zero);
        // Turning the cone 180 degrees points it away from the player, so patrol has no reason to
        // fail.
        cone.transform.rotation = Quaternion.Euler(0, 180, 0);
        // The second guard at z 16, its cone also turned, faces back toward the player at z 8;
        // patrol must ignore that guard's view.
        var other = Host.Make("OtherGuard", new Vector3(0, 0, 16));
        other.SetActive(true);
        Host.Cone(other.transform).transform.rotation = Quaternion.Euler(0, 180, 0);

        // Waits for the guard to reach a patrol point and go idle; 1000 frames caps the wait.
        for (int frame = 0; frame < 1000 && animator.currentState != "Patrol Idle"; frame++) StandIn.Step();
        var arrived = ai.position;
        // Still for 4.8 seconds and walking again half a second later, which brackets a pause of
        // about five seconds.
        StandIn.Run(4.8f);
        Assert.Equal(arrived, ai.position);
        StandIn.Run(0.5f);
        Assert.Equal("Walk Patrol", animator.currentState);
        Assert.NotEqual(arrived, ai.position);

        // Runs to 19.5 seconds of game time; barkStartNode is still null there, and within the
        // next 75 frames a line containing Guard: is logged while patrol keeps running.
        StandIn.Run(19.5f - Time.time);
        Assert.Null(patrol.barkStartNode);
        var log = Host.Capture(() =>
        {
            for (int frame = 0; frame < 75; frame++)
            {
                StandIn.Step();
                Assert.Equal(KiwiNode.State.Running, patrol.state);
            }
        });
        Assert.Contains("Guard: ", log);

        // Facing the cone forward and putting the player 5 units ahead makes patrol fail within 25
        // frames.
        cone.transform.rotation = Quaternion.identity;
        GameObject.FindWithTag("Player").transform.position = ai.position + new Vector3(0, 1, 5);
        for (int frame = 0; frame < 25 && patrol.state != KiwiNode.State.Failure; frame++) StandIn.Step();
        Assert.Equal(KiwiNode.State.Failure, patrol.state);
    }

    [Fact]
    public void GuardTreeChasesHoldsInMeleeThenChecksSearchesAndReturnsOrFailsOnASighting()
    {
        StandIn.Reset();
        var player = Host.PlayerUnderComponents(new Vector3(0, 1, -30));
        Host.Runner("Barks", "Bark System");
        var chase = Node<Chase>(("distanceThreshold", 2f));
        var attack = Node<Attack>(("distanceThreshold", 3f));
        var check = Node<CheckLastKnownPosition>(("distanceThreshold", 0.5f));
        var search = Node<SearchArea>(("searchRadius", 5f));
        var back = Node<ReturnToPatrol>(("distanceThreshold", 0.5f));
        // The selector falls to chase-and-attack once patrol fails on a sighting, and to check,
        // search and return once that sequence fails.
        var root = Composite<TheKiwiCoder.Selector>(Node<Patrol>(), Composite<Sequencer>(chase, attack),
            Composite<Sequencer>(check, search, back));
        var (guard, ai, animator, _) = Guard(root, Vector3.zero);

        for (int frame = 0; frame < 1000 && animator.currentState != "Patrol Idle"; frame++) StandIn.Step();
        // With the player 8 ahead, the log must say Chasing within half a second and contain no
        // range message.
        player.transform.position = ai.position + new Vector3(0, 1, 8);
        var log = Host.Capture(() => StandIn.Run(0.5f));
        Assert.Contains("Chasing", log);
        Assert.DoesNotContain("range", log);
        // Chase succeeds inside its 2-unit threshold, which leaves the guard under 3 units away,
        // inside attack's threshold.
        for (int frame = 0; frame < 500 && !attack.started; frame++) StandIn.Step();
        Assert.Equal(KiwiNode.State.Success, chase.state);
        Assert.True(Vector3.Distance(ai.position, player.transform.position) < 3f);
        var holding = ai.position;
        // Within 3 units attack keeps running and the guard holds its position; moving the player
        // 5 away ends attack with success.
        StandIn.Run(2f);
        Assert.Equal(KiwiNode.State.Running, attack.state);
        Assert.Equal(holding, ai.position);
        player.transform.position = ai.position + new Vector3(0, 1, 5);
        StandIn.Step();
        Assert.Equal(KiwiNode.State.Success, attack.state);

        // At 12 units chase starts again; half a second later the player jumps 12 sideways, and
        // chase must fail with that spot stored as LastKnownPosition.
        player.transform.position = ai.position + new Vector3(0, 1, 12);
        for (int frame = 0; frame < 500 && !chase.started; frame++) StandIn.Step();
        StandIn.Run(0.5f);
        var lastKnown = ai.position + new Vector3(12, 1, 0);
        player.transform.position = lastKnown;
        for (int frame = 0; frame < 500 && !check.started; frame++) StandIn.Step();
        Assert.Equal(KiwiNode.State.Failure, chase.state);
        Assert.Equal(lastKnown, Chase.LastKnownPosition);
        // With the player far away, check walks to within 0.5 of the stored spot, search lasts 20
        // to 23 seconds, and return ends within 0.5 of the spawn point.
        player.transform.position = new Vector3(500, 1, 500);

        for (int frame = 0; frame < 2000 && !search.started; frame++) StandIn.Step();
        Assert.Equal(KiwiNode.State.Success, check.state);
        Assert.True(Vector3.Distance(ai.position, Chase.LastKnownPosition) <= 0.5f);
        float searchStart = Time.time;
        for (int frame = 0; frame < 2000 && !back.started; frame++) StandIn.Step();
        Assert.InRange(Time.time - searchStart, 20f, 23f);
        for (int frame = 0; frame < 5000 && back.started; frame++) StandIn.Step();
        Assert.Equal(KiwiNode.State.Success, back.state);
        Assert.True(Vector3.Distance(ai.position, Patrol.spawnPoint) <= 0.5f);

        // Second round: the player is 6 units sideways when chase ends, then reappears 4 units
        // ahead two seconds into the search, which must fail search.
        player.transform.position = ai.position + new Vector3(0, 1, 12);
        for (int frame = 0; frame < 500 && !chase.started; frame++) StandIn.Step();
        StandIn.Run(0.5f);
        player.transform.position = ai.position + new Vector3(6, 1, 0);
        for (int frame = 0; frame < 2000 && !search.started; frame++) StandIn.Step();
        player.transform.position = new Vector3(500, 1, 500);
        StandIn.Run(2f);
        player.transform.position = ai.position + new Vector3(0, 1, 4);
        StandIn.Run(0.5f);
        Assert.Equal(KiwiNode.State.Failure, search.state);
    }

    [Fact]
    public void RangedAttackFiresFiveShotsThreeSecondsApartPausesAndEndsWhenThePlayerLeaves()
    {
        StandIn.Reset();
        var player = Host.PlayerUnderComponents(new Vector3(4, 1, 6));
        var projectile = Host.Make("Projectile");
        projectile.AddComponent<Rigidbody>().useGravity = false;
        // Registered so attack can instantiate it; Unity names each copy Projectile(Clone), which
        // Shots counts.
        StandIn.Asset(projectile);
        var attack = Node<Attack>(("projectilePrefab", projectile));
        // Tagged AIRanged, the guard fires projectiles at the player.
        Guard(attack, Vector3.zero, "AIRanged");
        static int Shots() => Object.FindObjectsOfType<Rigidbody>().Count(r => r.name == "Projectile(Clone)");

        // Shot one fires on the first step, aimed within a degree of the player. Nothing more by
        // 2.9 seconds. By 12.1 seconds shots at 0, 3, 6, 9 and 12 make five. The count holds
        // through 17.9 and reaches six by 18.1.
        StandIn.Step();
        Assert.Equal(1, Shots());
        var shot = Object.FindObjectsOfType<Rigidbody>().Single(r => r.name == "Projectile(Clone)").transform;
        Assert.True(Vector3.Angle(shot.forward, player.transform.position - shot.position) < 1f);
        StandIn.Run(2.9f);
        Assert.Equal(1, Shots());
        StandIn.Run(9.2f);
        Assert.Equal(5, Shots());
        StandIn.Run(5.8f);
        Assert.Equal(5, Shots());
        StandIn.Run(0.2f);
        Assert.Equal(6, Shots());
        Assert.Equal(KiwiNode.State.Running, attack.state);

        // Moving the player 20 away ends attack with success on the next step.
        player.transform.position = new Vector3(0, 1, 20);
        StandIn.Step();
        Assert.Equal(KiwiNode.State.Success, attack.state);
    }

    static (GameObject companion, RichAI ai) Companion(KiwiNode root, Vector3 position)
    {
        var companion = Host.Make("Companion", position);
        var ai = companion.AddComponent<RichAI>();
        companion.AddComponent<Rigidbody>().isKinematic = true;
        Host.Make("Body", position, parent: companion.transform).SetActive(true);
        // The sensor's trigger box and TriggerDetection are what set placeToGather when the
        // companion reaches the gather point.
        var sensor = Host.Make("GatherSensor", position, parent: companion.transform);
        Host.Box(sensor, Vector3.one, trigger: true);
        sensor.AddComponent<TriggerDetection>();
        sensor.SetActive(true);
        Host.Add<BehaviourTreeRunner>(companion, ("root", root));
        companion.SetActive(true);
        return (companion, ai);
    }

    /// <summary>
    /// Two Yarn nodes, each running one command: FollowMe runs follow_player and StayHere runs
    /// unfollow_player.
    /// </summary>
    const string Commands = "title: FollowMe\n---\n<<follow_player>>\n===\ntitle: StayHere\n---\n<<unfollow_player>>\n===\n";

    [Fact]
    public void CompanionStaysFollowsAfterFollowPlayerThenWalksToTheGatherPointAndGathers()
    {
        StandIn.Reset();
        var player = Host.PlayerUnderComponents(new Vector3(0, 1, 10));
        var runner = Host.Runner("Dialogue Runner", "Dialogue Runner", Commands);
        // A gather point at (20, 0, 20) with a 4x2x4 trigger, tagged Gather Point.
        var gatherPoint = Host.Make("Gather Point", new Vector3(20, 0, 20), "Gather Point");
        Host.Box(gatherPoint, new Vector3(4, 2, 4), trigger: true);
        gatherPoint.SetActive(true);
        var stay = Node<Stay>();
        var follow = Node<Follow>(("distanceThreshold", 2f));
        var walk = Node<WalkTo>(("distanceThreshold", 0.5f));
        var gather = Node<Gather>();
        var (companion, ai) = Companion(Composite<TheKiwiCoder.Selector>(stay, Composite<Sequencer>(follow, walk, gather)), Vector3.zero);

        // Before any command, stay keeps running and the companion stays at the origin.
        StandIn.Run(1f);
        Assert.Equal(KiwiNode.State.Running, stay.state);
        Assert.Equal(Vector3.zero, ai.position);

        // After follow_player, stay fails, so the selector moves to the sequence, and follow
        // brings the companion within 3 of the player.
        runner.StartDialogue("FollowMe");
        StandIn.Run(5f);
        Assert.Equal(KiwiNode.State.Failure, stay.state);
        Assert.True(follow.started);
        Assert.True(Vector3.Distance(ai.position, player.transform.position) < 3f);

        // With the player beside the gather point, follow succeeds, the sensor stores the gather
        // point, and walk ends within 0.5 of it. Gather then takes about five seconds.
        player.transform.position = new Vector3(20, 1, 23);
        for (int frame = 0; frame < 2000 && !gather.started; frame++) StandIn.Step();
        Assert.Equal(KiwiNode.State.Success, follow.state);
        Assert.Equal(gatherPoint, TriggerDetection.placeToGather);
        Assert.Equal(KiwiNode.State.Success, walk.state);
        Assert.True(Vector3.Distance(ai.position, gatherPoint.transform.position) < 0.5f);
        float gatherStart = Time.time;
        for (int frame = 0; frame < 500 && gather.state != KiwiNode.State.Success; frame++) StandIn.Step();
        Assert.InRange(Time.time - gatherStart, 4.9f, 5.1f);
    }

    [Fact]
    public void FollowFailsAfterUnfollowPlayer()
    {
        StandIn.Reset();
        Host.PlayerUnderComponents(new Vector3(0, 1, 10));
        var runner = Host.Runner("Dialogue Runner", "Dialogue Runner", Commands);
        var follow = Node<Follow>(("distanceThreshold", 2f));
        Companion(follow, Vector3.zero);
        StandIn.Run(1f);
        Assert.Equal(KiwiNode.State.Running, follow.state);

        // unfollow_player makes a running follow fail on the next step.
        runner.StartDialogue("StayHere");
        StandIn.Step();
        Assert.Equal(KiwiNode.State.Failure, follow.state);
    }
}
