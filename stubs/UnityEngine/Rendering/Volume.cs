// Stand-in for UnityEngine.Rendering's Volume, VolumeProfile and CompareFunction (the engine cannot be had here): a
// post-processing volume holds its profile; nothing is rendered.
namespace UnityEngine.Rendering
{
    public enum CompareFunction { Disabled = 0, Never = 1, Less = 2, Equal = 3, LessEqual = 4, Greater = 5, NotEqual = 6, GreaterEqual = 7, Always = 8 }

    public class VolumeProfile : ScriptableObject { }

    public class Volume : MonoBehaviour
    {
        [SerializeField] VolumeProfile m_Profile;

        /// <summary>The profile in use (the shared one; the engine would copy it on first read).</summary>
        public VolumeProfile profile { get => m_Profile; set => m_Profile = value; }
    }
}
