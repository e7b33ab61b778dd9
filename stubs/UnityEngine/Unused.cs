// Stand-in for Unity namespaces that the game only names in using directives
// (UnityEngine.Playables, UnityEngine.Serialization).
namespace UnityEngine.Playables
{
    internal static class Unused { }
}

namespace UnityEngine.Serialization
{
    internal static class Unused { }
}
