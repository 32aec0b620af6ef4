/*
 * Dropdown that keeps its options as loca keys. It rebuilds the shown option texts whenever the
 * language changes and keeps the current selection.
 */
using System.Collections.Generic;
using System;
using TerraScape.Settings;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace TerraScape.Loca
{
    public class LocalizedDropdown : TMP_Dropdown
    {
        List<string> optionLocas = new List<string>();

        /// <summary>
        /// base.Awake is called here.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            // Removing first keeps at most one subscription.
            CurrentSettings.languageChangeEvent -= UpdateLocas;
            CurrentSettings.languageChangeEvent += UpdateLocas;
        }

        protected override void Start()
        {
            base.Start();
            
        }

        protected override void OnDestroy()
        {
            CurrentSettings.languageChangeEvent -= UpdateLocas;
        }

        public void Init(List<string> optionLocas, int selectedIndex = -1, Action<int> onValueChanged = null)
        {
            this.optionLocas = optionLocas;
            options.Clear();

            foreach (var optionLoca in optionLocas)
            {
                string localizedText = LocaDB.Get(optionLoca, CurrentSettings.currentLanguage);
                options.Add(new TMP_Dropdown.OptionData() { text = localizedText });
            }

            // A negative selectedIndex keeps the current value. Any other value is applied before
            // the shown caption is refreshed.
            if (selectedIndex > -1)
            {
                value = selectedIndex;
            }

            RefreshShownValue();

            base.onValueChanged.AddListener((value) => { onValueChanged?.Invoke(value); });
        }

        public void UpdateLocas()
        {
            // Passes the current value back in so the selection survives the rebuild; the callback
            // argument is left null.
            Init(optionLocas, value);
        }
    }
}
