using System;
using System.IO;
using Newtonsoft.Json.Linq;
using TerraScape.Configs;
using TerraScape.GameEvents;
using TerraScape.Objectives;
using TerraScape.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Host.Build;

namespace Host
{
    /// <summary>
    /// The objective prefabs of the configuration's objective settings. Configurations.json holds each prefab as a
    /// prefab file does: under objectives.settings[i].prefab its name and its components, each a game type with its
    /// serialized values.
    /// </summary>
    public static class ObjectivePrefabs
    {
        public static void Assign(Configurations configs)
        {
            var json = JObject.Parse(File.ReadAllText(AssetLoader.FindFile(Path.Combine("Assets", "Configs", "Configurations.json"))));
            var settings = (JArray)json["objectives"]?["settings"] ?? new JArray();
            for (int i = 0; i < settings.Count && i < configs.objectives.settings.Count; i++)
            {
                if (configs.objectives.settings[i].prefab == null && settings[i]["prefab"] is JObject prefab)
                    configs.objectives.settings[i].prefab = FromDescription(prefab);
            }
        }

        static GameObject FromDescription(JObject description)
        {
            GameObject prefab = Prefab((string)description["name"]);
            foreach (JObject component in (JArray)description["components"])
            {
                Type type = typeof(GameEvent).Assembly.GetType((string)component["type"], true);
                Component added = prefab.AddComponent(type);
                JsonUtility.FromJsonOverwrite(component["values"]?.ToString() ?? "", added);
            }
            return Placeholders.FillAll(prefab);
        }

        /// <summary>A row of the objective panel: its text, the icon, the progress and the rewards (a reward its amount
        /// and its icon with a tooltip).</summary>
        public static GameObject UiObjectivePrefab(string name)
        {
            GameObject reward = Prefab("Reward", true);
            GameObject rewardIcon = Ui("Icon", reward.transform);
            Add<Button>(rewardIcon);
            Add<UiObjectiveReward>(reward, ("rewardAmountField", Add<TextMeshProUGUI>(Ui("Amount", reward.transform))),
                ("rewardIcon", Add<Image>(rewardIcon)), ("tooltipTrigger", Add<TooltipTrigger>(rewardIcon)));
            Placeholders.FillAll(reward);

            GameObject row = Prefab(name, true);
            // The text before its progress, as UiObjective's row has them: a progress is read after its own text.
            TextMeshProUGUI text = Add<TextMeshProUGUI>(Ui("Text", row.transform));
            GameObject progress = Ui("Progress", row.transform);
            progress.SetActive(false);
            GameObject icon = Ui("Icon", row.transform);
            Add<UiObjective>(row, ("rootLayout", row.GetComponent<RectTransform>()), ("textField", text),
                ("iconParent", icon), ("icon", Add<Image>(icon)), ("progressContainer", progress),
                ("progressField", Add<TextMeshProUGUI>(Ui("Text", progress.transform))), ("rewardPrefab", reward),
                ("rewardContainer", Ui("Rewards", row.transform).transform));
            return Placeholders.FillAll(row);
        }
    }
}
