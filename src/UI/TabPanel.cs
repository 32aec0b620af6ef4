/*
 * Panel that invokes onDeactivateImmediate before every activation or deactivation, then, after
 * deactivating, calls one stored callback; AddDeactivateCallback replaces that callback rather
 * than adding another.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace TerraScape.UI
{
    public class TabPanel : Panel
    {
        [SerializeField] public UnityEvent onDeactivateImmediate;
        private Action deactivateCallback = null;
        public void AddDeactivateCallback(Action callback)
        {
            deactivateCallback = callback;
        }

        public override void ActivateContent(bool activate = true, Action callback = null, bool tryUseHook = true)
        {
            onDeactivateImmediate?.Invoke();

            base.ActivateContent(activate, callback, tryUseHook);

            if (!activate)
            {
                deactivateCallback?.Invoke();
            }
        }
    }
}
