/*
 * One labeled numeric input row. The Set methods fill the label, icon and text from a building,
 * extra card or map ranking, and subscribe a callback that receives that item's key with the
 * parsed integer on each edit. Listeners are only ever added, so calling a Set or
 * AddOnValueChangedCallback method again on the same row keeps the earlier callbacks firing too.
 */
using DG.Tweening;
using TerraScape.Configs;
using TerraScape.Loca;
using TerraScape.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TerraScape.UI
{
    public class NumInputButton : MonoBehaviour
    {
        [SerializeField]
        private TMPLocalization loca;
        [SerializeField]
        private Image icon;
        [SerializeField]
        public TMP_InputField input;
        public void SetBuilding(Building building, string value, System.Action<BuildingType, int> onValueChanged)
        {
            loca.SetLoca(building.buildingLoca);
            icon.sprite = building.image;
            // The text is set before the listener is attached, so filling in the initial value
            // does not reach onValueChanged.
            input.text = value;
            input.onValueChanged.AddListener((string x) => { onValueChanged?.Invoke(building.buildingType, GetValueAsInt()); });
        }
        public void SetExtra(ExtraCard extra, string value, System.Action<ExtraCardType, int> onValueChanged)
        {
            loca.SetLoca(extra.cardLoca);
            icon.sprite = extra.image;
            input.text = value;
            input.onValueChanged.AddListener((string x) => { onValueChanged?.Invoke(extra.cardType, GetValueAsInt()); });
        }
        public void SetMapRanking(MapRanking ranking, string value, System.Action<MapRanking, int> onValueChanged)
        {
            loca.SetLoca(ranking.ToLocaId());
            // Map rankings leave the icon as it was.
            input.text = value;
            input.onValueChanged.AddListener((string x) => { onValueChanged?.Invoke(ranking, GetValueAsInt()); });
        }
        public int GetValueAsInt()
        {
            int val = 0;
            // TryParse leaves 0 on failure, so empty or non-numeric text such as "" or "-" reads
            // as 0.
            int.TryParse(input.text, out val);
            return val;
        }
        public void SetInputValue(string value)
        {
            input.text = value;
        }
        public void SetLoca(string locaId)
        {
            loca.SetLoca(locaId);
        }
        public void SetImage(Sprite image)
        {
            icon.sprite = image;
            // A null sprite hides the icon object.
            icon.gameObject.SetActive(image != null);
        }
        public void AddOnValueChangedCallback(System.Action<string> onValueChanged)
        {
            input.onValueChanged.AddListener((string value) => { onValueChanged?.Invoke(value); });
        }
        public void AddOnValueChangedCallback(System.Action<int> onValueChanged)
        {
            input.onValueChanged.AddListener((string value) => { onValueChanged?.Invoke(GetValueAsInt()); });
        }

        public void SetLocaText(string locaId)
        {
           loca.SetLoca(locaId);
        }
    }
}
