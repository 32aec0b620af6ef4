/*
 * Localization component that writes the localized text into a TextMeshPro input field. SetLoca
 * with only a key switches to plain lookup. With tags it switches to tag processing and stores the
 * tags. Both refresh the field at once.
 */
using TerraScape.Settings;
using TMPro;
using UnityEngine;
using Localization = TerraScape.Loca.Localization<TMPro.TMP_InputField>;

namespace TerraScape.Loca
{
    [RequireComponent(typeof(TMPro.TMP_InputField))]
    public class TMPInputLocalization : Localization
    {
        TMPro.TMP_InputField _component;

        TMP_InputField component
        {
            get
            {
                // The reference is fetched on first use and again whenever Unity reports it
                // destroyed.
                if (this._component == null)
                {
                    this._component = GetComponent<TMP_InputField>();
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
