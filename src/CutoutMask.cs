using UnityEngine;
using UnityEngine.UI;

// implementation is based on: https://www.gamedev.net/tutorials/programming/graphics/effect-stenciling-with-unity-ui-r4041/
public class CutoutMask : Image
{
    public override Material materialForRendering
    {
        get
        {
            // Works on a copy so the material shared by other UI graphics keeps its stencil
            // setting.
            Material mat = new Material(base.materialForRendering);
            // NotEqual draws only where the stencil was not written, inverting the usual mask so
            // this image shows outside the masked area.
            mat.SetInt("_StencilComp", (int)UnityEngine.Rendering.CompareFunction.NotEqual);
            return mat;
        }
    }
}
