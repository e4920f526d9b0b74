// Stand-in for the engine's materials and shaders (not the engine): properties, keywords and passes
// held by name as plain data. Nothing is compiled or drawn.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public partial class Shader : Object
    {
        readonly List<(string name, ShaderPropertyType type, Vector4 defaultValue, string description, ShaderPropertyFlags flags, Vector2 rangeLimits)> properties = new();

        /// <summary>
        /// Unity has no public Shader constructor, so its shaders come from Shader.Find or assets;
        /// here a shader is built by name and its properties are declared through AddProperty.
        /// </summary>
        public Shader(string name) { this.name = name; }

        /// <summary>Stand-in only: declares a property as a compiled shader would list it.</summary>
        public void AddProperty(string name, ShaderPropertyType type, Vector4 defaultValue = default, string description = null,
            ShaderPropertyFlags flags = ShaderPropertyFlags.None, Vector2 rangeLimits = default)
            => properties.Add((name, type, defaultValue, description ?? name, flags, rangeLimits));

        public int GetPropertyCount() => properties.Count;
        public string GetPropertyName(int propertyIndex) => properties[propertyIndex].name;
        public ShaderPropertyType GetPropertyType(int propertyIndex) => properties[propertyIndex].type;
        public ShaderPropertyFlags GetPropertyFlags(int propertyIndex) => properties[propertyIndex].flags;
        public string GetPropertyDescription(int propertyIndex) => properties[propertyIndex].description;
        public Vector2 GetPropertyRangeLimits(int propertyIndex) => properties[propertyIndex].rangeLimits;
        public Vector4 GetPropertyDefaultVectorValue(int propertyIndex) => properties[propertyIndex].defaultValue;
        public float GetPropertyDefaultFloatValue(int propertyIndex) => properties[propertyIndex].defaultValue.x;
        public int GetPropertyDefaultIntValue(int propertyIndex) => (int)properties[propertyIndex].defaultValue.x;

        internal int FindPropertyIndex(string name) => properties.FindIndex(p => p.name == name);
    }

    public partial class Material : Object
    {
        Dictionary<string, object> values = new Dictionary<string, object>();
        HashSet<string> keywords = new HashSet<string>();
        Dictionary<string, bool> passes = new Dictionary<string, bool>();

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;

        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            renderQueue = source.renderQueue;
            CopyPropertiesFromMaterial(source);
        }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            values = new Dictionary<string, object>(mat.values);
            keywords = new HashSet<string>(mat.keywords);
            passes = new Dictionary<string, bool>(mat.passes);
        }

        #region Properties
        /// <summary>The stored value, else the shader's default, else the type's default.</summary>
        T Get<T>(string name, System.Func<Vector4, T> fromDefault)
        {
            if (values.TryGetValue(name, out object v) && v is T t) return t;
            int i = shader != null ? shader.FindPropertyIndex(name) : -1;
            return i >= 0 ? fromDefault(shader.GetPropertyDefaultVectorValue(i)) : default;
        }

        /// <summary>True when the shader declares the property with one of the types, or a value of that kind was set.</summary>
        bool Has<T>(string name, params ShaderPropertyType[] types)
        {
            int i = shader != null ? shader.FindPropertyIndex(name) : -1;
            return (i >= 0 && System.Array.IndexOf(types, shader.GetPropertyType(i)) >= 0) || (values.TryGetValue(name, out object v) && v is T);
        }

        public bool HasProperty(string name) => values.ContainsKey(name) || (shader != null && shader.FindPropertyIndex(name) >= 0);
        public bool HasFloat(string name) => Has<float>(name, ShaderPropertyType.Float, ShaderPropertyType.Range);
        public bool HasInt(string name) => Has<int>(name, ShaderPropertyType.Int);
        public bool HasColor(string name) => Has<Color>(name, ShaderPropertyType.Color);
        public bool HasVector(string name) => Has<Vector4>(name, ShaderPropertyType.Vector);
        public bool HasTexture(string name) => Has<Texture>(name, ShaderPropertyType.Texture);

        public float GetFloat(string name) => Get(name, d => d.x);
        public int GetInt(string name) => Get(name, d => (int)d.x);
        public Color GetColor(string name) => Get(name, d => new Color(d.x, d.y, d.z, d.w));
        public Vector4 GetVector(string name) => Get(name, d => d);
        public Texture GetTexture(string name) => Get<Texture>(name, d => null);

        public void SetFloat(string name, float value) => values[name] = value;
        /// <summary>
        /// The value is stored as an int here, so GetFloat of the same name misses it and falls
        /// back to the shader default, and GetInt misses a SetFloat value. Unity's SetInt stores a
        /// float, so there the two read each other.
        /// </summary>
        public void SetInt(string name, int value) => values[name] = value;
        public void SetColor(string name, Color value) => values[name] = value;
        public void SetVector(string name, Vector4 value) => values[name] = value;
        public void SetTexture(string name, Texture value) => values[name] = value;
        #endregion

        #region Keywords and passes
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
        public void SetShaderPassEnabled(string passName, bool enabled) => passes[passName] = enabled;
        #endregion
    }

    /// <summary>Per-draw property overrides; only passed along, never read.</summary>
    public partial class MaterialPropertyBlock { }
}

namespace UnityEngine.Rendering
{
    public enum ShaderPropertyType { Color, Vector, Float, Range, Texture, Int }

    [System.Flags]
    public enum ShaderPropertyFlags
    {
        None = 0, HideInInspector = 1, PerRendererData = 2, Normal = 8, NonModifiableTextureData = 64,
    }
}
