// Stand-in for Unity's Input System package (UnityEngine.InputSystem): actions with their
// started/performed/canceled callbacks, action maps, references and PlayerInput. The host gives input
// with InputAction.Perform, Press, Release and Cancel.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public enum InputActionPhase { Waiting, Started, Performed, Canceled }

    public class InputAction
    {
        object _value;
        int _performedFrame = -1;

        public string name { get; }
        public InputActionMap actionMap { get; internal set; }
        public InputActionPhase phase { get; private set; } = InputActionPhase.Waiting;

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public InputAction(string name = null) { this.name = name; }

        /// <summary>
        /// An action outside any map counts as enabled here, whereas in Unity a new action stays
        /// disabled until Enable is called.
        /// </summary>
        public bool enabled => actionMap == null || actionMap.enabled;

        public TValue ReadValue<TValue>() where TValue : struct => Convert<TValue>(_value);

        internal static TValue Convert<TValue>(object value) where TValue : struct
        {
            if (value is TValue v) return v;
            if (typeof(TValue) == typeof(float) && value is bool b) return (TValue)(object)(b ? 1f : 0f);
            // A value of another type, apart from a bool read as float, quietly gives default
            // here; Unity's ReadValue throws InvalidOperationException on a type mismatch.
            return default;
        }

        public bool WasPerformedThisFrame() => _performedFrame == Time.frameCount;

        /// <summary>Host hook: started when idle, then performed, with this value.</summary>
        public void Perform(object value)
        {
            if (!enabled) return;
            _value = value;
            if (phase != InputActionPhase.Started && phase != InputActionPhase.Performed)
            {
                phase = InputActionPhase.Started;
                started?.Invoke(new CallbackContext(this, phase));
            }
            phase = InputActionPhase.Performed;
            _performedFrame = StandIn.InFrame ? Time.frameCount : Time.frameCount + 1;
            performed?.Invoke(new CallbackContext(this, phase));
        }

        /// <summary>Host hook: a button pressed down (value 1).</summary>
        public void Press() => Perform(1f);

        /// <summary>Host hook: the control released; the value goes back to its default.</summary>
        public void Release() => Cancel();

        public void Cancel()
        {
            if (!enabled) return;
            _value = null;
            phase = InputActionPhase.Canceled;
            canceled?.Invoke(new CallbackContext(this, phase));
            phase = InputActionPhase.Waiting;
        }

        public struct CallbackContext
        {
            public InputAction action { get; }
            public InputActionPhase phase { get; }
            readonly object _value;

            internal CallbackContext(InputAction action, InputActionPhase phase)
            {
                this.action = action;
                this.phase = phase;
                _value = action._value;
            }

            public bool performed => phase == InputActionPhase.Performed;
            public bool canceled => phase == InputActionPhase.Canceled;
            public TValue ReadValue<TValue>() where TValue : struct => Convert<TValue>(_value);
            public bool ReadValueAsButton() => Convert<float>(_value) >= 0.5f;
        }
    }

    public class InputActionMap
    {
        public string name { get; }
        /// <summary>
        /// Maps start enabled here; in Unity a new action map is disabled until Enable is called.
        /// </summary>
        public bool enabled { get; private set; } = true;
        public List<InputAction> actions { get; } = new List<InputAction>();

        public InputActionMap(string name) { this.name = name; }

        public InputAction AddAction(string actionName)
        {
            var a = new InputAction(actionName) { actionMap = this };
            actions.Add(a);
            return a;
        }

        public void Enable() => enabled = true;
        public void Disable() => enabled = false;
        public override string ToString() => name;
    }

    public class InputActionReference : ScriptableObject
    {
        public InputAction action { get; private set; }

        public static InputActionReference Create(InputAction action)
        {
            var r = CreateInstance<InputActionReference>();
            r.action = action;
            r.name = action.name;
            return r;
        }
    }

    public class PlayerInput : MonoBehaviour
    {
        /// <summary>The action maps of the player's actions asset.</summary>
        public List<InputActionMap> actionMaps = new List<InputActionMap>();

        /// <summary>"Keyboard" or "Gamepad"; the host may set it.</summary>
        public string currentControlScheme = "Keyboard";

        public InputActionMap currentActionMap { get; private set; }

        public void SwitchCurrentActionMap(string mapNameOrId)
        {
            var map = actionMaps.FirstOrDefault(m => m.name == mapNameOrId);
            if (map == null)
            {
                Debug.LogError("Cannot find action map '" + mapNameOrId + "'");
                return;
            }
            foreach (var m in actionMaps) m.Disable();
            map.Enable();
            currentActionMap = map;
        }
    }
}
