/*
 * Localization component that writes the localized text into a legacy UI Text. SetLoca with only a
 * key uses plain lookup. With tags it stores the tags and processes them. Both refresh the text at
 * once.
 */
using UnityEngine;
using UnityEngine.UI;
using TerraScape.Settings;
using TerraScape.Loca;

namespace TerraScape.Loca
{
    [RequireComponent(typeof(Text))]
    public class TextLocalization : Localization<Text>
    {
        private Text _component;

        Text component
        {
            get
            {
                // Fetched on first use and again after Unity reports it destroyed.
                if (this._component == null)
                {
                    this._component = GetComponent<Text>();
                }

                return this._component;
            }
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

        public override void SetLoca(string loca, params LocaTag[] locaTags)
        {
            this.useTags = true;
            this.locaId = loca;
            this.locaParams = locaTags;
            this.UpdateLoca();
        }
    }
}
