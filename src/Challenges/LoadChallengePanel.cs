/*
 * Reuses the map load panel for challenges: after the base Start runs, the directory and file
 * suffix point at the challenge locations.
 */
using TerraScape.Configs;
using TerraScape.Gameplay;
using TerraScape.Loca;
using TerraScape.Map.Editor;
using TerraScape.UI;
using TerraScape.Utilities;
using UnityEngine;

namespace TerraScape.Challenges
{
    public class LoadChallengePanel : LoadMapPanel
    {
        public override void Start()
        {
            base.Start();
            directoryPath = ChallengeData.projectDirectoryPath;
            saveAppendix = ChallengeData.saveAppendix;
        }
    }
}
