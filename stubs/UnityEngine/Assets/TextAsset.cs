// Stand-in for UnityEngine's TextAsset (the engine cannot be had here): the text of a file asset.
namespace UnityEngine
{
    public class TextAsset : Object
    {
        [SerializeField] string m_Text = "";

        public TextAsset() { }

        public TextAsset(string text) { m_Text = text ?? ""; }

        public string text => m_Text;
    }
}
