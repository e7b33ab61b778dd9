// Stand-in for UnityEngine.Events: UnityEvent and UnityAction.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>
    /// This stub has no RemoveListener or RemoveAllListeners, unlike Unity's UnityEvent, which has
    /// both.
    /// </summary>
    public class UnityEvent
    {
        readonly List<UnityAction> _listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => _listeners.Add(call);

        public void Invoke()
        {
            foreach (var l in _listeners.ToArray()) l();
        }
    }
}
