// Stand-in for UnityEngine.UIElements (the engine cannot be had here): the game imports the namespace (HexMapEditor)
// and uses none of its types; its base element stands for it.
namespace UnityEngine.UIElements
{
    public class VisualElement { }
}
