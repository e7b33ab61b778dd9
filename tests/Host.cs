using System;
using System.IO;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Scene building through the stand-in's host hooks, shared by the tests.</summary>
static class Host
{
    /// <summary>An inactive object, so its components wake only when the test activates it.</summary>
    public static GameObject Make(string name, Vector3 position = default, string tag = "Untagged", Transform parent = null)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        go.tag = tag;
        if (parent != null) go.transform.SetParent(parent);
        go.transform.position = position;
        return go;
    }

    public static T Add<T>(GameObject go, params (string field, object value)[] fields) where T : Component
    {
        var c = go.AddComponent<T>();
        foreach (var (field, value) in fields) StandIn.Set(c, field, value);
        return c;
    }

    /// <summary>Reads a field by name, private ones included.</summary>
    public static object Get(object target, string field)
    {
        for (var t = target.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static |
                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
            if (f != null) return f.GetValue(target);
        }
        throw new MissingFieldException(target.GetType().Name, field);
    }

    /// <summary>A DialogueRunner whose project holds the game's .yarn files.</summary>
    public static Yarn.Unity.DialogueRunner Runner(string name, string tag = "Untagged", string extraYarn = null)
    {
        var go = Make(name, tag: tag);
        var project = Yarn.Unity.YarnProject.FromFiles(Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Dialogue"), "*.yarn"));
        if (extraYarn != null) project.AddSource(extraYarn);
        var runner = Add<Yarn.Unity.DialogueRunner>(go, ("yarnProject", project));
        go.SetActive(true);
        return runner;
    }

    /// <summary>What the game logs while the action runs.</summary>
    public static string Capture(Action action)
    {
        var previous = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try { action(); }
        finally { Console.SetOut(previous); }
        return log.ToString();
    }

    /// <summary>A UIDocument showing one of the game's views from src/UI.</summary>
    public static UnityEngine.UIElements.UIDocument View(GameObject go, string file) =>
        Add<UnityEngine.UIElements.UIDocument>(go, ("visualTreeAsset",
            UnityEngine.UIElements.VisualTreeAsset.FromFile(Path.Combine(AppContext.BaseDirectory, "UI", file))));

    public static InputActionReference Action(string name) => InputActionReference.Create(new InputAction(name));

    public static BoxCollider Box(GameObject go, Vector3 size, bool trigger = false)
    {
        var box = go.AddComponent<BoxCollider>();
        box.size = size;
        box.isTrigger = trigger;
        return box;
    }

    public const int TargetLayer = 8, ObstacleLayer = 9;

    /// <summary>The "Player"-tagged player as child 0 of "PlayerComponents", on the guards' target layer.</summary>
    public static GameObject PlayerUnderComponents(Vector3 position)
    {
        var components = Make("PlayerComponents");
        var player = Make("Player", position, "Player", components.transform);
        player.layer = TargetLayer;
        player.AddComponent<CharacterController>();
        player.SetActive(true);
        components.SetActive(true);
        return player;
    }

    /// <summary>A guard's view cone, at eye height under the guard it reports for.</summary>
    public static GameObject Cone(Transform parent, float radius = 15f, float angle = 90f)
    {
        var cone = Make("FieldOfView", parent.position + Vector3.up, parent: parent);
        Add<FieldOfView>(cone, ("viewRadius", radius), ("viewAngle", angle), ("meshResolution", 0.5f),
            ("targetMask", (LayerMask)(1 << TargetLayer)), ("obstacleMask", (LayerMask)(1 << ObstacleLayer)));
        cone.SetActive(true);
        return cone;
    }

    /// <summary>
    /// An inactive guard as the level holds it: RichAI, child 0 the body (kinematic Rigidbody, its child 0 the
    /// Animator), child 1 the spawn marker.
    /// </summary>
    public static (GameObject guard, Pathfinding.RichAI ai, Animator animator, GameObject body) GuardRig(Vector3 position, string tag = "Untagged")
    {
        var guard = Make("Guard", position, tag);
        var ai = guard.AddComponent<Pathfinding.RichAI>();
        var body = Make("Body", position, parent: guard.transform);
        body.AddComponent<Rigidbody>().isKinematic = true;
        var model = Make("Model", position, parent: body.transform);
        var animator = model.AddComponent<Animator>();
        model.SetActive(true);
        body.SetActive(true);
        Make("Spawn", position, parent: guard.transform).SetActive(true);
        return (guard, ai, animator, body);
    }

    /// <summary>A player moved by PlayerMovement, seen from a camera turned by the given yaw.</summary>
    public static GameObject WalkingPlayer(Vector3 position, float speed, InputActionReference move, float cameraYaw = 0)
    {
        var camera = Make("Camera");
        camera.transform.eulerAngles = new Vector3(0, cameraYaw, 0);
        camera.SetActive(true);
        var player = Make("Player", position, "Player");
        player.AddComponent<CharacterController>();
        Add<PlayerMovement>(player, ("speed", speed), ("rotationSpeed", 360f), ("movementInput", move), ("cameraTransform", camera.transform));
        player.SetActive(true);
        return player;
    }

    /// <summary>A PlayerInput with "Gameplay" (holding an interact action) and "UI" maps.</summary>
    public static PlayerInput Input(out InputActionReference interact)
    {
        var gameplay = new InputActionMap("Gameplay");
        interact = InputActionReference.Create(gameplay.AddAction("Interact"));
        var go = Make("Input");
        var input = go.AddComponent<PlayerInput>();
        input.actionMaps.AddRange(new[] { gameplay, new InputActionMap("UI") });
        go.SetActive(true);
        return input;
    }

    public static GameObject Ground() 
    {
        var ground = Make("Ground", new Vector3(0, -0.5f, 0));
        Box(ground, new Vector3(200, 1, 200));
        ground.SetActive(true);
        return ground;
    }
}
