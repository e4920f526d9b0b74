// Stand-in for the engine's audio listener, not the engine: nothing is heard; only enabled is kept.
namespace UnityEngine
{
    public partial class AudioListener : Behaviour { }
}
