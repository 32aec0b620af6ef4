/*
 * Shows a deck type from the configs as a button. Its icon either plays a flip animation or
 * appears directly, and a direct appearance can be delayed. The name container is shown only after
 * that appearance finishes, and then the caller's callback runs. Selecting the deck disables the
 * button and reports the stored type to the current game. SetDeck turns the button back on.
 * Hovering can clear the new-unlock effects and shows the deck info.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MyBox;
using TerraScape.Animations;
using TerraScape.Configs;
using TerraScape.Gameplay;
using TerraScape.Loca;
using TerraScape.Utilities;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace TerraScape.UI
{
    [RequireComponent(typeof(Button))]
    public class DeckButton : Hoverable<Button>
    {
        [SerializeField]
        private Image deckPreview;
        [SerializeField]
        private Button button;
        [SerializeField] 
        [FormerlySerializedAs("categoryName")]
        private TMPLocalization deckName;
        [SerializeField]
        private RectTransform deckNameContainer;
        [SerializeField]
        private Image tintImage;
        /// <summary>
        /// When on, a deck that has its own image shows no name container.
        /// </summary>
        [SerializeField]
        private bool hideLocaIfIconIsGiven = false;
        [SerializeField] 
        private FlipAnimation flipAnimation;
        /// <summary>
        /// All of these objects are switched together by ShowNewUnlockVfx.
        /// </summary>
        [SerializeField] 
        private List<GameObject> newUnlockHighlights = new List<GameObject>();
        [SerializeField] 
        private GameObject newUnlockIcon;
        [SerializeField] 
        private GameObject newUnlockBuildingIcon;
        [SerializeField] 
        private GameObject newUnlockBuildingHighlight;
        [SerializeField] 
        private bool hideVfxOnHover = true;
        [SerializeField] 
        protected bool showCardInfo;
        [SerializeField] 
        private bool playAnimation;
        [SerializeField] 
        [ConditionalField(nameof(playAnimation), true)] 
        private bool appearWithDelay = true;
        [SerializeField]
        [ConditionalField(nameof(playAnimation), true)]
        private UnityEvent onAppear;

        /// <summary>
        /// The deck last passed to SetDeck. SelectDeck and the info panel report it.
        /// </summary>
        private DeckType type;

        /// <summary>
        /// These flags record the last applied effect state, so repeated calls with the same value
        /// do nothing.
        /// </summary>
        private bool isNewUnlockHighlighted;
        private bool isNewUnlockBuildingHighlighted;
        
        /// <summary>
        /// If the configs hold no deck for the type, nothing changes and the callback is never
        /// invoked.
        /// </summary>
        public void SetDeck(DeckType type, float animationDelay = 0, Action callback = null)
        {
            this.type = type;

            var category = Configurations._configs.decks.GetDeckByType(type);
            if (category != null)
            {
                // A deck without an image gets the default image with a black tint instead of its
                // own tintColor.
                var icon = category.image != null ? category.image : Configurations._configs.decks.defaultImage;
                var color = category.image != null ? category.tintColor : Color.black;
                // hideLoca is true only when the option is on and the deck has its own image, so the
                // name container then stays hidden.
                var hideLoca = hideLocaIfIconIsGiven && category.image != null;
                
                deckName.SetLoca(category.deckLoca);
                // The name container is hidden here and shown again only once the icon has
                // appeared, so the name does not show before its icon.
                deckNameContainer?.gameObject.SetActive(false);
                // This re-enables a button that SelectDeck disabled, so a reused button can be
                // selected again.
                button.interactable = true;

                // The flip path runs only when playAnimation is set and a FlipAnimation is
                // assigned. In every other case the direct path runs, and onAppear fires only on
                // that path.
                if (playAnimation && flipAnimation != null)
                {
                    // With a tint image, the overload that also animates the tint color is used.
                    if (tintImage != null)
                    {
                        PlayFlipAnimation(icon, tintImage, color, animationDelay, () =>
                        {
                            if (!hideLoca)
                            {
                                deckNameContainer?.gameObject.SetActive(true);
                            }

                            callback?.Invoke();
                        });
                    }
                    else
                    {
                        PlayFlipAnimation(icon, animationDelay, () =>
                        {
                            if (!hideLoca)
                            {
                                deckNameContainer?.gameObject.SetActive(true);
                            }

                            callback?.Invoke();
                        });
                    }
                }
                else
                {
                    // This sets the sprite and tint, activates the object, reveals the name and
                    // then calls the caller's callback, in one step, either now or after the
                    // delay.
                    Action callback_ = () =>
                    {
                        onAppear?.Invoke();
                        
                        if (!hideLoca)
                        {
                            deckNameContainer?.gameObject.SetActive(true);
                        }
                        deckPreview.sprite = icon;
                        if (tintImage != null)
                        {
                            tintImage.color = color;
                        }

                        gameObject.SetActive(true);
                        
                        callback?.Invoke();
                    };
                    
                    if (appearWithDelay)
                    {
                        // The task is not awaited, so SetDeck returns before the delayed
                        // appearance and the callback run.
                        AppearDelayed(animationDelay, callback_);
                    }
                    else
                    {
                        callback_?.Invoke();
                    }
                }
            }
        }

        /// <summary>
        /// Waits for the delay through TaskHelper's cancellable wait and then invokes the callback.
        /// </summary>
        private async Task AppearDelayed(float delay = 0, Action callback = null)
        {
            await TaskHelper.WaitOrCancel(TaskHelper.DelayTask(delay));
            callback?.Invoke();
        }

        /// <summary>
        /// The object is activated before the animation starts. Without a FlipAnimation nothing
        /// happens and the callback is not invoked.
        /// </summary>
        public void PlayFlipAnimation(Sprite sprite, float additionalDelay = 0, Action callback = null)
        {
            if (flipAnimation != null)
            {
                gameObject.SetActive(true);
                flipAnimation.SetImageWithFlipAnimation(deckPreview, sprite, additionalDelay, callback);
            }
        }
        
        public void PlayFlipAnimation(Sprite sprite, Image tintImage, Color tintColor, float additionalDelay = 0, Action callback = null)
        {
            if (flipAnimation != null)
            {
                gameObject.SetActive(true);
                flipAnimation.SetImageAndBackgroundColorWithFlipAnimation(deckPreview, sprite, tintImage, tintColor, 
                    additionalDelay, callback);
            }
        }

        /// <summary>
        /// The null check is on the highlight list, while the object toggled is newUnlockIcon,
        /// which the ?. skips when it is null.
        /// </summary>
        public void ShowNewUnlockIcon(bool highlighted = true)
        {
            if (newUnlockHighlights != null)
            {
                newUnlockIcon?.SetActive(highlighted);
            }
        }
        
        public void ShowNewUnlockedBuildingIcon(bool highlighted = true)
        {
            if (newUnlockBuildingHighlight != null)
            {
                newUnlockBuildingIcon?.SetActive(highlighted);
            }
        }

        /// <summary>
        /// Every object in the list is switched, and null entries are skipped.
        /// </summary>
        public void ShowNewUnlockVfx(bool highlighted = true)
        {
            if (isNewUnlockHighlighted != highlighted && newUnlockHighlights != null)
            {
                isNewUnlockHighlighted = highlighted;
                foreach (var highlight in newUnlockHighlights)
                {
                    highlight?.SetActive(highlighted);
                }
            }
        }
        
        public void ShowNewUnlockedBuildingVfx(bool highlighted = true)
        {
            if (isNewUnlockBuildingHighlighted != highlighted && newUnlockBuildingHighlight != null)
            {
                isNewUnlockBuildingHighlighted = highlighted;
                newUnlockBuildingHighlight?.SetActive(highlighted);
            }
        }

        /// <summary>
        /// The button is disabled before the deck is reported, so further clicks are ignored until
        /// SetDeck runs again.
        /// </summary>
        public void SelectDeck()
        {
            if (button.interactable)
            {
                button.interactable = false;
                Game.currentGame.OnDeckSelected(type, true, true);
            }
        }

        public void SelectDeckWithAnimations()
        {
            if (button.interactable)
            {
                // Runs the button's onClick listeners as a real click would, instead of calling
                // the game directly like SelectDeck.
                button.onClick?.Invoke();
            }
        }

        /// <summary>
        /// ShowInfo always gets true here, whether the pointer entered or left, so showing or
        /// hiding depends on Hoverable's pointerHover.
        /// </summary>
        protected override void OnHover(bool hover, PointerEventData eventData)
        {
            if (hideVfxOnHover)
            {
                ShowNewUnlockVfx(false);
                ShowNewUnlockedBuildingVfx(false);
            }
            ShowInfo(true, eventData.position);
        }

        private void ShowInfo(bool show, Vector3 position)
        {
            if (showCardInfo)
            {
                if (show && pointerHover)
                {
                    Game.currentGame.gameMenu.ShowDeckInfo(type, position);
                }
                else
                {
                    Game.currentGame.gameMenu.HideDeckInfo(type);
                }
            }
        }
    }
}
