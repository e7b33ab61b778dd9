// Stand-in for Yarn Spinner for Unity (Yarn.Unity): a DialogueRunner that runs the nodes of .yarn
// texts one line per frame, with commands, functions and a completion event, and the variable storage
// base classes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;

namespace Yarn.Unity
{
    [AttributeUsage(AttributeTargets.Method)]
    public class YarnCommandAttribute : Attribute
    {
        public string Name { get; }
        public YarnCommandAttribute(string name) { Name = name; }
    }

    /// <summary>The compiled .yarn scripts: node titles and their body lines.</summary>
    public class YarnProject : ScriptableObject
    {
        public readonly Dictionary<string, List<string>> nodes = new Dictionary<string, List<string>>();

        /// <summary>Host hook: adds the nodes of a .yarn text.</summary>
        public void AddSource(string yarnText)
        {
            string title = null;
            List<string> body = null;
            foreach (var raw in yarnText.Split('\n'))
            {
                string line = raw.Trim();
                // Only the title header is read, and body lines are kept as raw text. Yarn Spinner
                // compiles the source and reports syntax errors.
                if (body == null && line.StartsWith("title:")) title = line.Substring(6).Trim();
                else if (body == null && line == "---") nodes[title] = body = new List<string>();
                else if (body != null && line == "===") body = null;
                else if (body != null && line.Length > 0 && !line.StartsWith("//")) body.Add(line);
            }
        }

        public static YarnProject FromFiles(IEnumerable<string> paths)
        {
            var p = CreateInstance<YarnProject>();
            foreach (var path in paths) p.AddSource(File.ReadAllText(path));
            return p;
        }
    }

    public class DialogueRunner : MonoBehaviour
    {
        public YarnProject yarnProject;
        public UnityEvent onDialogueComplete = new UnityEvent();

        readonly Dictionary<string, Delegate> _commands = new Dictionary<string, Delegate>();
        readonly Dictionary<string, Delegate> _functions = new Dictionary<string, Delegate>();
        static Dictionary<string, MethodInfo> _staticCommands;
        List<string> _lines;
        int _next;

        public bool IsDialogueRunning => _lines != null;

        public void AddCommandHandler(string commandName, Action handler) => Register(_commands, commandName, handler);
        public void AddCommandHandler<T1>(string commandName, Action<T1> handler) => Register(_commands, commandName, handler);
        public void AddFunction<TResult>(string name, Func<TResult> implementation) => Register(_functions, name, implementation);

        static void Register(Dictionary<string, Delegate> table, string name, Delegate d)
        {
            if (table.ContainsKey(name))
            {
                Debug.LogError("Failed to register '" + name + "': one is already registered with that name");
                return;
            }
            table[name] = d;
        }

        public void StartDialogue(string startNode)
        {
            if (IsDialogueRunning)
            {
                Debug.LogError("Can't start dialogue '" + startNode + "': a dialogue is already running");
                return;
            }
            if (yarnProject == null || startNode == null || !yarnProject.nodes.TryGetValue(startNode, out var lines))
            {
                Debug.LogError("Can't start dialogue: no node named '" + startNode + "'");
                return;
            }
            _lines = lines;
            _next = 0;
        }

        void Stop()
        {
            if (!IsDialogueRunning) return;
            _lines = null;
            onDialogueComplete.Invoke();
        }

        void Update()
        {
            if (!IsDialogueRunning) return;
            if (_next < _lines.Count)
            {
                string line = _lines[_next++];
                // Lines go straight to Debug.Log, and every <<...>> line is looked up as a
                // registered command. Yarn Spinner hands lines to dialogue views and runs
                // built-ins such as jump, set, wait and if itself, but this stub reports them as
                // having no handler.
                if (line.StartsWith("<<") && line.EndsWith(">>")) RunCommand(line.Substring(2, line.Length - 4).Trim());
                else Debug.Log(Regex.Replace(line, @"\{\s*(\w+)\(\s*\)\s*\}", m => CallFunction(m.Groups[1].Value)));
            }
            if (_lines != null && _next >= _lines.Count) Stop();
        }

        string CallFunction(string name)
        {
            if (_functions.TryGetValue(name, out var f)) return f.DynamicInvoke()?.ToString() ?? "";
            Debug.LogError("No function named '" + name + "'");
            return "";
        }

        void RunCommand(string text)
        {
            var parts = Regex.Matches(text, "\"[^\"]*\"|\\S+").Select(m => m.Value.Trim('"')).ToArray();
            MethodInfo method;
            object target = null;
            // Only handlers added through AddCommandHandler and static [YarnCommand] methods are
            // found. Yarn Spinner also binds instance [YarnCommand] methods on components, taking
            // the target game object's name as the first argument.
            if (_commands.TryGetValue(parts[0], out var handler)) { method = handler.Method; target = handler.Target; }
            else if (!StaticCommands().TryGetValue(parts[0], out method))
            {
                Debug.LogError("No command handler named '" + parts[0] + "'");
                return;
            }
            var parameters = method.GetParameters();
            if (parameters.Length != parts.Length - 1)
            {
                Debug.LogError("Command '" + parts[0] + "' takes " + parameters.Length + " arguments");
                return;
            }
            var args = parameters.Select((p, i) => Convert(parts[i + 1], p.ParameterType)).ToArray();
            method.Invoke(target, args);
        }

        static object Convert(string value, Type type)
        {
            if (type == typeof(GameObject)) return GameObject.Find(value);
            if (typeof(Component).IsAssignableFrom(type)) return GameObject.Find(value)?.GetComponent(type);
            return System.Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>Static methods marked [YarnCommand] in the assemblies that use this one.</summary>
        static Dictionary<string, MethodInfo> StaticCommands() => _staticCommands ??= AppDomain.CurrentDomain.GetAssemblies()
            .Where(a => !a.IsDynamic && a.GetReferencedAssemblies().Any(r => r.Name == typeof(YarnCommandAttribute).Assembly.GetName().Name))
            .SelectMany(a => a.GetTypes())
            .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            .Select(m => (m, attr: m.GetCustomAttribute<YarnCommandAttribute>()))
            .Where(x => x.attr != null)
            .GroupBy(x => x.attr.Name).ToDictionary(g => g.Key, g => g.First().m);
    }

    public abstract class VariableStorageBehaviour : MonoBehaviour
    {
        public abstract void SetValue(string variableName, string stringValue);
        public abstract void SetValue(string variableName, float floatValue);
        public abstract void SetValue(string variableName, bool boolValue);
        public abstract bool TryGetValue<T>(string variableName, out T result);
        public abstract void Clear();
        public abstract bool Contains(string variableName);
        public abstract (Dictionary<string, float> floats, Dictionary<string, string> strings, Dictionary<string, bool> bools) GetAllVariables();
        public abstract void SetAllVariables(Dictionary<string, float> floats, Dictionary<string, string> strings, Dictionary<string, bool> bools, bool clear = true);
    }

    /// <summary>Only looked up by the game, never used.</summary>
    public class InMemoryVariableStorage : MonoBehaviour { }
}
