/*
 * Follows its own enabled state: enabling shows and enables the base content, disabling hides and
 * tints it, and invert reverses both.
 */
using DG.Tweening;
using TerraScape.Configs;
using TerraScape.Loca;
using TMPro;
using UnityEngine;

namespace TerraScape.UI
{
    public class GameObjectDependentContent : InputDependentContent
    {
        [SerializeField]
        bool invert;

        protected override void Awake()
        {
            base.Awake();
        }

        protected override void Start()
        {
            base.Start();
        }
        private void OnEnable()
        {
            ShowAndEnableContent(true);
        }
        private void OnDisable()
        {
            ShowAndEnableContent(false);
        }

        protected override void ShowAndEnableContent(bool show = true)
        {
            // This stacks with the base class's inverted flag, so with both set, show reaches the
            // content unchanged.
            base.ShowAndEnableContent(invert ? !show : show);
        }
    }
}
