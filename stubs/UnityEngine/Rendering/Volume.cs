// Stands in for Unity; not the engine. URP volumes and camera data keep their settings; nothing is post-processed.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
    public class Volume : MonoBehaviour
    {
        VolumeProfile instance;
        public VolumeProfile profile { get => instance ??= ScriptableObject.CreateInstance<VolumeProfile>(); set => instance = value; }
    }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();
        public bool TryGet<T>(out T component) where T : VolumeComponent => (component = components.OfType<T>().FirstOrDefault()) != null;
        /// <summary>
        /// Adding a type the profile already holds appends a second copy here, whereas Unity throws
        /// InvalidOperationException.
        /// </summary>
        public T Add<T>(bool overrides = false) where T : VolumeComponent
        {
            var c = CreateInstance<T>();
            foreach (var f in typeof(T).GetFields()) if (f.GetValue(c) is VolumeParameter p) p.overrideState = overrides;
            components.Add(c);
            return c;
        }
    }

    public class VolumeComponent : ScriptableObject
    {
        public bool active = true;
    }

    public abstract class VolumeParameter
    {
        public bool overrideState;
    }

    public class VolumeParameter<T> : VolumeParameter
    {
        public T value { get; set; }
        public VolumeParameter(T value, bool overrideState) { this.value = value; this.overrideState = overrideState; }
        public void Override(T x) { overrideState = true; value = x; }
        public static implicit operator T(VolumeParameter<T> prop) => prop.value;
    }

    public class ColorParameter : VolumeParameter<Color>
    {
        public ColorParameter(Color value, bool overrideState = false) : base(value, overrideState) { }
    }
}

namespace UnityEngine.Rendering.Universal
{
    public enum AntialiasingMode { None, FastApproximateAntialiasing, SubpixelMorphologicalAntiAliasing, TemporalAntiAliasing }

    public sealed class ColorAdjustments : VolumeComponent
    {
        public ColorParameter colorFilter = new ColorParameter(Color.white);
    }

    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        public AntialiasingMode antialiasing { get; set; }
    }
}
