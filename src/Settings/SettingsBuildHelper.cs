/*
 * Component that only holds a serialized GraphicQualities asset reference and has no methods.
 */
using UnityEngine;


namespace TerraScape.Settings
{   
    public class SettingsBuildHelper : MonoBehaviour
    {
        [SerializeField] private GraphicQualities graphicQualitySettings;
    }
    
    
}
