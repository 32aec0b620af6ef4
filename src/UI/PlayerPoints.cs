/*
 * Shows one player's name and points in a multiplayer list. Parts are toggled by local-player,
 * host and turn status, and the background is tinted. SetTurnHighlight and SetLost share one color
 * rule: the lost color first, then the turn color, then the image's color captured on first use.
 */
using System.Collections.Generic;
using TerraScape.Configs;
using TerraScape.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace TerraScape.UI
{
    public class PlayerPoints : Panel
    {
        [SerializeField]
        private List<RectTransform> showIfLocalPlayer = new List<RectTransform>();
        [SerializeField]
        private List<RectTransform> showIfHost = new List<RectTransform>();
        [SerializeField]
        private List<RectTransform> showIfHasTurn = new List<RectTransform>();
        [SerializeField]
        private TMPro.TextMeshProUGUI playerNameText;
        [SerializeField]
        private TMPro.TextMeshProUGUI currentPoints;
        [SerializeField]
        private Image backgroundImage;
        [SerializeField]
        private Color turnColor;
        [SerializeField]
        private Color hasLostColor;
        
        public string playerId;

        private bool hasTurn = false;
        private bool hasLost = false;
        /// <summary>
        /// Nullable so the original color is captured only once, whichever of Awake or SetData runs
        /// first, and is not overwritten by a turn or lost tint.
        /// </summary>
        private Color? defaultColor = null;

        public void Awake()
        {
            if(defaultColor == null)
            {
                defaultColor = backgroundImage.color;
            }
        }

        public void SetData(string playerId, string playerName, int points, bool isLocalPlayer, bool isHost, bool hasLost = false)
        {
            if(defaultColor == null)
            {
                defaultColor = backgroundImage.color;
            }
            
            this.playerId = playerId;
            // A null or empty name keeps the previously shown name.
            if(!string.IsNullOrEmpty(playerName))
            {
                playerNameText.text = playerName;
            }

            foreach (var peaceUI in showIfLocalPlayer)
            {
                peaceUI.gameObject.SetActive(isLocalPlayer);
            }

            foreach (var peaceUI in showIfHost)
            {
                peaceUI.gameObject.SetActive(isHost);
            }

            // Only a change of the lost state recolors the background, so calling SetData again
            // with the same flag leaves the color as it is.
            SetLost(hasLost);

            SetPoints(points);
        }

        public void SetPoints(int points)
        {
            currentPoints.text = points.ToString();
            RebuildLayout();
        }

        public void SetTurnHighlight(bool hasTurn)
        {
            // Runs only when the turn state changes. hasTurn starts false, so a first call with
            // false does not touch showIfHasTurn, and those parts keep their scene state.
            if(this.hasTurn != hasTurn)
            {
                foreach (var peaceUI in showIfHasTurn)
                {
                    peaceUI.gameObject.SetActive(hasTurn);
                }
                
                // Lost wins over turn: a lost player keeps hasLostColor even while it has the
                // turn.
                backgroundImage.color = hasLost ? hasLostColor : hasTurn ? turnColor : (Color) defaultColor;
                this.hasTurn = hasTurn;
            }
        }

        public void SetLost(bool hasLost = true)
        {
            if(this.hasLost != hasLost)
            {
                // For example, clearing lost while the player has the turn restores turnColor, not
                // the default.
                backgroundImage.color = hasLost ? hasLostColor : hasTurn ? turnColor : (Color) defaultColor;
                this.hasLost = hasLost;
            }
        }
    }
}
