/*
 * A button with a localized label that forwards clicks to a public onClick action.
 */
using System;
using TerraScape.Loca;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TerraScape.UI
{
    [RequireComponent(typeof(Button))]
    public class LocaTextButton : MonoBehaviour
    {
        [SerializeField]
        private TMPLocalization loca;

        public Action onClick;

        /// <summary>
        /// The listener reads onClick when a click happens, so the action can be assigned or
        /// changed at any time after Start.
        /// </summary>
        void Start() { GetComponent<Button>().onClick.AddListener(OnClick); }

        void Destroy() { GetComponent<Button>().onClick.RemoveListener(OnClick); }

        public void SetLoca(string locaId) { loca.SetLoca(locaId); }

        private void OnClick() { onClick?.Invoke(); }
    }
}
