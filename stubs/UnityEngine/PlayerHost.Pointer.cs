// Stand-in for the pointer of the Unity player: the object under the mouse, set by the Player's commands.
namespace UnityEngine
{
    public static partial class PlayerHost
    {
        public static GameObject PointerTarget { get; set; }
    }
}
