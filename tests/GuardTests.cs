using System.Collections.Generic;
using System.Linq;
using Pathfinding;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

public class GuardTests
{
    [Fact]
    public void SelectorStaysOnRunningMovesOnAfterFailureAndResets()
    {
        Node.Status a = Node.Status.RUNNING, b = Node.Status.FAILURE, c = Node.Status.SUCCESS;
        var selector = new Selector("Patrol");
        selector.AddChild(new Leaf("A", () => a));
        selector.AddChild(new Leaf("B", () => b));
        selector.AddChild(new Leaf("C", () => c));

        // A running child keeps the selector on that child and makes it report RUNNING.
        Assert.Equal(Node.Status.RUNNING, selector.Process());
        Assert.Equal(0, selector.currentChild);
        a = Node.Status.FAILURE;
        // A selector moves on by only one child per Process call. A fails and the call still
        // reports RUNNING at B. The next call fails B and stops at C (currentChild 2). C's SUCCESS
        // then finishes the selector and resets it to 0.
        Assert.Equal(Node.Status.RUNNING, selector.Process());
        Assert.Equal(Node.Status.RUNNING, selector.Process());
        Assert.Equal(2, selector.currentChild);
        Assert.Equal(Node.Status.SUCCESS, selector.Process());
        Assert.Equal(0, selector.currentChild);

        c = Node.Status.FAILURE;
        selector.Process();
        selector.Process();
        // With all three children failing, it takes three calls: the first two each move past one
        // failed child, and the third returns FAILURE and rewinds to child 0.
        Assert.Equal(Node.Status.FAILURE, selector.Process());
        Assert.Equal(0, selector.currentChild);
    }

    [Fact]
    public void SequenceAdvancesOnSuccessWrapsAfterItsLastChildRestartsAfterAFailureLeafWithoutMethodFailsAndTreePrints()
    {
        Node.Status second = Node.Status.RUNNING;
        var sequence = new Sequence("Chase");
        sequence.AddChild(new Leaf("First", () => Node.Status.SUCCESS));
        sequence.AddChild(new Leaf("Second", () => second));
        var tree = new BehaviourTree();
        tree.AddChild(sequence);

        // First succeeds on this call, so the sequence stops at child 1 and reports RUNNING. A
        // success advances one child per call, just as a failure does in the selector.
        Assert.Equal(Node.Status.RUNNING, tree.Process());
        Assert.Equal(1, sequence.currentChild);
        Assert.Equal(Node.Status.RUNNING, tree.Process());
        second = Node.Status.FAILURE;
        // A failing child fails the whole sequence and rewinds it to child 0.
        Assert.Equal(Node.Status.FAILURE, tree.Process());
        Assert.Equal(0, sequence.currentChild);
        second = Node.Status.SUCCESS;
        Assert.Equal(Node.Status.RUNNING, tree.Process());
        // The run starts over from First. The first call passes First, and the second passes
        // Second, which is the last child, so the sequence reports SUCCESS and wraps back to 0.
        Assert.Equal(Node.Status.SUCCESS, tree.Process());
        Assert.Equal(0, sequence.currentChild);

        // A Leaf built without a method reports FAILURE.
        Assert.Equal(Node.Status.FAILURE, new Leaf().Process());
        // PrintTree writes one dash per depth level. Carriage returns are dropped and trailing
        // newlines reduced to one, so the check holds on either line ending.
        Assert.EndsWith("Tree\n-Chase\n--First\n--Second\n", Host.Capture(tree.PrintTree).Replace("\r", "").TrimEnd('\n') + "\n");
    }

    [Fact]
    public void FieldOfViewReportsAPlayerInItsConeOnlyAndReportsTheLoss()
    {
        StandIn.Reset();
        var guard = Host.Make("Guard");
        guard.SetActive(true);
        Host.Cone(guard.transform, radius: 10f);
        var player = Host.PlayerUnderComponents(new Vector3(0, 1, 6));
        var wall = Host.Make("Wall", new Vector3(0, 1, 3));
        wall.layer = Host.ObstacleLayer;
        Host.Box(wall, new Vector3(4, 4, 0.5f));

        var events = new List<string>();
        // Both handlers are kept in variables so the finally block can remove them from the static
        // events.
        System.Action<GameObject> found = g => events.Add("found " + g.name), lost = g => events.Add("lost " + g.name);
        FieldOfView.PlayerFound += found;
        FieldOfView.PlayerLost += lost;
        try
        {
            StandIn.Run(0.5f);
            Assert.Contains("found Guard", events);

            // The two places test different limits. (8, 1, 2) is about 8.2 units away, inside the
            // radius of 10 but well off to the side, so it tests the cone's angle. (0, 1, 12) is
            // straight ahead but 12 units away, so it tests the radius.
            foreach (var place in new[] { new Vector3(8, 1, 2), new Vector3(0, 1, 12) })
            {
                player.transform.position = place;
                // The first half second lets the player drop out of view. After clearing, the next
                // half second must bring only lost events, and at least one, so PlayerLost keeps
                // being reported while the player stays out of view.
                StandIn.Run(0.5f);
                events.Clear();
                StandIn.Run(0.5f);
                Assert.NotEmpty(events);
                Assert.All(events, e => Assert.Equal("lost Guard", e));
            }

            player.transform.position = new Vector3(0, 1, 6);
            // The wall is only switched on here, so the earlier checks ran without it. Standing at
            // z = 3 between the guard and the player at z = 6, it must block the sighting.
            wall.SetActive(true);
            events.Clear();
            StandIn.Run(0.5f);
            Assert.DoesNotContain("found Guard", events);
        }
        finally
        {
            FieldOfView.PlayerFound -= found;
            FieldOfView.PlayerLost -= lost;
        }
    }

    static (AIBaseTree tree, RichAI ai, Animator animator, GameObject body) Guard(Vector3 position)
    {
        var (guard, ai, animator, body) = Host.GuardRig(position);
        ai.maxSpeed = 5f;
        Host.Cone(guard.transform);
        // GameObject.Find only finds the player when a PlayerUnderComponents object already
        // exists, so every caller creates it first.
        var tree = Host.Add<AIBaseTree>(guard, ("player", GameObject.Find("PlayerComponents")), ("distanceThreshold", 2f));
        guard.SetActive(true);
        return (tree, ai, animator, body);
    }

    [Fact]
    public void GuardPatrolsToRandomPointsPausesThereAndBarks()
    {
        StandIn.Reset();
        // The player stands 100 units behind the guard, out of sight, so the guard only patrols.
        Host.PlayerUnderComponents(new Vector3(0, 1, -100));
        var barks = Host.Runner("Barks", "Bark System");
        var (tree, ai, animator, _) = Guard(Vector3.zero);

        StandIn.Run(4.9f);
        Assert.Null(tree.barkStartNode);
        var log = Host.Capture(() => StandIn.Run(0.2f));
        // The bark is pinned to about 5 s: none by 4.9 s, and by 5.1 s one of the eight start
        // nodes is chosen and a "Guard: " line is logged.
        Assert.Contains(tree.barkStartNode, new[] { "B1", "B2", "B3", "B4", "B5", "B6", "B7", "B8" });
        Assert.Contains("Guard: ", log);

        var firstPoint = ai.destination;
        while (!ai.reachedEndOfPath) StandIn.Step();
        var arrived = ai.position;
        Assert.True(Vector3.Distance(firstPoint, arrived) < 0.25f);
        Assert.Equal("Patrol Idle", animator.currentState);
        StandIn.Run(4.8f);
        // After arriving, the guard stays put for at least 4.8 s. By 5.3 s it must be walking to a
        // new point.
        Assert.Equal(arrived, ai.position);
        StandIn.Run(0.5f);
        Assert.Equal("Walk Patrol", animator.currentState);
        Assert.NotEqual(arrived, ai.position);
    }

    [Fact]
    public void GuardChasesAttacksSearchesTheLastKnownPositionAndReturnsToSpawnEachTimeItLosesThePlayerThenBarksAgain()
    {
        StandIn.Reset();
        var player = Host.PlayerUnderComponents(new Vector3(0, 1, 10));
        Host.Runner("Barks", "Bark System");
        var (tree, ai, animator, body) = Guard(Vector3.zero);

        StandIn.Run(3f);
        Assert.Equal("Attack Enemy", animator.currentState);
        // With a distance threshold of 2, the guard must stop between 1 and 3.5 units from the
        // player, who started 10 units ahead.
        Assert.InRange(Vector3.Distance(ai.position, player.transform.position), 1f, 3.5f);
        var stopped = ai.position;
        StandIn.Run(1f);
        Assert.Equal(stopped, ai.position);
        // While attacking, the guard must hold still and turn its body toward the player to within
        // 1 degree.
        Assert.True(Vector3.Angle(body.transform.forward, player.transform.position - body.transform.position) < 1f);

        for (int loss = 0; loss < 2; loss++)
        {
            if (loss == 1)
            {
                // On the second pass the player is first put 5 units in front of the guard. The
                // guard then gets up to 500 frames (10 s at the default 0.02 s step) to see the
                // player and attack again.
                player.transform.position = ai.position + new Vector3(0, 1, 5);
                for (int frame = 0; frame < 500 && animator.currentState != "Attack Enemy"; frame++) StandIn.Step();
            }
            var lastKnown = player.transform.position + new Vector3(0, 0, 20);
            player.transform.position = lastKnown;
            StandIn.Run(1f);
            Assert.Equal("CheckLastKnownPosition", animator.currentState);
            // The player is sent far away so the guard cannot see it again while walking to the
            // last known position. The guard must reach that position within 2 units by the time
            // Search Area starts.
            player.transform.position = new Vector3(500, 1, 500);
            for (int frame = 0; frame < 500 && animator.currentState != "Search Area"; frame++) StandIn.Step();
            Assert.True(Vector3.Distance(ai.position, lastKnown) < 2f);

            StandIn.Run(9.8f);
            Assert.Equal("Search Area", animator.currentState);
            StandIn.Run(1f);
            // These two checks pin the search length to between 9.8 s and 10.8 s before the guard
            // returns to patrol.
            Assert.Equal("ReturnToPatrol", animator.currentState);
            // returnedToPatrol is a private field read by name. Up to 1000 frames (20 s) are
            // allowed for the walk back to spawn.
            for (int frame = 0; frame < 1000 && !(bool)Host.Get(tree, "returnedToPatrol"); frame++) StandIn.Step();
            Assert.True(Vector3.Distance(tree.spawnPoint, ai.position) < 2f);

            // Clearing the node lets a fresh bark be seen within 15 s after each return.
            tree.barkStartNode = null;
            StandIn.Run(15f);
            Assert.NotNull(tree.barkStartNode);
        }
    }

    [Fact]
    public void RobberCyclesItsPatrolPointsThenThrowsOneMolotovPerCooldownOntoThePlayer()
    {
        StandIn.Reset();
        Host.Ground();
        var player = Host.PlayerUnderComponents(new Vector3(0, 1, -200));
        var robber = Host.Make("Robber");
        var agent = robber.AddComponent<NavMeshAgent>();
        agent.speed = 5f;
        Host.Cone(robber.transform);
        var points = new[] { new Vector3(10, 0, 0), new Vector3(10, 0, 10), new Vector3(0, 0, 10) }
            .Select((p, i) => { var g = Host.Make("Point" + i, p); g.SetActive(true); return g.transform; }).ToArray();
        // The template is turned into an asset so it stays out of the scene. Only clones, named
        // "Molotov(Clone)", are counted as thrown.
        var molotov = Host.Make("Molotov");
        molotov.AddComponent<Rigidbody>();
        molotov.AddComponent<ObjectTrajectory>();
        StandIn.Asset(molotov);
        var behaviour = Host.Add<RobberBehaviour>(robber, ("patrolPoints", points), ("player", player), ("molotov", molotov),
            ("distanceThreshold", 8f), ("grenadeDelay", 1f));
        robber.SetActive(true);

        var visited = new List<int>();
        for (int frame = 0; frame < 600 && visited.Count < 4; frame++)
        {
            StandIn.Step();
            int next = (int)Host.Get(behaviour, "destPoint");
            // destPoint is recorded only when it changes. The order 0, 1, 2, 0 shows the robber
            // goes round the three points in turn and wraps to the first after the last, within
            // 600 frames (12 s).
            if (visited.Count == 0 || visited[^1] != next) visited.Add(next);
        }
        Assert.Equal(new[] { 0, 1, 2, 0 }, visited);

        robber.transform.position = Vector3.zero;
        agent.SetDestination(Vector3.zero);
        // The robber is parked at the origin, and the player is put 6 units away, inside the
        // distance threshold of 8.
        player.transform.position = new Vector3(0, 1, 6);
        // The count includes every live clone, so it also requires earlier molotovs to stay in the
        // scene after landing.
        static int Thrown() => Object.FindObjectsOfType<Rigidbody>().Count(r => r.name == "Molotov(Clone)");
        int frames = 0;
        while (Thrown() == 0 && frames++ < 200) StandIn.Step();
        Assert.Equal(1, Thrown());
        var flying = Object.FindObjectsOfType<Rigidbody>().Single(r => r.name == "Molotov(Clone)");
        var target = player.transform.position;
        StandIn.Run(2f);
        // Within 2 s, the thrown molotov must come down within 0.3 units of where the player stood
        // when it was thrown.
        Assert.True(Vector3.Distance(target, flying.position) < 0.3f);

        Assert.Equal(2, Thrown());
        StandIn.Run(1.8f);
        Assert.Equal(2, Thrown());
        StandIn.Run(0.4f);
        // These counts pin the throw times measured from the first throw. The second comes within
        // 2 s, none follows between 2 s and 3.8 s, and the third comes between 3.8 s and 4.2 s.
        Assert.Equal(3, Thrown());
    }
}
