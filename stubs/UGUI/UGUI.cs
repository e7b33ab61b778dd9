// Stand-in for Unity's UI package: the EventSystem, and UnityEngine.UI, which the game only names in
// a using directive.
namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        /// <summary>Whether the application has focus; the host may set it.</summary>
        public bool isFocused = true;
    }
}

namespace UnityEngine.UI
{
    internal static class Unused { }
}
