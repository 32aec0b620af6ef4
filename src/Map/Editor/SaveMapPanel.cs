using System;
using System.IO;
using TerraScape.Gameplay;
using TerraScape.Settings;
using TerraScape.UI;
using TerraScape.Utilities;
using TMPro;
using UnityEngine;

namespace TerraScape.Map.Editor
{
    /// <summary>
    /// Editor panel that saves under the typed name in directoryPath with saveAppendix, through
    /// onSave (e.g. the map editor's SaveMap). An existing file is only replaced after a yes in the
    /// dialog; a failed save is reported there.
    /// </summary>
    public class SaveMapPanel : Panel
    {
        #region Fields
        [SerializeField]
        private TMP_InputField fileNameInput;
        [SerializeField]
        private string overwriteHeadingLoca = "ui_save";
        [SerializeField]
        private string overwriteTextLoca = "ui_save_overwrite";
        [SerializeField]
        private string saveFailedHeadingLoca = "ui_save";
        [SerializeField]
        private string saveFailedTextLoca = "ui_save_failed";

        protected string directoryPath;
        protected string saveAppendix;

        private Action<string, Action<bool>> onSave;
        private DialogPanel dialogPanel;
        #endregion

        #region Functions
        public override void Start()
        {
            base.Start();
            directoryPath = MapData.projectDirectoryPath;
            saveAppendix = MapData.saveAppendix;
        }

        public void Initialize(DialogPanel dialogPanel, Action<string, Action<bool>> onSave = null)
        {
            this.dialogPanel = dialogPanel;
            this.onSave = onSave;
        }

        /// <summary>
        /// Keyboard shortcuts stay off while the panel is open, so typing the name triggers none.
        /// </summary>
        public void ActivateContent(bool activate)
        {
            base.ActivateContent(activate);
            CurrentSettings.keyboardActionsDisabled = activate;
        }

        /// <summary>
        /// An empty name does nothing.
        /// </summary>
        public void SelectSave()
        {
            string fileName = fileNameInput.text.Trim();
            if (fileName.Length == 0)
            {
                return;
            }

            if (File.Exists(Helper.FilenameToPath(directoryPath, fileName, saveAppendix)))
            {
                dialogPanel.ShowDialog(DialogType.YesNo, overwriteHeadingLoca, overwriteTextLoca, (option, inputValue) =>
                {
                    if (option == DialogOption.Positive)
                    {
                        Save(fileName);
                    }
                });
            }
            else
            {
                Save(fileName);
            }
        }

        private void Save(string fileName)
        {
            ActivateContent(false);
            onSave?.Invoke(fileName, (bool success) =>
            {
                if (!success && dialogPanel != null)
                {
                    dialogPanel.ShowDialog(DialogType.Ok, saveFailedHeadingLoca, saveFailedTextLoca);
                }
            });
        }
        #endregion
    }
}
