// Stand-in for the engine's render pipeline core (volumes and their parameters), not the engine:
// plain data holders, nothing is rendered.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    /// <summary>A volume: a profile with its blend data. profile returns one instance each time.</summary>
    public partial class Volume : MonoBehaviour
    {
        public bool isGlobal = true;
        public float weight = 1f;
        public float priority;
        public VolumeProfile sharedProfile;
        VolumeProfile m_Profile;

        /// <summary>The volume's own profile: the shared one when set, else a new empty one.</summary>
        public VolumeProfile profile
        {
            // When sharedProfile is set, this returns that same object, so edits made through
            // profile also change the shared asset. Unity instead makes a copy of sharedProfile
            // the first time profile is read and keeps it.
            get => m_Profile ??= sharedProfile ?? ScriptableObject.CreateInstance<VolumeProfile>();
            set => m_Profile = value;
        }
    }

    public partial class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        /// <summary>
        /// A component whose type derives from T also matches here, and the first one in list order
        /// wins. Unity's TryGet matches the exact type only.
        /// </summary>
        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            foreach (VolumeComponent c in components)
                if (c is T t) { component = t; return true; }
            component = null;
            return false;
        }

        /// <summary>
        /// A second component of the same type is just appended here. Unity's Add throws when the
        /// profile already holds one of that type.
        /// </summary>
        public T Add<T>() where T : VolumeComponent
        {
            T component = ScriptableObject.CreateInstance<T>();
            components.Add(component);
            return component;
        }
    }

    public partial class VolumeComponent : ScriptableObject
    {
        public bool active = true;
    }

    public abstract partial class VolumeParameter
    {
        public bool overrideState;
    }

    public partial class VolumeParameter<T> : VolumeParameter
    {
        protected T m_Value;
        public virtual T value { get => m_Value; set => m_Value = value; }

        public VolumeParameter(T value = default, bool overrideState = false)
        {
            m_Value = value;
            this.overrideState = overrideState;
        }

    }

    public partial class BoolParameter : VolumeParameter<bool>
    {
        public BoolParameter(bool value, bool overrideState = false) : base(value, overrideState) { }
    }

    public partial class FloatParameter : VolumeParameter<float>
    {
        public FloatParameter(float value, bool overrideState = false) : base(value, overrideState) { }
    }

    /// <summary>A float kept at or above min.</summary>
    public partial class MinFloatParameter : FloatParameter
    {
        public float min;
        public MinFloatParameter(float value, float min, bool overrideState = false) : base(value, overrideState) { this.min = min; }
        public override float value { get => m_Value; set => m_Value = Mathf.Max(value, min); }
    }

    /// <summary>A float kept between min and max.</summary>
    public partial class ClampedFloatParameter : FloatParameter
    {
        public float min, max;
        public ClampedFloatParameter(float value, float min, float max, bool overrideState = false) : base(value, overrideState) { this.min = min; this.max = max; }
        public override float value { get => m_Value; set => m_Value = Mathf.Clamp(value, min, max); }
    }

    public partial class NoInterpMinFloatParameter : VolumeParameter<float>
    {
        public float min;
        public NoInterpMinFloatParameter(float value, float min, bool overrideState = false) : base(value, overrideState) { this.min = min; }
        public override float value { get => m_Value; set => m_Value = Mathf.Max(value, min); }
    }

    public partial class IntParameter : VolumeParameter<int>
    {
        public IntParameter(int value, bool overrideState = false) : base(value, overrideState) { }
    }

    public partial class NoInterpIntParameter : VolumeParameter<int>
    {
        public NoInterpIntParameter(int value, bool overrideState = false) : base(value, overrideState) { }
    }

    /// <summary>An int kept between min and max.</summary>
    public partial class ClampedIntParameter : IntParameter
    {
        public int min, max;
        public ClampedIntParameter(int value, int min, int max, bool overrideState = false) : base(value, overrideState) { this.min = min; this.max = max; }
        public override int value { get => m_Value; set => m_Value = Mathf.Clamp(value, min, max); }
    }

    public partial class NoInterpClampedIntParameter : VolumeParameter<int>
    {
        public int min, max;
        public NoInterpClampedIntParameter(int value, int min, int max, bool overrideState = false) : base(value, overrideState) { this.min = min; this.max = max; }
        public override int value { get => m_Value; set => m_Value = Mathf.Clamp(value, min, max); }
    }

    public partial class ColorParameter : VolumeParameter<Color>
    {
        public ColorParameter(Color value, bool overrideState = false) : base(value, overrideState) { }
    }

    public partial class Vector2Parameter : VolumeParameter<Vector2>
    {
        public Vector2Parameter(Vector2 value, bool overrideState = false) : base(value, overrideState) { }
    }

    public partial class Texture2DParameter : VolumeParameter<Texture>
    {
        public Texture2DParameter(Texture value, bool overrideState = false) : base(value, overrideState) { }
    }

    /// <summary>XR texture settings: the number of views (eyes) rendered.</summary>
    public static partial class TextureXR
    {
        public static int maxViews;
    }
}
