using System;
using System.Collections.Generic;
using System.IO;
using TerraScape.Gameplay;
using TerraScape.Settings;
using TerraScape.UI;
using UnityEngine;

namespace TerraScape.Map.Editor
{
    /// <summary>
    /// Editor panel listing the saved maps of directoryPath (files ending in saveAppendix); picking
    /// one closes the panel and hands its name, without folder and suffix, to onLoad, e.g. the
    /// map editor's LoadMap. A failed load is reported in the dialog.
    /// </summary>
    public class LoadMapPanel : Panel
    {
        #region Fields
        [SerializeField]
        private RectTransform filesContainer;
        [SerializeField]
        private LocaTextButton fileButtonPrefab;
        [SerializeField]
        private string loadFailedHeadingLoca = "ui_load";
        [SerializeField]
        private string loadFailedTextLoca = "ui_load_failed";

        protected string directoryPath;
        protected string saveAppendix;

        private Action<string, Action<bool>> onLoad;
        private Action onOpen;
        private DialogPanel dialogPanel;
        private List<LocaTextButton> fileButtons = new List<LocaTextButton>();
        #endregion

        #region Functions
        public override void Start()
        {
            base.Start();
            directoryPath = MapData.projectDirectoryPath;
            saveAppendix = MapData.saveAppendix;
        }

        public void Initialize(DialogPanel dialogPanel, Action<string, Action<bool>> onLoad = null, Action onOpen = null)
        {
            this.dialogPanel = dialogPanel;
            this.onLoad = onLoad;
            this.onOpen = onOpen;
        }

        /// <summary>
        /// Opening lists the files again. Keyboard shortcuts stay off while the panel is open.
        /// </summary>
        public void ActivateContent(bool activate)
        {
            base.ActivateContent(activate);

            if (activate)
            {
                CreateFileButtons();
                onOpen?.Invoke();
            }

            CurrentSettings.keyboardActionsDisabled = activate;
        }

        /// <summary>
        /// One button per save file, sorted by name; a missing folder lists nothing.
        /// </summary>
        private void CreateFileButtons()
        {
            foreach (LocaTextButton button in fileButtons)
            {
                Destroy(button.gameObject);
            }
            fileButtons.Clear();

            if (!Directory.Exists(directoryPath))
            {
                return;
            }

            List<string> files = new List<string>(Directory.GetFiles(directoryPath, "*" + saveAppendix));
            files.Sort(StringComparer.OrdinalIgnoreCase);
            foreach (string file in files)
            {
                string fileName = Path.GetFileName(file);
                fileName = fileName.Substring(0, fileName.Length - saveAppendix.Length);

                LocaTextButton button = Instantiate(fileButtonPrefab, filesContainer);
                button.name = fileName;
                button.SetLoca(fileName);
                button.onClick = () => SelectLoad(fileName);
                fileButtons.Add(button);
            }
            RebuildLayout();
        }

        public void SelectLoad(string fileName)
        {
            ActivateContent(false);
            onLoad?.Invoke(fileName, (bool success) =>
            {
                if (!success && dialogPanel != null)
                {
                    dialogPanel.ShowDialog(DialogType.Ok, loadFailedHeadingLoca, loadFailedTextLoca);
                }
            });
        }
        #endregion
    }
}
