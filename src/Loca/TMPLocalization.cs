/*
 * Localization component that writes the localized text into a TextMeshProUGUI label. SetLoca with
 * only a key switches to plain lookup. With tags it switches to tag processing and stores the
 * tags. Both refresh the label at once.
 */
using UnityEngine;
using TMPro;
using TerraScape.Settings;
using TerraScape.Loca;

namespace TerraScape.Loca
{
    [RequireComponent(typeof(TMPro.TextMeshProUGUI))]
    public class TMPLocalization : Localization<TextMeshProUGUI>
    {
        TextMeshProUGUI _component;

        TextMeshProUGUI component
        {
            get
            {
                // The reference is fetched on first use and again whenever Unity reports it
                // destroyed.
                if (this._component == null)
                {
                    this._component = GetComponent<TextMeshProUGUI>();
                }

                return this._component;
            }
        }

        public Color textColor
        {
            get { return this.component.color; }
        }

        protected override string GetText()
        {
            return component != null ? component.text : null;
        }

        protected override void SetText(string text)
        {
            if (this.component != null)
            {
                this.component.text = text;
            }
        }

        public override void SetLoca(string loca)
        {
            this.useTags = false;
            this.locaId = loca;
            this.UpdateLoca();
        }

        public override void SetLoca(string loca, params LocaTag[] locaParams)
        {
            this.useTags = true;
            this.locaId = loca;
            this.locaParams = locaParams;
            this.UpdateLoca();
        }
    }
}
