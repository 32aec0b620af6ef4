/*
 * One lobby row: SetData fills in a player's name and colour, hides host-only controls on clients
 * and self-only controls on the local player's own row, and keeps a kick callback that
 * OnKickUserClicked calls with the stored player id.
 */
using System;
using System.Collections.Generic;
using TerraScape.Networking;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TerraScape.UI
{
    public class LobbyPlayerEntry : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI nameText;
        [SerializeField] private Image colorImage;
        [SerializeField] private List<GameObject> hideIfClient = new List<GameObject>();
        [SerializeField] private List<GameObject> hideIfSelf = new List<GameObject>();

        private Action<string> onKickUser;

        public string playerId { get; private set; }

        private void OnDestroy()
        {
            onKickUser = null;
        }

        public void SetData(NetworkPlayer.NetworkPlayerData playerData, bool isHost, bool isSelf, Action<string> onKickUser)
        {
            // Data without a player id leaves the entry untouched, including its previous
            // callback.
            if (string.IsNullOrEmpty(playerData.playerId))
                return;

            this.onKickUser = onKickUser;

            playerId = playerData.playerId;
            if (!string.IsNullOrEmpty(playerData.displayName))
                nameText.text = playerData.displayName;
            // Fully transparent black counts as no colour, so the prefab's colour stays.
            if (playerData.playerColor != new Color(0, 0, 0, 0))
                colorImage.color = playerData.playerColor;
            name = $"LobbyPlayerEntry {playerData.displayName} {playerData.playerId}";

            // Objects are only deactivated here and never reactivated, so a reused entry keeps
            // whatever was hidden earlier.
            if (!isHost)
                foreach (GameObject go in hideIfClient)
                {
                    go.SetActive(false);
                }

            if (isSelf)
                foreach (GameObject go in hideIfSelf)
                {
                    go.SetActive(false);
                }
        }

        public void OnKickUserClicked()
        {
            onKickUser?.Invoke(playerId);
        }
    }
}
