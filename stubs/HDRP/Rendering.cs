// Stand-in for Unity's volume framework (UnityEngine.Rendering) and HDRP's fog override
// (UnityEngine.Rendering.HighDefinition.Fog).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
    public class VolumeParameter<T>
    {
        public T value;
        /// <summary>
        /// Only the value is kept; Unity's VolumeParameter also has an overrideState flag, absent
        /// here.
        /// </summary>
        public VolumeParameter(T value) { this.value = value; }
    }

    public class VolumeComponent : ScriptableObject { }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        public T Add<T>() where T : VolumeComponent
        {
            var c = CreateInstance<T>();
            components.Add(c);
            return c;
        }

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            component = components.OfType<T>().FirstOrDefault();
            return component != null;
        }
    }

    /// <summary>Only named by a using static in the game.</summary>
    public static class DebugUI { }
}

namespace UnityEngine.Rendering.HighDefinition
{
    public class Fog : VolumeComponent
    {
        public VolumeParameter<float> meanFreePath = new VolumeParameter<float>(400f);
    }
}
