/*
 * Base class for UI panels. The active state of a content RectTransform defines isActive,
 * activation raises UnityEvents and C# actions, and the listed transforms get forced layout
 * rebuilds. Start reads the initial state, optionally deactivates content and finds the longest
 * DOTween timing. ActivateContent is the entry point for showing or hiding: deactivation is
 * deferred through DoTweenHooks when present, and SetContentActive performs the actual switch.
 * Interactability can be dropped for the longest configured DOTween animation and then returns on
 * its own.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using TerraScape.Animations;
using TerraScape.Utilities;
using DoTweenAnimation = DG.Tweening.DOTweenAnimation;

namespace TerraScape.UI
{
    public class Panel : MonoBehaviour
    {
        [SerializeField] protected RectTransform content = null;
        [Tooltip("Add additional components (other than 'Content'!) that should be diabled at start")]
        [SerializeField] private List<GameObject> deactivatedAtStart = new List<GameObject>();
        /// <summary>
        /// Mirrors the content's active state; set in Start and updated by SetContentActive.
        /// </summary>
        public virtual bool isActive { get; protected set; }
        [Tooltip("Check this if the main content of this panel (referenced as 'Content' below) should be deactivated on start")]
        [SerializeField] private bool deactivateContentAtStart = false;
        /// <summary>
        /// True from the start of a hooked deactivation until its callback; it prevents a second
        /// hooked deactivation.
        /// </summary>
        public bool isAnimatingDeactivation { get; private set; } = false;

        [Header("Layout")]
        [SerializeField, Tooltip("Will be rebuild in this exact order!")]
        protected List<RectTransform> forcedRebuildTransforms = new List<RectTransform>();

        [Header("Events")]
        [SerializeField]
        private UnityEngine.Events.UnityEvent onStartEvent = null;
        [SerializeField, Tooltip("Immediate")]
        private UnityEngine.Events.UnityEvent onActivateContentEvent = null;
        [SerializeField]
        private UnityEngine.Events.UnityEvent onContentActivatedEvent = null;
        [SerializeField, Tooltip("Immediate")]
        private UnityEngine.Events.UnityEvent onDeactivateContentEvent = null;
        [SerializeField]
        private UnityEngine.Events.UnityEvent onContentDeactivatedEvent = null;
        public List<DoTweenAnimation> dOTweenAnimations = new List<DoTweenAnimation>();

        [SerializeField] protected bool rebuildDelayed = false;

        private bool isPanelInteractable = true;
        public System.Action onActivated = null;
        public System.Action onDeactivated = null;
        /// <summary>
        /// Longest delay plus duration among dOTweenAnimations, in seconds, computed once in Start.
        /// </summary>
        private float doTweenMaxAnimationTime = 0.0f;
        public float DoTweenMaxAnimationTime => doTweenMaxAnimationTime;
        protected System.Action onDoTweenComplete = null;
        private DoTweenHooks hooks = null;

        public virtual void Start()
        {
            // Taken from activeInHierarchy, so content under an inactive parent counts as
            // inactive.
            isActive = content.gameObject.activeInHierarchy;

            if(hooks == null)
            {
                // Hooks are looked up only on the content object itself; without them,
                // deactivation happens immediately.
                hooks = content.GetComponent<DoTweenHooks>();
            }

            if (deactivateContentAtStart)
            {
                SetContentActive(false);
            }
            foreach (GameObject go in deactivatedAtStart)
            {
                go.SetActive(false);
            }
            // isActive already reflects deactivateContentAtStart here, so panels hidden at start
            // skip the initial rebuild.
            if (isActive)
            {
                RebuildLayout();
                if (rebuildDelayed)
                {
                    RebuildLayoutAtEndOfFrame();
                }
            }
            onStartEvent?.Invoke();

            InitializeDoTween();
        }

        protected virtual void OnDestroy()
        {
            onDoTweenComplete = null;
        }

        private void InitializeDoTween()
        {
            foreach (DoTweenAnimation dotAnimation in dOTweenAnimations)
            {
                // For example, one animation with delay 0.2 s and duration 0.5 s and another with
                // delay 0 s and duration 0.6 s give 0.7 s.
                if (doTweenMaxAnimationTime < (dotAnimation.delay + dotAnimation.duration))
                {
                    doTweenMaxAnimationTime = dotAnimation.delay + dotAnimation.duration;
                }
            }

            SetPanelInteractable(true);
        }

        public bool IsPanelInteractable()
        {
            return isPanelInteractable;
        }

        /// <summary>
        /// With state false and auto true, a timer re-enables interaction after
        /// doTweenMaxAnimationTime. With auto false, the panel stays non-interactable until this is
        /// called again.
        /// </summary>
        protected virtual void SetPanelInteractable(bool state, bool auto = true)
        {
            isPanelInteractable = state;
            if (auto && !state)
            {
                TaskHelper.LogExceptions(TaskHelper.WaitOrCancel(AnimationTimer()));
            }
        }

        private async Task AnimationTimer()
        {
            await TaskHelper.DelayTask(doTweenMaxAnimationTime);

            // onDoTweenComplete runs before the flag switches back to true.
            onDoTweenComplete?.Invoke();

            isPanelInteractable = true;
        }

        public virtual void ActivateContent(bool activate = true, System.Action callback = null, bool tryUseHook = true)
        {
            if (content == null)
            {
                return;
            }

            // The immediate events fire on every call, even when the actual switch below is
            // deferred or skipped.
            if (activate)
            {
                onActivateContentEvent?.Invoke();
            }
            else
            {
                onDeactivateContentEvent?.Invoke();
            }

            // A deactivation that is still animating is told to finish at once. The switch below
            // then runs only if isAnimatingDeactivation has been cleared by then.
            if (isAnimatingDeactivation)
            {
                hooks.FinishCallbackImmediately();
            }

            // Only deactivation is animated. With hooks present and tryUseHook true, content stays
            // active until the hook's callback, which also resets the flag and runs the caller's
            // callback.
            if (tryUseHook && hooks != null && !activate && !isAnimatingDeactivation)
            {
                isAnimatingDeactivation = true;
                hooks.DeactivateAfterAnimation(() =>
                {
                    SetContentActive(activate);
                    isAnimatingDeactivation = false;
                    callback?.Invoke();
                });
            }
            else if(!isAnimatingDeactivation)
            {
                SetContentActive(activate);
                callback?.Invoke();
            }
        }

        /// <summary>
        /// Does nothing when there is no content; outside Start, isActive changes only here.
        /// </summary>
        public void SetContentActive(bool active)
        {
            if (content != null)
            {
                content.gameObject.SetActive(active);
                isActive = active;
                // Layout is rebuilt on activation only, before the activation events fire.
                if (isActive)
                {
                    RebuildLayout();
                    if (rebuildDelayed)
                    {
                        RebuildLayoutAtEndOfFrame();
                    }
                    onContentActivatedEvent?.Invoke();
                    onActivated?.Invoke();
                }
                else
                {
                    onContentDeactivatedEvent?.Invoke();
                    onDeactivated?.Invoke();
                }
            }
        }

        protected void RebuildLayoutAtEndOfFrame(System.Action callback = null)
        {
            StartCoroutine(RebuildLayoutAtEndOfFrameCoroutine(callback));
        }

        /// <summary>
        /// WaitForEndOfFrame resumes after the current frame has rendered, then the layout is
        /// rebuilt again; this is used when rebuildDelayed is set.
        /// </summary>
        private IEnumerator RebuildLayoutAtEndOfFrameCoroutine(System.Action callback = null)
        {
            yield return new WaitForEndOfFrame();
            RebuildLayout();
            callback?.Invoke();
        }

        /// <summary>
        /// Rebuilds UI element layouts when the Game Object becomes active, e.g. updates down-stream size of content fitter boxes when text changes.
        /// Workaround for rebuilding problems. (Setting only one Transform was not sufficient sometimes.)
        /// </summary>
        protected void RebuildLayout()
        {
            Helper.ForceRebuildLayouts(forcedRebuildTransforms);
        }

        /// <summary>
        /// Clears only the C# actions; the serialized UnityEvents stay wired.
        /// </summary>
        public void DeleteCallbacks()
        {
            onActivated = null;
            onDeactivated = null;
        }
    }
}
