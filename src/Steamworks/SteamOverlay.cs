/*
 * Pauses the game while the Steam overlay is open and unpauses it when the overlay closes. It
 * registers for the overlay event only when Steam is running.
 */
using Steamworks;
using TerraScape.Gameplay;
using UnityEngine;

namespace Terrascape.Steamworks
{
    public class SteamOverlay : MonoBehaviour
    {
        protected Callback<GameOverlayActivated_t> m_GameOverlayActivated;

        private void OnEnable()
        {
            if (!SteamManager.Initialized || !SteamManager.IsSteamProject)
                return;

            m_GameOverlayActivated = Callback<GameOverlayActivated_t>.Create(OnGameOverlayActivated);
        }

        private void OnGameOverlayActivated(GameOverlayActivated_t pCallback)
        {
            // A nonzero flag means the overlay opened.
            if (pCallback.m_bActive != 0)
            {
                GameManager.SetPaused(true);
                return;
            }
            GameManager.SetPaused(false, true);
        }
    }
}
