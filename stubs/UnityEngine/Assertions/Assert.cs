// Stand-in for UnityEngine.Assertions (the engine cannot be had here): the game imports the namespace and calls none
// of its methods.
namespace UnityEngine.Assertions
{
    public static class Assert { }
}
