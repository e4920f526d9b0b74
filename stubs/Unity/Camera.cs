// Stand-in for the Unity engine (not the engine): the Camera component; the rendering/physics areas add its members.
namespace UnityEngine
{
    /// <summary>A camera (data only).</summary>
    public partial class Camera : Behaviour { }
}
