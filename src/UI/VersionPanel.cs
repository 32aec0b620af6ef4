using UnityEngine;

namespace TerraScape.UI
{
    public class VersionPanel : MonoBehaviour
    {
        [SerializeField] string versionTypeLoca = "";

        [SerializeField] bool showVersionType;
        [SerializeField] bool showVersionNumber;

        [SerializeField] TerraScape.Loca.TMPLocalization versionType;
        [SerializeField] TerraScape.Loca.TMPLocalization versionNumber;

        void Start()
        {
            if (showVersionType)
            {
                this.versionType.SetLoca(versionTypeLoca);
            }

            if (showVersionNumber)
            {
                // The version number is passed as a loca key and, when no entry matches, the key
                // text itself is shown.
                this.versionNumber.SetLoca(Application.version);
            }
        }
    }
}
