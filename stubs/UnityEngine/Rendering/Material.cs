// Stands in for Unity; not the engine. Materials keep their properties in dictionaries; shaders are named placeholders.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        internal static readonly Dictionary<string, float> globalFloats = new Dictionary<string, float>();
        /// <summary>
        /// An unknown name always gets a new Shader here, while Unity's Shader.Find returns null
        /// when no such shader exists.
        /// </summary>
        public static Shader Find(string name)
        {
            if (!found.TryGetValue(name, out var s)) found[name] = s = new Shader { objectName = name };
            return s;
        }
        public static void SetGlobalFloat(string name, float value) => globalFloats[name] = value;
        public static float GetGlobalFloat(string name) => globalFloats.TryGetValue(name, out var v) ? v : 0f;
        static void HostReset() => globalFloats.Clear();
    }

    public class Material : Object
    {
        internal Renderer owner;
        readonly Dictionary<string, float> floats;
        readonly Dictionary<string, Vector4> vectors;
        readonly Dictionary<string, Texture> textures;
        readonly Dictionary<string, Vector2> scales;
        public Shader shader { get; set; }

        public Material(Shader shader)
        {
            this.shader = shader;
            floats = new Dictionary<string, float>(); vectors = new Dictionary<string, Vector4>();
            textures = new Dictionary<string, Texture>(); scales = new Dictionary<string, Vector2>();
        }
        public Material(Material source)
        {
            shader = source.shader; objectName = source.objectName;
            floats = new Dictionary<string, float>(source.floats); vectors = new Dictionary<string, Vector4>(source.vectors);
            textures = new Dictionary<string, Texture>(source.textures); scales = new Dictionary<string, Vector2>(source.scales);
        }

        /// <summary>
        /// This is true only after a value for the name has been set, while Unity answers from the
        /// properties the shader declares.
        /// </summary>
        public bool HasProperty(string name) => floats.ContainsKey(name) || vectors.ContainsKey(name) || textures.ContainsKey(name);
        public bool HasFloat(string name) => floats.ContainsKey(name);
        /// <summary>
        /// This always reports success and binds nothing.
        /// </summary>
        public bool SetPass(int pass) => true;
        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out var v) ? v : 0f;
        public void SetColor(string name, Color value) => vectors[name] = value;
        public Color GetColor(string name) => vectors.TryGetValue(name, out var v) ? v : default(Color);
        public void SetVector(string name, Vector4 value) => vectors[name] = value;
        public Vector4 GetVector(string name) => vectors.TryGetValue(name, out var v) ? v : default;
        public void SetTexture(string name, Texture value) => textures[name] = value;
        public Texture GetTexture(string name) => textures.TryGetValue(name, out var t) ? t : null;
        public void SetTextureScale(string name, Vector2 value) => scales[name] = value;
        public Vector2 GetTextureScale(string name) => scales.TryGetValue(name, out var s) ? s : Vector2.one;
    }
}
