// Stand-in for UnityEngine's legacy Input class (the engine cannot be had here): it reads the same mouse as the Input
// System stand-in.
namespace UnityEngine
{
    public static class Input
    {
        /// <summary>The pointer in screen pixels (z = 0).</summary>
        public static Vector3 mousePosition => InputSystem.Mouse.current.position.ReadValue();
    }
}
