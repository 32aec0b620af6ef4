/*
 * Shows a pooled points label above a hex cell and counts its number toward a target one step at a
 * time. SetTotalPoints and SetTotalMBPoints reset the state and start UpdatePoints. UpdatePoints
 * walks currentAnimationPoints toward currentPoints with a delay per step, playing a sound,
 * recolouring negative values and switching to the quality rect that matches the shown value.
 * AddAnimationPoints and AddAnimationRangePoints move the target while counting, and a running
 * loop follows the new value. Once all expected range contributions have arrived and the shown
 * value equals totalPoints, PointsIncreaseFinished detaches the cell, waits the quality rect's
 * despawn delay and fires the finish event and callback.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TerraScape.Audio;
using TerraScape.Configs;
using TerraScape.Map;
using TerraScape.Utilities;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;
using MyBox;
using TMPro;

namespace TerraScape.UI
{
    public class PointsLabelAnimated : PooledUiElement
    {
        [Header("Settings")]
        [SerializeField]
        private bool colorizeNegativePoints = true;
        [SerializeField]
        private Color colorNeg = Color.white;
        #region anim
        [SerializeField]
        private RectTransform pointsTotal;
        [SerializeField]
        private TextMeshProUGUI pointsTotalText;
        /// <summary>
        /// Searched in order: the first entry whose pointLimit is at least totalPoints supplies the
        /// step delay, and the last entry is used when no limit is high enough.
        /// </summary>
        [SerializeField]
        [Tooltip("When the total points are less than the point limit that speed will be used!")]
        private AnimationStep[] pointAnimationSettings;
        /// <summary>
        /// Seconds between two counting steps. UpdatePoints overwrites it from
        /// pointAnimationSettings every time it starts, so this initial value never reaches the
        /// counting loop.
        /// </summary>
        private float pointsAnimationStepSec = 0.075f;

        /// <summary>
        /// Raised after every single step in either direction, once the text and quality rect have
        /// been updated.
        /// </summary>
        [SerializeField]
        [FormerlySerializedAs("onPointsIncreaseStep")]
        public UnityEvent onPointsAnimationStep;
        /// <summary>
        /// Raised once counting has finished and the current quality rect's despawn delay has
        /// passed, just before the per-call callback.
        /// </summary>
        [SerializeField]
        [FormerlySerializedAs("onPointsIncreaseFinished")]
        public UnityEvent onPointsAnimationFinished;
        #endregion

        #region quality
        [Header("Qualities")]
        [SerializeField]
        private RectTransform defaultQualityRect;
        /// <summary>
        /// Each entry pairs a PointsQuality with the rect shown for it, and the first match for a
        /// quality wins. PointsIncreaseFinished indexes this list, so it needs at least one entry.
        /// </summary>
        [SerializeField]
        private List<QualityRect> qualityRects = new List<QualityRect>();
        [SerializeField]
        private ParticleSystem qualityParticles;
        #endregion

        #region merged building
        [Header("Merged Buildings")]
        [SerializeField]
        private float mergedBuildingBatchDelaySec = 1f;
        [SerializeField]
        private TextMeshProUGUI mergedBuildingPointsText;
        [SerializeField]
        private RectTransform mergedBuildingQualityRect;
        /// <summary>
        /// When false, merged building points are not counted up but shown at once as the final
        /// number for mergedBuildingsDisplaySec.
        /// </summary>
        [SerializeField]
        private bool countMergedBuildingPoints = true;
        [SerializeField]
        [ConditionalField(nameof(countMergedBuildingPoints), true)]
        private float mergedBuildingsDisplaySec = 2f;
        #endregion

        #region sound
        [Header("Sound")]
        [SerializeField]
        private AudioClip pointsIncreaseAudioClip;
        [SerializeField]
        private AudioClip pointsDecreaseAudioClip;
        /// <summary>
        /// Chooses where sounds play: through the placed building of the label's cell, using the
        /// building volume scales, or as a spawned one-shot at audioSource's position, using the
        /// own volume scales.
        /// </summary>
        [SerializeField]
        private bool useBuildingSoundSource = true;
        [SerializeField]
        [ConditionalField(nameof(useBuildingSoundSource), true)]
        private float ownPointsVolumeScale = 0.1f;
        [SerializeField]
        [ConditionalField(nameof(useBuildingSoundSource), false)]
        private float buildingPointsVolumeScale = 0.25f;
        [SerializeField]
        [ConditionalField(nameof(useBuildingSoundSource), true)]
        private AudioSource audioSource;
        [SerializeField]
        [ConditionalField(nameof(useBuildingSoundSource), true)]
        private float ownQualityVolumeScale = 1f;
        [SerializeField]
        [ConditionalField(nameof(useBuildingSoundSource), false)]
        private float buildingQualityVolumeScale = 0.5f;
        [SerializeField]
        [ConditionalField(nameof(useBuildingSoundSource), false)]
        private UnityEngine.Audio.AudioMixerGroup buildingMixerGroup;
        #endregion

        [Header("Events")]
        #region events
        [SerializeField]
        public UnityEvent onPointsIncreaseStep;
        [SerializeField]
        public UnityEvent onPointsDecreaseStep;
        #endregion

        #region props
        public PointsLabelBuildingType pointsLabelBuildingType;
        /// <summary>
        /// The value the label must show before counting can finish. It is compared against
        /// currentAnimationPoints, not currentPoints.
        /// </summary>
        public int totalPoints { get; private set; }
        public int additionalPoints { get; private set; }
        public int basePoints { get; private set; }
        /// <summary>
        /// Number of AddAnimationRangePoints calls expected before the label may finish.
        /// </summary>
        public int buildingRange { get; private set; }
        /// <summary>
        /// True while UpdatePoints is looping or merged points are on display. AddAnimationPoints
        /// starts a new loop only when this is false.
        /// </summary>
        public bool animationRunning;

        /// <summary>
        /// Setting null stores the old cell in prevHexCell, so UpdatePosition keeps placing the
        /// label where it was after the cell is detached. Setting null a second time overwrites
        /// prevHexCell with null, because hexCell is already null by then.
        /// </summary>
        public HexCell hexCell
        {
            get
            {
                return _hexCell;
            }
            set
            {
                if(value == null)
                {
                    prevHexCell = hexCell;
                } else
                {
                    prevHexCell = null;
                }
                _hexCell = value;
            }
        }
        #endregion

        #region privateFields
        /// <summary>
        /// Target the counting loop moves toward. It starts at basePoints + additionalPoints and
        /// changes with each AddAnimationPoints call.
        /// </summary>
        private int currentPoints;
        /// <summary>
        /// Value currently shown in the text, which changes by exactly one per step.
        /// </summary>
        private int currentAnimationPoints;
        /// <summary>
        /// Budget passed to the quality lookup. A value of zero keeps the default quality rect.
        /// </summary>
        private int currentPointsBudget;
        /// <summary>
        /// Number of range contributions received so far, compared against buildingRange.
        /// </summary>
        private int currentRange;
        private Color defaultColor;
        private Action onCountFinishedCallback;
        private RectTransform currentQualityRect;
        private AudioSource pointsSource;
        private HexCell prevHexCell;
        #endregion

        #region interface
        public override HexCell GetHexCell()
        {
            return hexCell;
        }

        public override void SetHexCell(HexCell hexCell)
        {
            this.hexCell = hexCell;
        }

        public override void Start()
        {
            base.Start();
            // Cached so UpdatePoints can restore the original colour once the shown value is no
            // longer negative.
            defaultColor = pointsTotalText.color;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // A PointsIncreaseFinished still waiting on its delay then finds both of these null
            // and invokes nothing.
            onCountFinishedCallback = null;
            onPointsAnimationFinished = null;
        }

        public override void ActivateContent(bool activate = true, Action callback = null, bool tryUseHook = true)
        {
            base.ActivateContent(activate, callback, tryUseHook);
            // Deactivating goes straight back to the pool through HidePooledObject, which resets
            // the counting state.
            if(!activate)
            {
                HidePooledObject();
            }
        }

        public override void UpdatePosition()
        {
            if (rectTransform != null && gameMenu != null)
            {
                // prevHexCell keeps the label anchored after hexCell has been cleared.
                // customPosition replaces the world position only when one of the two cells
                // exists.
                if(hexCell != null || prevHexCell != null)
                {
                    Vector3 worldPos = hexCell != null ? hexCell.WorldPosition : prevHexCell.WorldPosition;
                    if (customPosition != null) worldPos = customPosition.Value;
                    Vector2 position = Camera.main.WorldToScreenPoint(worldPos);
                    float scaleFactor = gameMenu.scaleFactor;
                    // Screen pixels divided by the canvas scale factor give canvas units. For
                    // example, screen point (960, 540) with scaleFactor 2 becomes (480, 270).
                    Vector2 AdjustedPosition = new Vector2(position.x / scaleFactor, position.y / scaleFactor);
                    rectTransform.anchoredPosition = AdjustedPosition;
                }
            }
        }

        /// <summary>
        /// Counting starts at 0 and runs toward basePoints + additionalPoints, while points is only
        /// stored as totalPoints, the value the count must end on. Example: base 2, additional 1,
        /// total 5 and buildingRange 2 count from 0 to 3 now. Two AddAnimationRangePoints calls
        /// bringing in 2 more then let the count reach 5 and finish. The quality rect call comes
        /// before the budget is stored, but with zero points it always picks the default rect.
        /// </summary>
        public void SetTotalPoints(int points, int buildingRange, int additionalPoints = 0, int basePoints = 0, int buildingPointsBudget = 0, Action onCountFinishedCallback = null)
        {
            EnableCurrentQualityRect();
            EnableMBQualityRect(false);
            ActivateContent(true);
            pointsTotal.gameObject.SetActive(true);
            this.onCountFinishedCallback = onCountFinishedCallback;

            totalPoints = points;
            this.additionalPoints = additionalPoints;
            this.basePoints = basePoints;
            this.buildingRange = buildingRange;
            currentPoints = this.basePoints + this.additionalPoints;
            currentPointsBudget = buildingPointsBudget;
            currentAnimationPoints = 0;
            currentRange = 0;
            animationRunning = false;
            pointsTotalText.text = currentPoints.ToString();

            // With a zero start value no loop runs here, and later AddAnimationPoints calls start
            // the counting.
            if(currentPoints != 0)
            {
                UpdatePoints(pointsTotalText).WaitOrCancel().LogExceptions();
            }
        }

        /// <summary>
        /// Only positive merged building points are shown, and zero or negative values leave the
        /// label untouched. The normal points UI is hidden at once, and the merged building UI
        /// appears after mergedBuildingBatchDelaySec.
        /// </summary>
        public void SetTotalMBPoints(int points, Action onCountFinishedCallback = null)
        {
            if (points > 0)
            {
                EnableMBQualityRect(false);

                defaultQualityRect.gameObject.SetActive(false);
                pointsTotal.gameObject.SetActive(false);

                Action startCounting = new Action(() =>
                {
                    EnableMBQualityRect();
                    ActivateContent();
                    pointsTotal.gameObject.SetActive(true);
                    this.onCountFinishedCallback = onCountFinishedCallback;

                    totalPoints = points;
                    // Range and base values are zeroed so that CheckIfCountingHasFinished waits
                    // only for the shown value to reach points.
                    additionalPoints = 0;
                    basePoints = 0;
                    buildingRange = 0;
                    currentPoints = points;
                    currentPointsBudget = 0;
                    currentAnimationPoints = 0;
                    currentRange = 0;
                    animationRunning = false;

                    mergedBuildingPointsText.gameObject.SetActive(true);

                    if (countMergedBuildingPoints)
                    {
                        mergedBuildingPointsText.text = currentPoints.ToString();
                        // Counts in the merged building text without changing the quality rect or
                        // the colour.
                        UpdatePoints(mergedBuildingPointsText, false, false).WaitOrCancel().LogExceptions();
                    }
                    else
                    {
                        mergedBuildingPointsText.text = currentPoints.ToString();
                        // Marked as running so AddAnimationPoints starts no counting loop during
                        // the display time. Afterwards the shown value is set to the target
                        // directly, and finishing skips the range check.
                        animationRunning = true;
                        DoDelayed(mergedBuildingsDisplaySec, () =>
                        {
                            currentAnimationPoints = currentPoints;
                            animationRunning = false;
                            PointsIncreaseFinished();
                        });
                    }
                });

                if (mergedBuildingBatchDelaySec != 0)
                {
                    DoDelayed(mergedBuildingBatchDelaySec, startCounting);
                }
                else
                {
                    startCounting?.Invoke();
                }
            }
        }

        /// <summary>
        /// Counts one range contribution toward buildingRange, even when additionalPoints is zero,
        /// and then moves the target.
        /// </summary>
        public void AddAnimationRangePoints(int additionalPoints)
        {
            currentRange++;
            AddAnimationPoints(additionalPoints);
        }

        /// <summary>
        /// Adds to the target. If no loop is running and something is left to count, a new
        /// UpdatePoints starts, while a running loop picks up the new target on its next step.
        /// Otherwise the finish condition is checked, so a zero contribution can complete the
        /// label.
        /// </summary>
        public void AddAnimationPoints(int additionalPoints)
        {
            currentPoints += additionalPoints;

            if (!animationRunning)
            {
                if(additionalPoints != 0 || currentAnimationPoints != totalPoints)
                {
                    UpdatePoints(pointsTotalText).WaitOrCancel().LogExceptions();
                    return;
                }
            }
            CheckIfCountingHasFinished();
        }

        /// <summary>
        /// Moves the target to totalPoints in one go, e.g. total 10 and target 7 adds 3. Finishing
        /// still needs all range contributions.
        /// </summary>
        public void FinishCountingAnimationPoints()
        {
            if (currentPoints != totalPoints)
            {
                int points = totalPoints - currentPoints;
                AddAnimationPoints(points);
            }
        }
        #endregion

        #region countStuff
        /// <summary>
        /// Waits delay seconds and then runs callback. Callers here do not await the returned task.
        /// </summary>
        private async Task DoDelayed(float delay, Action callback)
        {
            await TaskHelper.DelayTask(delay).WaitOrCancel().LogExceptions();
            callback?.Invoke();
        }

        /// <summary>
        /// Steps once per delay toward currentPoints and re-reads the target on every step, so
        /// values added meanwhile extend or reverse the count. Example: counting from 0 to 3 with
        /// 0.075 s steps shows 1, 2 and 3 over about 0.225 s. animationRunning is cleared only
        /// after the finish check.
        /// </summary>
        private async Task UpdatePoints(TextMeshProUGUI textElement, bool autoAupdateQualityRect = true, bool autoUpdateColor = true)
        {
            animationRunning = true;          
            pointsAnimationStepSec = GetPointsAnimationStepSec();
            while (currentAnimationPoints != currentPoints)
            {
                await TaskHelper.DelayTask(pointsAnimationStepSec).WaitOrCancel().LogExceptions();

                if(currentAnimationPoints < currentPoints)
                {
                    currentAnimationPoints++;
                    onPointsIncreaseStep?.Invoke();
                    PlayPointsSound(true);
                }
                else
                {
                    currentAnimationPoints--;
                    onPointsDecreaseStep?.Invoke();
                    PlayPointsSound(false);
                }

                if (autoUpdateColor)
                {
                    // Negative values use colorNeg when that option is on, and zero and positive
                    // values go back to the colour cached in Start.
                    if (currentAnimationPoints < 0 && colorizeNegativePoints)
                    {
                        textElement.color = colorNeg;
                    }
                    else
                    {
                        textElement.color = defaultColor;
                    }
                }

                textElement.text = currentAnimationPoints.ToString();
                if (autoAupdateQualityRect)
                {
                    // The quality rect follows the shown value, so its sound and particles play as
                    // the count enters a different quality.
                    EnableCurrentQualityRect(currentAnimationPoints);
                }
                onPointsAnimationStep?.Invoke();
            }
            CheckIfCountingHasFinished();
            animationRunning = false;
        }
        #endregion countStuff

        #region quality
        /// <summary>
        /// Picks the default rect unless both points and the budget are positive. In that case it
        /// asks the buildings config for a quality and uses the first QualityRect with that
        /// quality, falling back to the default when none matches. The nullable cast makes
        /// FirstOrDefault return null instead of a zeroed struct. Only a change of rect toggles
        /// visibility, plays the rect's clip and restarts the particles, so repeated calls with the
        /// same quality stay silent.
        /// </summary>
        private void EnableCurrentQualityRect(int points = 0)
        {
            RectTransform newQualityRect = defaultQualityRect;

            if (points > 0 && currentPointsBudget > 0)
            {
                PointsQuality quality = Configurations._configs.buildings.GetPointsQuality(points, currentPointsBudget);
                QualityRect? qualityRect = qualityRects.Cast<QualityRect?>().FirstOrDefault(rect => rect.Value.quality == quality);

                if(qualityRect != null)
                {
                    newQualityRect = qualityRect.Value.qualityRect;
                }
            }

            if (newQualityRect != currentQualityRect)
            {
                defaultQualityRect.gameObject.SetActive(newQualityRect == defaultQualityRect);

                foreach (QualityRect qualityRect in qualityRects)
                {
                    qualityRect.qualityRect.gameObject.SetActive(newQualityRect == qualityRect.qualityRect);
                    if(newQualityRect == qualityRect.qualityRect && qualityRect.audioClip != null)
                    {
                        if(useBuildingSoundSource)
                        {
                            // hexCell may already be null at this point, in which case no
                            // building sound plays.
                            hexCell?.placedBuilding?.PlayOneShotUi(qualityRect.audioClip, buildingQualityVolumeScale, qualityRect.pitch);
                        }else if(audioSource != null)
                        {
                            AudioSystem.Spawn3DSourceOneShot(audioSource.transform.position, qualityRect.audioClip, ownQualityVolumeScale, AudioChannel.usages, qualityRect.pitch);
                        }
                    }
                }
                currentQualityRect = newQualityRect;
                qualityParticles.Stop();
                qualityParticles.Play();
            }
        }

        /// <summary>
        /// Switches between the normal points UI and the merged building UI. Passing true shows the
        /// merged building rect and text and hides the default rect and the points text.
        /// </summary>
        private void EnableMBQualityRect(bool enable = true)
        {
            defaultQualityRect.gameObject.SetActive(!enable);
            pointsTotalText.gameObject.SetActive(!enable);
            mergedBuildingQualityRect.gameObject.SetActive(enable);
            mergedBuildingPointsText.gameObject.SetActive(enable);
        }

        /// <summary>
        /// Index of the shown quality rect in qualityRects. It returns 0 while the default rect is
        /// shown, so the first entry's despawnDelay applies then.
        /// </summary>
        private int GetCurrentQualityRectID()
        {
            for (int i = 0; i < qualityRects.Count; i++)
            {
                if (qualityRects[i].qualityRect == currentQualityRect) return i;
            }

            return 0;
        }
        #endregion

        /// <summary>
        /// Requires that every expected range contribution has arrived and that the shown value
        /// equals totalPoints. Both UpdatePoints and AddAnimationPoints reach this check.
        /// </summary>
        private void CheckIfCountingHasFinished()
        {
            if (currentRange >= buildingRange && currentAnimationPoints == totalPoints)
            {
                PointsIncreaseFinished();
            }
        }

        private async void PointsIncreaseFinished()
        {
            // Clears the cell only when one is set, since clearing it again would also wipe
            // prevHexCell, which keeps the label positioned during the delay.
            if(hexCell != null)
            {
                hexCell = null;
            }
            await TaskHelper.DelayTask(qualityRects[GetCurrentQualityRectID()].despawnDelay).WaitOrCancel();
            onPointsAnimationFinished?.Invoke();
            onCountFinishedCallback?.Invoke();
        }

        /// <summary>
        /// Example: limits 10 and 50 with a total of 30 give the second entry's step, while a total
        /// of 80 matches neither and uses the last entry. At least one entry is needed.
        /// </summary>
        private float GetPointsAnimationStepSec()
        {
            for (int i = 0; i < pointAnimationSettings.Length; i++)
            {
                if (totalPoints <= pointAnimationSettings[i].pointLimit)
                {
                    return pointAnimationSettings[i].pointsAnimationStepSec;
                }
            }

            return pointAnimationSettings[pointAnimationSettings.Length - 1].pointsAnimationStepSec;
        }

        /// <summary>
        /// Uses the placed building's sound when that option is on and the cell still holds a
        /// building. Once hexCell has been cleared, the sound falls back to a one-shot at
        /// audioSource, or plays nothing when that is unset.
        /// </summary>
        private void PlayPointsSound(bool increase)
        {
            AudioClip audioClip = increase ? pointsIncreaseAudioClip : pointsDecreaseAudioClip;

            if (useBuildingSoundSource && hexCell != null && hexCell.placedBuilding != null)
            {
                hexCell.placedBuilding?.PlayOneShotUi(audioClip, buildingPointsVolumeScale);
            } else if(audioSource != null)
            {
                AudioSystem.Spawn3DSourceOneShot(audioSource.transform.position, audioClip, ownPointsVolumeScale, AudioChannel.usages);
            }
        }

        #region hide
        /// <summary>
        /// Resets the counting values and hides every rect so the pooled instance shows nothing
        /// until it is set up again. Callbacks, currentPoints and the shown value are left as they
        /// are.
        /// </summary>
        protected override void Hide()
        {
            pointsTotal.gameObject.SetActive(false);
            EnableMBQualityRect(false);
            defaultQualityRect.gameObject.SetActive(false);
            foreach (QualityRect qualityRect in qualityRects)
            {
                qualityRect.qualityRect.gameObject.SetActive(false);
            }

            totalPoints = 0;
            additionalPoints = 0;
            basePoints = 0;
            currentPointsBudget = 0;
            animationRunning = false;
            customPosition = null;
        }

        /// <summary>
        /// Clears the cell, deactivates the object and then resets the content through Hide.
        /// </summary>
        public override void HidePooledObject()
        {
            hexCell = null;
            gameObject.SetActive(false);
            Hide();
        }
        #endregion

        /// <summary>
        /// Step delay used when totalPoints is at most pointLimit.
        /// </summary>
        [Serializable]
        private struct AnimationStep
        {
            public int pointLimit;
            public float pointsAnimationStepSec;
        }

        /// <summary>
        /// Visuals for one quality: the rect to show, an optional clip and pitch played on entering
        /// it, and the wait before the finish events once counting ends on it.
        /// </summary>
        [Serializable]
        private struct QualityRect
        {
            public PointsQuality quality;
            public RectTransform qualityRect;
            public AudioClip audioClip;
            public float despawnDelay;
            public float pitch;
        }
    }
}
