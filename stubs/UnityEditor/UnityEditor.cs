// Stand-in for UnityEditor (the editor cannot be had here): the game imports the namespace (HexMapEditor, compiled with
// UNITY_EDITOR) and uses none of its types; the editor's application class stands for it.
namespace UnityEditor
{
    public static class EditorApplication { }
}
