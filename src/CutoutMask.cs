using UnityEngine;
using UnityEngine.UI;

// implementation is based on: https://www.gamedev.net/tutorials/programming/graphics/effect-stenciling-with-unity-ui-r4041/
public class CutoutMask : Image
{
    // The copy of the base material, kept for the reads that follow until the base changes.
    private Material cutoutMaterial;
    private Material cutoutBaseMaterial;

    public override Material materialForRendering
    {
        get
        {
            Material baseMaterial = base.materialForRendering;
            if (cutoutMaterial == null || cutoutBaseMaterial != baseMaterial)
            {
                if (cutoutMaterial != null) Destroy(cutoutMaterial);
                cutoutBaseMaterial = baseMaterial;
                // Works on a copy so the material shared by other UI graphics keeps its stencil
                // setting.
                cutoutMaterial = new Material(baseMaterial);
                // NotEqual draws only where the stencil was not written, inverting the usual mask so
                // this image shows outside the masked area.
                cutoutMaterial.SetInt("_StencilComp", (int)UnityEngine.Rendering.CompareFunction.NotEqual);
            }
            return cutoutMaterial;
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (cutoutMaterial != null) Destroy(cutoutMaterial);
    }
}
