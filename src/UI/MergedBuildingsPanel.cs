/*
 * Shows one merged building at a time in a tab panel. It builds a tab button for each configured
 * merged building and displays the selected one's name, its formation of one center and six outer
 * building icons, and its card and point rewards. ShouldBeShown decides whether an entry's details
 * are revealed, and the inspector flags switch it between objective-based discovery and an
 * all-formation-buildings-unlocked rule. Initialize must run first: it builds the button list and
 * subscribes LateInit, which hooks unlock events or objective completions so labels and the
 * displayed entry refresh while the content is active.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.EventSystems;
using TerraScape.Configs;
using TerraScape.Gameplay;
using TerraScape.Buildings;
using TerraScape.Audio;
using TerraScape.Loca;
using TerraScape.Map;
using TerraScape.Objectives;

namespace TerraScape.UI
{
    public class MergedBuildingsPanel : TabPanel
    {
        [SerializeField] private TMPLocalization buildingNameLoca = null;
        [SerializeField] private BuildingIcon centerBuildingIcon = null;
        /// <summary>
        /// SetFormationIcons writes indices 0 to 5, so this array needs at least six entries.
        /// </summary>
        [SerializeField] private BuildingIcon[] outerBuildingIcons = new BuildingIcon[6];
        [SerializeField] private GameObject rewardRootObject = null;
        [SerializeField] private RectTransform rewardPointsContainer = null;
        public string headingLocaId = "ui_merged_building_reward_points";
        [SerializeField] private TMPLocalization rewardPointsLoca = null;
        [SerializeField] private string pointsRewardLocaId = "";
        [SerializeField] private RectTransform rewardCardContainer = null;
        [SerializeField] private ExtraCardButton rewardExtraCardPrefab = null;
        [SerializeField] private BuildingCardButton rewardBuildingCardPrefab = null;
        [SerializeField] private RectTransform mergedBuildingListContainer = null;
        [SerializeField] private LocaTextButton mergedBuildingButtonPrefab = null;
        [SerializeField] private GameObject listSeperatorPrefab = null;
        /// <summary>
        /// When true, an entry is revealed once its unlock objective is completed. When false,
        /// showWhenAllBuildingsDiscovered and the unlock state of the formation buildings decide.
        /// </summary>
        [SerializeField] private bool showOnlyIfDiscovered = false;
        public string lockedLocaId = "ui_locked_merged_building";
        [SerializeField, MyBox.ConditionalField(nameof(showOnlyIfDiscovered), inverse: true)]
        private bool showWhenAllBuildingsDiscovered = true;
        /// <summary>
        /// When true, formation icons of buildings not yet unlocked are drawn in their hidden
        /// state. Outside discovery mode, LateInit then also subscribes to building and deck
        /// unlocks.
        /// </summary>
        [SerializeField] private bool showFormationBuildingOnlyWhenUnlocked = true;

        /// <summary>
        /// Reward card instances currently on screen; SetRewards destroys and empties these lists
        /// before creating new cards.
        /// </summary>
        private List<ExtraCardButton> currentExtraCards = new List<ExtraCardButton>();
        private List<BuildingCardButton> currentDeckBuildings = new List<BuildingCardButton>();
        /// <summary>
        /// Every button created by CreateMergedBuildingsList; GetMergedBuildingButton searches this
        /// list by GameObject name.
        /// </summary>
        private List<LocaTextButton> locaTextButtons = new List<LocaTextButton>();
        /// <summary>
        /// Entry last passed to ShowMergedBuilding, possibly null; OnEnable redraws it and the
        /// unlock handlers compare against it.
        /// </summary>
        private MergedBuilding lastMergedBuilding = null;
        /// <summary>
        /// Effective reveal flag of the displayed entry, read by SetText and SetRewards.
        /// </summary>
        private bool currentShowAllInfos = false;

        public override void Start()
        {
            base.Start();
        }

        /// <summary>
        /// Each time the object is enabled, every label is recomputed and the last entry redrawn,
        /// so changes made while it was disabled appear; a null last entry draws nothing.
        /// </summary>
        private void OnEnable()
        {
            UpdateMergedBuildingButtons();
            ShowMergedBuilding(lastMergedBuilding);
        }

        public void Initialize()
        {
            // LateInit is unsubscribed again in OnDestroy; the list is built right away, so the
            // first entry is shown before any unlock hooks exist.
            Game.currentGame.onLateStartLocalGame += LateInit;
            CreateMergedBuildingsList();
        }

        protected override void OnDestroy()
        {
            Game.currentGame.onLateStartLocalGame -= LateInit;
            Game.currentGame.onLocalPlayerInitialized -= CreateMergedBuildingsList;
            Game.currentGame.onBuildingUnlocked -= OnBuildingUnlocked;
            Game.currentGame.onDeckUnlocked -= OnDeckUnlocked;
            base.OnDestroy();
        }

        /// <summary>
        /// Chooses how later unlocks reach the panel, matching the ShouldBeShown mode in use.
        /// </summary>
        private void LateInit()
        {
            if (showOnlyIfDiscovered)
            {
                List<MergedBuilding> mergedBuildings = Configurations._configs.mergedBuildings.GetAllMergedBuildings();
                for (int i = 0; i < mergedBuildings.Count; i++)
                {
                    // Only entries that are still hidden get a hook; revealed ones need no update.
                    if (!ShouldBeShown(mergedBuildings[i]))
                    {
                        // Copied to a local so each lambda captures its own entry rather than the
                        // shared loop index.
                        MergedBuilding mb = mergedBuildings[i];
                        BaseObjective o = GlobalObjectiveManager.GetObjective(mergedBuildings[i].unlockID, ObjectiveType.Unlock);

                        if (o != null)
                        {
                            // If no unlock objective exists for the id, this entry gets no live
                            // update and only changes on a later refresh.
                            o.onComplete += () => OnMergedBuildingUnlocked(mb);
                        }

                    }
                }
            }
            else
            {
                // Unlock events are subscribed only when formation icons depend on unlock state;
                // otherwise changes appear on the next OnEnable or selection.
                if (showFormationBuildingOnlyWhenUnlocked)
                {
                    Game.currentGame.onBuildingUnlocked += OnBuildingUnlocked;
                    Game.currentGame.onDeckUnlocked += OnDeckUnlocked;
                }
            }
        }

        /// <summary>
        /// Buttons are created in configuration order, each registered with a TabBar on the
        /// container when one exists, and the first entry is selected and shown.
        /// </summary>
        public void CreateMergedBuildingsList()
        {
            List<MergedBuilding> mergedBuildings = Configurations._configs.mergedBuildings.GetAllMergedBuildings();
            if (mergedBuildings.Count > 0)
            {
                TabBar topTabBar = mergedBuildingListContainer.GetComponent<TabBar>();
                for (int i = 0; i < mergedBuildings.Count; i++)
                {
                    // Copied per iteration so the click lambda shows this button's own type, not
                    // the type the loop ends on.
                    MergedBuildingType mergedBuildingType = mergedBuildings[i].mergedBuildingType;
                    LocaTextButton ltb = Instantiate(mergedBuildingButtonPrefab, mergedBuildingListContainer);
                    locaTextButtons.Add(ltb);
                    // The name has to be set before SetButtonText runs, because that method finds
                    // the button by exactly this string: "MergedBuildingButton_" followed by the
                    // enum value's text.
                    ltb.name = "MergedBuildingButton_" + mergedBuildings[i].mergedBuildingType;
                    SetButtonText(mergedBuildings[i], ShouldBeShown(mergedBuildings[i]));
                    ltb.onClick += () => ShowMergedBuilding(mergedBuildingType);

                    if (topTabBar != null)
                    {
                        TabButton tabButton = ltb.GetComponent<TabButton>();
                        if (tabButton != null)
                        {
                            topTabBar.AddTabButton(tabButton);
                            // Only the first tab is selected, so the list opens on entry 0.
                            if (i == 0)
                            {
                                tabButton.SelectAndShow(true);
                            }
                        }
                    }

                    // Separators go only between buttons, so three entries get two separators.
                    if (i < mergedBuildings.Count - 1)
                    {
                        Instantiate(listSeperatorPrefab, mergedBuildingListContainer);
                    }
                }
            }

            // Only runs when the list has at least one entry.
            if (mergedBuildings.Count > 0)
            {
                ShowMergedBuilding(mergedBuildings[0]);
            }
        }

        /// <summary>
        /// Runs on an objective completion. The unlocked entry gets its real label even if
        /// ShouldBeShown still returns false, and the displayed entry is redrawn with all details
        /// when it is the one unlocked. Nothing happens while the content is inactive.
        /// </summary>
        private void OnMergedBuildingUnlocked(MergedBuilding mergedBuilding)
        {
            if (isActive)
            {
                List<MergedBuilding> mergedBuildings = Configurations._configs.mergedBuildings.GetAllMergedBuildings();
                for (int i = 0; i < mergedBuildings.Count; i++)
                {
                    var show = mergedBuildings[i].mergedBuildingType == mergedBuilding.mergedBuildingType || ShouldBeShown(mergedBuildings[i]);
                    SetButtonText(mergedBuildings[i], show);
                }

                if (lastMergedBuilding.mergedBuildingType == mergedBuilding.mergedBuildingType)
                {
                    ShowMergedBuilding(lastMergedBuilding, true);
                }
            }
        }

        /// <summary>
        /// Forwards each already unlocked building of the deck to OnBuildingUnlocked, so a deck
        /// with three unlocked buildings recomputes all labels three times.
        /// </summary>
        private void OnDeckUnlocked(DeckType deckType)
        {
            if (isActive)
            {
                var deck = Configurations._configs.decks.GetDeckByType(deckType);
                foreach (var deckBuilding in deck.deckBuildings)
                {
                    if (deckBuilding.buildingType.isUnlocked())
                    {
                        OnBuildingUnlocked(deckBuilding.buildingType);
                    }
                }

            }
        }

        /// <summary>
        /// Recomputes every label with ShouldBeShown. If the displayed entry's formation contains
        /// the unlocked building, that entry is redrawn with all details forced on.
        /// </summary>
        private void OnBuildingUnlocked(BuildingType building)
        {
            if (isActive)
            {
                List<MergedBuilding> mergedBuildings = Configurations._configs.mergedBuildings.GetAllMergedBuildings();
                for (int i = 0; i < mergedBuildings.Count; i++)
                {
                    var show = ShouldBeShown(mergedBuildings[i]);
                    SetButtonText(mergedBuildings[i], show);
                }

                if (lastMergedBuilding.ContainsBuildingType(building))
                {
                    ShowMergedBuilding(lastMergedBuilding, true);
                }
            }

        }

        /// <summary>
        /// Same label refresh as OnBuildingUnlocked, but without the isActive check and without a
        /// redraw.
        /// </summary>
        private void UpdateMergedBuildingButtons()
        {
            List<MergedBuilding> mergedBuildings = Configurations._configs.mergedBuildings.GetAllMergedBuildings();
            if (mergedBuildings.Count > 0)
            {
                for (int i = 0; i < mergedBuildings.Count; i++)
                {
                    SetButtonText(mergedBuildings[i], ShouldBeShown(mergedBuildings[i]));
                }
            }
        }

        /// <summary>
        /// Resolves the type through the configuration and delegates; each list button's click
        /// calls this.
        /// </summary>
        public void ShowMergedBuilding(MergedBuildingType mergedBuildingType, bool showAllInfos = false)
        {
            MergedBuilding mergedBuilding = Configurations._configs.mergedBuildings.GetMergedBuildingByType(mergedBuildingType);
            ShowMergedBuilding(mergedBuilding, showAllInfos);
        }

        /// <summary>
        /// showAllInfos can only widen visibility: true reveals details even when ShouldBeShown is
        /// false, and false still reveals them when ShouldBeShown is true.
        /// </summary>
        public void ShowMergedBuilding(MergedBuilding mergedBuilding, bool showAllInfos = false)
        {
            // Stored before the null check, so a null selection is remembered too and OnEnable
            // then draws nothing.
            lastMergedBuilding = mergedBuilding;
            if (mergedBuilding == null)
            {
                return;
            }

            // showAllInfos is stored so the name and reward steps below read it.
            showAllInfos = showAllInfos || ShouldBeShown(mergedBuilding);
            currentShowAllInfos = showAllInfos;
            // Set name/title
            SetText(mergedBuilding);
            // Set building icons
            SetFormationIcons(mergedBuilding);
            // Set reward
            SetRewards(mergedBuilding);
            // Rebuild
            RebuildLayout();
        }

        /// <summary>
        /// The real name appears only for a revealed entry; otherwise the lockedLocaId text is
        /// shown.
        /// </summary>
        private void SetText(MergedBuilding mergedBuilding)
        {
            if (currentShowAllInfos)
            {
                buildingNameLoca.SetLoca(mergedBuilding.mergedBuildingLoca);
            }
            else
            {
                buildingNameLoca.SetLoca(lockedLocaId);
            }
        }

        /// <summary>
        /// The null-conditional call skips entries that have no button, such as before the list has
        /// been built.
        /// </summary>
        private void SetButtonText(MergedBuilding mergedBuilding, bool showInfo)
        {
            if (showInfo)
            {
                GetMergedBuildingButton("MergedBuildingButton_" + mergedBuilding.mergedBuildingType)?.SetLoca(mergedBuilding.mergedBuildingLoca);
            }
            else
            {
                GetMergedBuildingButton("MergedBuildingButton_" + mergedBuilding.mergedBuildingType)?.SetLoca(lockedLocaId);
            }
        }

        /// <summary>
        /// Linear search by GameObject name that returns the first match, or null when none
        /// matches.
        /// </summary>
        private LocaTextButton GetMergedBuildingButton(string name)
        {
            for (int i = 0; i < locaTextButtons.Count; i++)
            {
                if (locaTextButtons[i].name == name)
                {
                    return locaTextButtons[i];
                }
            }
            return null;
        }

        private void SetRewards(MergedBuilding mergedBuilding)
        {
            // Extra Cards
            foreach (ExtraCardButton ecb in currentExtraCards)
            {
                // Extra cards are cleared on every call, so a hidden entry never keeps the
                // previous entry's extra cards.
                Destroy(ecb.gameObject);
            }
            currentExtraCards.Clear();
            // Deck building cards are rebuilt only in this branch; for a hidden entry the whole
            // reward root is deactivated instead.
            if (currentShowAllInfos)
            {
                rewardRootObject.SetActive(true);
                for (int i = 0; i < mergedBuilding.extraCardReward.Count; i++)
                {
                    ExtraCardButton ec = Instantiate(rewardExtraCardPrefab, rewardCardContainer);
                    ec.SetExtraCard(mergedBuilding.extraCardReward[i]);
                    currentExtraCards.Add(ec);
                }

                // Deck Building Cards
                foreach (BuildingCardButton bcb in currentDeckBuildings)
                {
                    Destroy(bcb.gameObject);
                }
                currentDeckBuildings.Clear();
                for (int i = 0; i < mergedBuilding.buildingReward.Count; i++)
                {
                    BuildingCardButton bc = Instantiate(rewardBuildingCardPrefab, rewardCardContainer);
                    bc.SetDeckBuilding(mergedBuilding.buildingReward[i]);
                    currentDeckBuildings.Add(bc);
                }

                // Points Reward
                if (mergedBuilding.pointsReward > 0)
                {
                    // The point count travels as the tag's locaID string; for example, a
                    // pointsReward of 50 becomes "50" tagged as Points inside the
                    // pointsRewardLocaId text.
                    LocaTagStyle[] locaTags = { new LocaTagStyle { locaID = mergedBuilding.pointsReward.ToString(), locaTagType = LocaTagType.Points } };
                    rewardPointsLoca.SetLoca(pointsRewardLocaId, locaTags);
                    rewardPointsContainer.gameObject.SetActive(true);
                }
                else
                {
                    // A zero or negative reward clears the text and hides the points row.
                    rewardPointsLoca.SetLoca("");
                    rewardPointsContainer.gameObject.SetActive(false);
                }
            }
            else
            {
                rewardRootObject.SetActive(false);
            }

        }

        /// <summary>
        /// For each of the seven icons, the second argument is the negation of show. With
        /// showFormationBuildingOnlyWhenUnlocked true and a locked center building, show is false,
        /// so the center icon receives true. With the flag false, show is always true.
        /// </summary>
        private void SetFormationIcons(MergedBuilding mergedBuilding)
        {
            var show = !showFormationBuildingOnlyWhenUnlocked || mergedBuilding.formation.centerBuilding.isUnlocked();
            centerBuildingIcon.SetBuilding(mergedBuilding.formation.centerBuilding, !show);
            // Fixed at six outer positions, so formation.outerBuildings must hold at least six
            // entries.
            for (int i = 0; i < 6; i++)
            {
                show = !showFormationBuildingOnlyWhenUnlocked || mergedBuilding.formation.outerBuildings[i].isUnlocked();
                outerBuildingIcons[i].SetBuilding(mergedBuilding.formation.outerBuildings[i], !show);
            }
        }

        /// <summary>
        /// In discovery mode this asks whether the entry's unlock objective is completed. Otherwise
        /// the entry is revealed outright when showWhenAllBuildingsDiscovered is false, and only
        /// once every formation building is unlocked when it is true.
        /// </summary>
        private bool ShouldBeShown(MergedBuilding mergedBuilding)
        {
            if (showOnlyIfDiscovered)
            {
                return IsUnlocked(mergedBuilding.unlockID);
            }
            else
            {
                return !showWhenAllBuildingsDiscovered || AllBuildingsAreUnlocked(mergedBuilding);
            }
        }

        private bool IsUnlocked(string id)
        {
            return MetaProgression.IsObjectiveCompleted(id);
        }

        /// <summary>
        /// BuildingType.None slots are ignored, so a formation made only of None slots counts as
        /// unlocked; any single locked building makes the result false.
        /// </summary>
        private bool AllBuildingsAreUnlocked(MergedBuilding mergedBuilding)
        {
            bool unlocked = true;
            foreach (var b in mergedBuilding.GetBuildingsInFormation())
            {
                if (b != BuildingType.None)
                {
                    unlocked &= b.isUnlocked();
                }
            }
            return unlocked;
        }

    }
}
