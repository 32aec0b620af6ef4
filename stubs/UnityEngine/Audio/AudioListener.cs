// Stand-in for UnityEngine's AudioListener (the engine cannot be had here): the point sound is heard from; nothing is heard.
namespace UnityEngine
{
    public sealed class AudioListener : Behaviour { }
}
