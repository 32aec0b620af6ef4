/*
 * Covers and uncovers the screen with two images. A fade-in raises the fade-in image from
 * transparent to opaque. A fade-out lowers the fade-out image from opaque to transparent and then
 * hides the panel. Both directions share isFading and the callback chains: a request made during a
 * fade only appends its callback, and StartCountdown fires the chain shortly after the cross-fade
 * ends and clears isFading.
 */
using UnityEngine;
using System.Threading.Tasks;
using TerraScape.Gameplay;
using TerraScape.Utilities;
using UnityEngine.UI;

namespace TerraScape.UI
{
    public class OverlayPanel : Panel
    {
        [SerializeField] float fadeInTime = 1.5f;
        [SerializeField] float fadeOutTime = 1.5f;

        [SerializeField] private Image fadeInImage = default;
        [SerializeField] private Image fadeOutImage = default;

        /// <summary>
        /// Callback chains invoked when the matching fade ends; each Completed method clears its
        /// own chain.
        /// </summary>
        private System.Action onFadeOutComplete = null;
        private System.Action onFadeInComplete = null;
        private bool isFading = false;

        protected override void OnDestroy()
        {
            base.OnDestroy();
            onFadeOutComplete = null;
            onFadeInComplete = null;
        }

        public void StartFadeOut(System.Action onComplete = null)
        {
            if (isFading)
            {
                // A pending fade-out has a non-null chain to join. Otherwise the callback is added
                // to the fade-in chain.
                if (onFadeOutComplete != null) onFadeOutComplete += onComplete;
                else onFadeInComplete += onComplete;
            }
            else
            {
                onFadeOutComplete = onComplete;
                // Added after the caller's callback, so that runs first; then the chain is cleared
                // and the panel hidden.
                onFadeOutComplete += FadeOutCompleted;
                isFading = true;
                // While a loading screen is up, the fade-out waits for its completion event.
                if (LoadingScreen.IsActive())
                {
                    LoadingScreen.onComplete += FadeOut;
                }
                else
                {
                    FadeOut();
                }
            }
        }

        /// <summary>
        /// Jumps straight to the fully covered state, without a countdown and without touching
        /// isFading.
        /// </summary>
        public void SetToOpaque()
        {
            fadeOutImage.gameObject.SetActive(false);
            fadeInImage.gameObject.SetActive(true);
            Show();
            fadeInImage.canvasRenderer.SetAlpha(1);
        }

        public void StartFadeIn(System.Action onComplete = null)
        {
            if (isFading)
            {
                onFadeInComplete += onComplete;
            }
            else
            {
                onFadeInComplete = onComplete;
                onFadeInComplete += FadeInCompleted;
                isFading = true;
                fadeOutImage.gameObject.SetActive(false);
                fadeInImage.gameObject.SetActive(true);
                Show();
                // Alpha is reset to zero first, so the cross-fade always starts from transparent.
                fadeInImage.canvasRenderer.SetAlpha(0);
                fadeInImage.CrossFadeAlpha(1, fadeInTime, false);
                // Waits 0.05 s beyond the fade time, for example 1.55 s when fadeInTime is 1.5, so
                // the callbacks fire after the cross-fade has ended.
                StartCountdown(fadeInTime + 0.05f, () => onFadeInComplete?.Invoke());
            }
        }

        private void FadeOut()
        {
            fadeOutImage.gameObject.SetActive(true);
            fadeInImage.gameObject.SetActive(false);
            Show();
            // The fade-out image is reset to opaque so its cross-fade is visible each time.
            fadeOutImage.canvasRenderer.SetAlpha(1);
            fadeOutImage.CrossFadeAlpha(0, fadeOutTime, false);
            StartCountdown(fadeOutTime + 0.05f, () => onFadeOutComplete?.Invoke());
        }

        private async Task StartCountdown(float waitForSeconds, System.Action callback)
        {
            // isFading is cleared only after the callback has run.
            await TaskHelper.WaitOrCancel(TaskHelper.DelayTask(waitForSeconds));

            callback?.Invoke();
            isFading = false;
        }

        public void FadeOutCompleted()
        {
            onFadeOutComplete = null;
            Show(false);
        }

        public void FadeInCompleted()
        {
            onFadeInComplete = null;
        }

        public void Show(bool show = true)
        {
            ActivateContent(show);
        }
    }
}
