/*
 * Shows the challenge selection map and lets the player scroll the camera over it.
 * CreateChallenges spawns an entry per challenge at its menu position, unlocks the entries in a
 * chain, joins neighbours with lines and records the x limits for scrolling. SetActive shows the
 * map, selects the last unlocked entry and may shift the camera toward it. While the map is
 * active, Update moves the camera each frame from the gamepad stick, mouse wheel or mouse drag,
 * clamped along x. A drag plays a touch sound once per press.
 */
using DG.Tweening;
using MyBox;
using System;
using System.Collections.Generic;
using TerraScape.Audio;
using TerraScape.Configs;
using TerraScape.UI;
using TerraScape.Utilities;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using TerraScape.Loca;

namespace TerraScape.Gameplay
{
    public class ChallengesMap : MonoBehaviour
    {
        [SerializeField] private GameObject content;

        [SerializeField] private bool autoFocus = true;

        /// <summary>
        /// Used by SetActive when autoFocus is on to decide whether to move the camera toward the
        /// last unlocked entry.
        /// </summary>
        [SerializeField, ConditionalField("autoFocus", false)] private Transform center;

        [SerializeField, ConditionalField("autoFocus", false)] private float distanceFromCenterToFocus = 3f;

        [SerializeField] private ToggleGroup challengesToggleGroup;

        [SerializeField] private Challenge3D challengePrefab;

        [SerializeField] private LineRenderer linePrefab;

        [SerializeField] private Vector3 lineOffset;
        
        [SerializeField] private float lineOffsetFromObjectCenter = 0.5f;
        
        /// <summary>
        /// Negative by default, so scrolling the wheel up moves the camera toward smaller x. The
        /// gamepad path uses ten times this value.
        /// </summary>
        [SerializeField] private float mouseScrollWheelFactor = -0.01f;
        
        [SerializeField] private bool moveOnlyOnMouseOver;
        
        [SerializeField] private bool moveHorizontallyOnly = true;
        
        [SerializeField, Tooltip("The additional offset from the first challenge position which works as the farthest left base position.")] private float leftScrollOffset;

        [SerializeField, Tooltip("The additional offset from the last challenge position which works as the farthest right base position.")] private float rightScrollOffset;

        private Vector2 smoothedMapMovement;

        private bool isActive;
        
        private SimplePlayerInput input;
        
        private Camera camera;

        [Header("Audio")]
        
        [SerializeField] private List<AudioClip> mapTouchClips;
        
        [SerializeField] private float mapTouchVolume = 1f;

        private Vector3 camStartPosition;

        private Toggle lastUnlockedToggle;

        private float mapMoveSpeed = 0.1f;

        /// <summary>
        /// Replaced in Awake by the mask of the challenge map layer.
        /// </summary>
        private int layerMask = 1 << 10;

        private InputActionReference rightStickMovement;

        private float leftMaxPosition;

        private float rightMaxPosition;

        private void Awake()
        {
            camera = Camera.main;
            // Remembered so that each activation starts the camera from the same place.
            camStartPosition = camera.transform.position;
            layerMask = LayerMask.GetMask(LayerSettings.challengeMapLayerName);
            rightStickMovement = InputActionReferencehelper.GetCameraMoveAction();
        }

        private void Update()
        {
            if (isActive)
            {
                CalculateMapMovement();
            }
        }

        public void SetActive(bool activate = true)
        {
            isActive = activate;
            content.SetActive(activate);
            if (activate)
            {
                camera.transform.position = camStartPosition;
            }

            // Looked up on the first call; CalculateMapMovement reads it every frame while the map
            // is active.
            if (input == null)
            {
                input = FindObjectOfType<SimplePlayerInput>();
            }

            if (lastUnlockedToggle != null)
            {
                lastUnlockedToggle.isOn = true;

                if (autoFocus)
                {
                    // Distance is measured with z zeroed and the shift has y zeroed, so the camera
                    // moves only along x. For example, center x 0, entry x 5 and threshold 3 move
                    // the camera by 5.
                    Vector3 aPos = center.position;
                    aPos.z = 0;
                    Vector3 bPos = lastUnlockedToggle.transform.position;
                    bPos.z = 0;

                    float dist = Vector3.Distance(aPos, bPos);

                    if (dist > distanceFromCenterToFocus)
                    {
                        Vector3 dir = bPos - aPos;
                        dir.y = 0;
                        camera.transform.position += dir;
                    }
                }
            }
        }

        public void CreateChallenges(HighscoreData highscores, Action<Challenge> onChallengeSelected)
        {
            List<Toggle> challengeToggles = new List<Toggle>();

            List<Challenge> challenges = GameManager.GetChallenges();

            List<Vector3> challengesPositions = new List<Vector3>();

            bool unlockNext = true;

            int lastUnlockedChallenge = 0;

            for (int i = 0; i < challenges.Count; i++)
            {
                Challenge challenge = challenges[i];

                ChallengeEntryData challengeData = highscores.GetHighscoreDataChallenge(challenge.ChallengeData.challengeId);

                // The 2D menu position maps onto the local x and z plane, with y fixed at 0.
                Vector3 challengePos = new Vector3(challenge.menuPosition.x, 0, challenge.menuPosition.y);

                var newChallenge3d = Instantiate(challengePrefab, challengesToggleGroup.transform);

                newChallenge3d.transform.localPosition = challengePos;

                newChallenge3d.Initialize(challenge, challengeData, onChallengeSelected);

                newChallenge3d.Toggle.group = challengesToggleGroup;

                challengesPositions.Add(newChallenge3d.transform.position);

                challengeToggles.Add(newChallenge3d.Toggle);

                // unlockNext starts true, so the first entry is always unlocked.
                newChallenge3d.SetUnlocked(unlockNext);

                if (unlockNext)
                {
                    lastUnlockedChallenge = i;
                }

                // An entry unlocks the next one only if it has a record with a ranking other than
                // None, and once false this stays false. For example, rankings (a ranking, None, a
                // ranking) unlock entries 0 and 1, lock entry 2, and leave lastUnlockedChallenge
                // at 1.
                unlockNext = unlockNext && challengeData != null && challengeData.ranking != MapRanking.None;
            }

            if(challengesPositions.Count > 0)
            {
                // Scroll limits come from the world x of the first and last entries in list order,
                // not from the smallest and largest x.
                leftMaxPosition = challengesPositions[0].x;
                rightMaxPosition = challengesPositions[challengesPositions.Count - 1].x;
            }

            for (int i = 0; i < challengeToggles.Count; i++)
            {
                // All toggles start off, so the selection made below is the only one that is on.
                challengeToggles[i].isOn = false;

                challengeToggles[i].interactable = i <= lastUnlockedChallenge;
            }

            lastUnlockedToggle = challengeToggles[lastUnlockedChallenge];

            // Turning this toggle on fires Challenge3D's listener, so the selection callback
            // receives the last unlocked challenge. The audio listeners are added only afterwards,
            // so this initial selection does not go through them.
            lastUnlockedToggle.isOn = true;

            for (int i = 0; i < challengeToggles.Count; i++)
            {
                AudioTrigger audioTrigger = challengeToggles[i].gameObject.GetComponent<AudioTrigger>();

                if (audioTrigger)
                {
                    challengeToggles[i].onValueChanged.AddListener(audioTrigger.TriggerToggleAudio);
                }
            }

            DrawLines(challengesPositions);
        }

        private void DrawLines(List<Vector3> challengesPositions)
        {
            for (int i = 1; i < challengesPositions.Count; i++)
            {
                var vectorToPrev = challengesPositions[i - 1] - challengesPositions[i];
                vectorToPrev.Normalize();
                // Each end of the line is pulled lineOffsetFromObjectCenter toward the other
                // entry. For example, entries at x 0 and 4 with 0.5 give a line from x 0.5 to 3.5,
                // both shifted by lineOffset.
                Vector3 pos = challengesPositions[i - 1] + lineOffset - vectorToPrev * lineOffsetFromObjectCenter;
                Vector3 posB = challengesPositions[i] + lineOffset + vectorToPrev * lineOffsetFromObjectCenter;

                var line = Instantiate(linePrefab, challengesToggleGroup.transform);
                line.transform.position = pos;
                line.SetPosition(0, pos);
                line.SetPosition(1, posB);
            }
        }

        private void CalculateMapMovement()
        {
            Vector2 mousePos = input.mousePosition;
            Vector2 mouseScrollWheelValue = input.mouseScrollWheelValue;
            Vector3 dragValue = Vector3.zero;

            // Only one source drives movement per frame: the gamepad first, then the mouse wheel,
            // then mouse dragging.
            if (PlayerInput.IsGamepad)
            {
                // With the default factor, the stick at full right gives 1 * -1 * -0.01 * 10 = 0.1
                // world units per frame.
                dragValue = new Vector3(rightStickMovement.action.ReadValue<Vector2>().x * -1 * mouseScrollWheelFactor * 10, 0, 0);
            }
            else if (mouseScrollWheelValue != Vector2.zero)
            {
                dragValue = new Vector3(mouseScrollWheelValue.y * mouseScrollWheelFactor, 0, 0);
            }
            else
            {
                Ray mouseRay = camera.ScreenPointToRay(mousePos);

                // When moveOnlyOnMouseOver is set, dragging requires the cursor to be over a
                // collider on the challenge map layer.
                if (!moveOnlyOnMouseOver || Physics.Raycast(mouseRay, out RaycastHit hitInfo, Mathf.Infinity, layerMask))
                {
                    Vector2 vel = Vector2.zero;
                    smoothedMapMovement = Vector2.SmoothDamp(smoothedMapMovement, mousePos, ref vel, mapMoveSpeed);

                    dragValue = new Vector3();
                    if (input.IsMouseDown)
                    {
                        // The offset since the last frame is scaled by mapMoveSpeed squared, 0.01
                        // by default. For example, moving the mouse 50 pixels right gives -0.5, so
                        // the camera moves left and the map follows the cursor.
                        dragValue.x = (input.mouseDownPosition.x - mousePos.x) * mapMoveSpeed * mapMoveSpeed;
                        dragValue.y = (input.mouseDownPosition.y - mousePos.y) * mapMoveSpeed * mapMoveSpeed;
                        // Resetting the down position makes the next frame measure only the newest
                        // movement, not the total since the press.
                        input.mouseDownPosition = mousePos;
                    }

                    if (moveHorizontallyOnly)
                    {
                        dragValue = new Vector3(dragValue.x, 0, 0);
                    }
                    else
                    {
                        // Screen y becomes world z, moving the camera across the ground plane.
                        dragValue = new Vector3(dragValue.x, 0, dragValue.y);
                    }

                    // Called only on this path, so the touch state resets only while this branch
                    // is reached.
                    TouchMapOnce();
                }
            }

            if(dragValue != Vector3.zero)
            {
                Vector3 calced = camera.transform.position + dragValue;
                // Only x is clamped, between the first entry's x plus leftScrollOffset and the
                // last entry's x plus rightScrollOffset; y and z pass through unchanged.
                Vector3 clamped = new Vector3(Mathf.Clamp(calced.x, leftMaxPosition + leftScrollOffset, rightMaxPosition + rightScrollOffset), calced.y, calced.z); // horizontal only at the moment
                camera.transform.position = clamped;
            }
        }

        private bool hasTouchedMap;

        private int lastPlayedClipIndex;

        private void TouchMapOnce()
        {
            // The clip plays once per press. hasTouchedMap is cleared on release, so the next
            // press plays a clip again.
            if(!hasTouchedMap && input.IsMouseDown)
            {
                hasTouchedMap = true;

                lastPlayedClipIndex = Helper.RandomRange(0, mapTouchClips.Count, lastPlayedClipIndex);
                AudioClip selectedClip = mapTouchClips[lastPlayedClipIndex];
                
                float pitch = Helper.RandomRange(0.9f, 1.05f);

                AudioSystem.Spawn2DSourceOneShot(selectedClip, mapTouchVolume, AudioChannel.Menu, pitch);
            }
            else if(hasTouchedMap && !input.IsMouseDown)
            {
                hasTouchedMap = false;
            }
        }
    }
}
