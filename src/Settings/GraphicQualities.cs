/*
 * ScriptableObject holding the GraphicQuality entries, each matched to an engine quality level
 * through qualityLevel. It applies a level together with its post-processing profile by calling
 * into GraphicSettings.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace TerraScape.Settings
{
    [CreateAssetMenu(fileName = "GraphicQualities", menuName = "TerraScape/Settings/GraphicQualities", order = 1)]
    public class GraphicQualities : ScriptableObject
    {
        [SerializeField] private GraphicQualities graphicQualitySettings;

        [SerializeField] public List<GraphicQuality> qualities = new List<GraphicQuality>();

        public void SetCurrentQuality(GraphicQuality quality)
        {
            // Passing true applies expensive changes such as anti-aliasing immediately.
            QualitySettings.SetQualityLevel(quality.qualityLevel, true);
            GraphicSettings.AdaptPostProcessingStatic(quality);
        }

        //Setting quality based on unity Quality setting
        public void SetCurrentQuality(int qualityLevel)
        {
            QualitySettings.SetQualityLevel(qualityLevel, true);
            // When no entry has this level, FirstOrDefault passes the type's default value on to
            // post-processing.
            GraphicQuality quality = qualities.FirstOrDefault(x => (x.qualityLevel == qualityLevel));
            GraphicSettings.AdaptPostProcessingStatic(quality);
        }

        public GraphicQuality GetCurrentQuality()
        {
            int qualityLevel = QualitySettings.GetQualityLevel();
            // Finds the entry for the engine's active level.
            return qualities.FirstOrDefault(x => (x.qualityLevel == qualityLevel));
        }

        public GraphicQuality GetQualityLevel(int i)
        {
            return qualities.FirstOrDefault(x => (x.qualityLevel == i));
           
        }
    }

}
