/*
 * Base for components that show localized text on a Unity UI element. UpdateLoca builds the string
 * from locaId, either plain or with tags depending on useTags, and hands it to the subclass's
 * SetText. It runs on Start, on every enable, on editor validation and on each language change
 * event. Subclasses set locaId, useTags and locaParams through their SetLoca overloads.
 */
using System;
using TerraScape.Settings;
using UnityEngine;

namespace TerraScape.Loca
{
    public abstract class
        Localization<T> : MonoBehaviour where T : UnityEngine.Component
    {
        [SerializeField] protected string locaId;
        protected bool useTags;

        protected string locaText;
        protected LocaTag[] locaParams;

        void Awake()
        {
            // Removing before adding keeps at most one subscription per component.
            CurrentSettings.languageChangeEvent -= UpdateLoca;
            CurrentSettings.languageChangeEvent += UpdateLoca;
        }

        void Start()
        {
            UpdateLoca();
        }

        void OnEnable()
        {
            UpdateLoca();
        }

        void OnValidate()
        {
            // Reloads the table before refreshing, so edits made in the editor show the current
            // table.
            LocaDB.Init();
            UpdateLoca();
        }

        void OnDestroy()
        {
            CurrentSettings.languageChangeEvent -= UpdateLoca;
        }

        public void UpdateLoca()
        {
            if (useTags)
            {
                UpdateParamsLoca();
            }
            else
            {
                UpdateSimpleLoca();
            }
        }

        /// <summary>
        /// Updates the localization text when ID only
        /// </summary>
        private void UpdateSimpleLoca()
        {
            string text = "";
            if (locaId != null)
            {
                // Space-separated ids are looked up one by one and joined with single spaces: "a
                // b" gives Get("a") + " " + Get("b"). Any unknown id shows as itself.
                string[] ids = locaId.Split(' ');
                if (ids.Length > 1)
                {
                    //loca with space is multivalue loca
                    for (int i = 0; i < ids.Length; i++)
                    {
                        if (i > 0)
                        {
                            text += " ";
                        }

                        text += LocaDB.Get(ids[i], CurrentSettings.currentLanguage);
                    }
                }
                else
                {
                    text = LocaDB.Get(locaId, CurrentSettings.currentLanguage);
                }
            }

            this.locaText = text;

            SetText(this.locaText);
        }

        /// <summary>
        /// Updates the localization text when using additional parameters
        /// </summary>
        private void UpdateParamsLoca()
        {
            string text = "";
            if (locaId != null)
            {
                text = LocaDB.Get(locaId, CurrentSettings.currentLanguage);
                if (this.locaParams != null)
                {
                    // Tags run in array order, each on the output of the previous one.
                    foreach (var locaTag in this.locaParams)
                    {
                        text = locaTag.ProcessText(text);
                    }
                }
            }

            this.locaText = text;

            SetText(this.locaText);
        }

        protected abstract string GetText();
        protected abstract void SetText(string text);

        public abstract void SetLoca(string loca);
        public abstract void SetLoca(string loca, params LocaTag[] locaTags);
    }
}
