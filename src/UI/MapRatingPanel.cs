/*
 * Tracks the local player's points against tiered map ratings and drives one panel that shows the
 * reached tier, progress markers, game statistics and game-over content. Init defers setup to the
 * game's late-start event, where LateInit loads tier thresholds, picks the current and highest
 * rating, prepares the mode-specific game-over elements, places the markers, creates the statistic
 * entries and subscribes to points changes. Each points change runs TryUpdateRatingAndOpenPanel,
 * which moves currentMapRating and highestMapRating and may open the panel. OpenPanel refreshes
 * rating, points text, localized texts and statistics before showing content. Nearly every method
 * branches on GameData.loadedData.gameMode, and LateInit must have run before the panel opens,
 * because the shared rating fields are null until then.
 */
using DG.Tweening;
using Mirror;
using MyBox;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using TerraScape.Audio;
using TerraScape.Configs;
using TerraScape.Gameplay;
using TerraScape.Loca;
using TerraScape.Networking;
using TerraScape.Objectives;
using TerraScape.Settings;
using TerraScape.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TerraScape.UI
{
	/// <summary>
	/// Keeps two rating references: currentMapRating follows the live points, while
	/// highestMapRating holds the best tier reached. Lowering points changes only the first of
	/// these.
	/// </summary>
	public class MapRatingPanel : Panel
	{
		#region Variables

		[Header("Map Points")]
		[SerializeField] private TextMeshProUGUI currentPointsTextfield;
		[SerializeField] private TextMeshProUGUI targetPointsTextfield;

		/// <summary>
		/// Must be ordered from lowest to highest threshold, because GetMapCurrentRanking takes the
		/// last entry whose threshold is met. In Challenge mode InitializeTargetPoints also indexes
		/// this list by ranking value minus one, so an entry's position must match that value.
		/// </summary>
		[SerializeField, Tooltip("The map tiers, should match the settings.")] private List<MapRating> mapRatings = new List<MapRating>();
		[Header("Map Rating Settings")]
		[SerializeField, Tooltip("The default rating settings used when the lowest tier was not reached.")] private MapRating defaultMapRating;
		/// <summary>
		/// Its threshold is replaced by the map's multiplayer goal in InitializeTargetPoints, and
		/// GetMapCurrentRanking returns it only once the points reach that goal.
		/// </summary>
		[SerializeField, Tooltip("The map tiers in multiplayer - we only have none or gold here.")] private MapRating multiplayerMapRating;
		[SerializeField] private TextMeshProUGUI bannerTextfield;
		[SerializeField] private TMPLocalization bannerLoca;
		[SerializeField] private TMPLocalization descriptionLoca;
		/// <summary>
		/// Banner text used in Multiplayer until the state is MPWon; after that SetLoca shows
		/// multiplayerMapRating's banner instead.
		/// </summary>
		[SerializeField] private string multiplayerBannerLocaId = "ui_multiplayer";
		/// <summary>
		/// Checked in TryUpdateRatingAndOpenPanel before a newly reached tier opens the panel.
		/// </summary>
		[SerializeField] private bool openPanelOnRatingReached = true;

		/// <summary>
		/// Configuration for one tier: its threshold, the objects it toggles, banner text and
		/// color, progress marker, event, sound and the modes it appears in.
		/// </summary>
		[Serializable]
		protected class MapRating
		{
			public string name = "";
			public MapRanking mapRanking;
			/// <summary>
			/// In Free and Challenge mode, LateInit overwrites this and mapRanking with the map or
			/// challenge data, so inspector values only remain where that data has no entry.
			/// </summary>
			public MapRankingPoints mapRankingPoints;

			// General
			public List<GameObject> activatedElements = new List<GameObject>();
			/// <summary>
			/// SetDetails deactivates these before it activates activatedElements, so an object
			/// listed in both ends up active.
			/// </summary>
			public List<GameObject> deActivatedElements = new List<GameObject>();

			// Banner
			public string bannerLocaId = string.Empty;
			public Color bannerColor = Color.white;

			// Description
			public string descriptionLocaId = string.Empty;

			// Marker
			[Header("Marker")]
			public RectTransform markerTransform;
			public Image markerImage;
			public bool keepMarkerPosition;

			// Events
			[Header("On Rating Reached")]
			public UnityEvent onRatingReached;

			// Audio
			public AudioClip clipOnReachingRating;
			public float volume = 1f;

			// Misc
			public bool deselectOnRatingReached = true;
			/// <summary>
			/// Read by IsRatingShownInMode; the value All matches every mode.
			/// </summary>
			public ActiveInGameMode ratingShownInMode = ActiveInGameMode.None;

			/// <summary>
			/// Returns true when this tier is configured for the running mode (or All), or when the
			/// game-over state is not a win for that mode. Free accepts any state except SPWon, and
			/// Multiplayer any state except MPWon. Challenge accepts only ChallengeCannotBuildWon,
			/// ChallengeLost or SPLost. For example, Free with ratingShownInMode None gives true
			/// while running and false after SPWon. Any other game mode gives false.
			/// </summary>
			public bool IsRatingShownInMode()
			{
				GameOverState gameOverState = Game.currentGame.localPlayer.GetGameOverState();

				if (GameData.loadedData.gameMode == GameMode.Free)
				{
					if (ratingShownInMode == ActiveInGameMode.All
					|| ratingShownInMode == ActiveInGameMode.Scape
					|| gameOverState != GameOverState.SPWon)
					{
						return true;
					}
				}

				if (GameData.loadedData.gameMode == GameMode.Multiplayer)
				{
					if (ratingShownInMode == ActiveInGameMode.All
					|| ratingShownInMode == ActiveInGameMode.Multiplayer
					|| gameOverState != GameOverState.MPWon)
					{
						return true;
					}
				}

				if (GameData.loadedData.gameMode == GameMode.Challenge)
				{
					if (ratingShownInMode == ActiveInGameMode.All
					|| ratingShownInMode == ActiveInGameMode.Challenge
					|| gameOverState == GameOverState.ChallengeCannotBuildWon
					|| gameOverState == GameOverState.ChallengeLost
					|| gameOverState == GameOverState.SPLost)
					{
						return true;
					}
				}

				return false;
			}

			public void ActivateElements()
			{
				activatedElements.ForEach(x => x.SetActive(true));
			}

			public void DeactivateElements()
			{
				deActivatedElements.ForEach(x => x.SetActive(false));
			}

			public void PlayAudio()
			{
				if (clipOnReachingRating == null)
				{
					return;
				}

				// Only plays when a clip is assigned; the sound goes out on the UI audio channel.
				AudioSystem.Spawn2DSourceOneShot(clipOnReachingRating, volume, AudioChannel.UI);
			}

			/// <summary>
			/// With state true, the marker is tinted in the banner color, moved along the bar
			/// unless keepMarkerPosition is set, and its tooltip gets the threshold. With state
			/// false, the marker object is hidden. The true branch does not activate the object
			/// itself.
			/// </summary>
			public void SetMarker(bool state, float width)
			{
				if (markerTransform == null)
				{
					return;
				}

				if (state)
				{
					if (markerImage != null)
					{
						markerImage.color = bannerColor;
					}

					if (!keepMarkerPosition)
					{
						// The parent's sizeDelta.x is added to the passed width to form the full
						// bar length. Only the x position changes; y keeps its current value.
						float markerWidth = markerTransform.parent.GetComponent<RectTransform>().sizeDelta.x;
						Vector2 pos = markerTransform.anchoredPosition;

						// The float cast avoids integer division. For example, with a threshold of
						// 300, three-star points of 600, a passed width of 400 and a parent width
						// of 100: perc = 0.5, so the marker x = 500 * 0.5 = 250.
						float perc = mapRankingPoints.points / (float) GameOver.threeStarMapRankingPoints;
						float markerPos = (width + markerWidth) * perc;

						markerTransform.anchoredPosition = new Vector2(markerPos, pos.y);
					}

					// Requires a TooltipTrigger component on the marker object, since the
					// GetComponent result is used directly.
					markerTransform.GetComponent<TooltipTrigger>().OverridePoints(mapRankingPoints.points);
				}
				else
				{
					markerTransform.gameObject.SetActive(false);
				}
			}

			public void CreateNotificationEntry()
			{
				// The banner's loca id doubles as the notification text id.
				Game.currentGame.gameMenu.AddNotificationEntry(NotificationType.General, bannerLocaId);
			}
		}

		[Header("Events")]
		[SerializeField] private bool showEvents = true;
		[ConditionalField("showEvents", false)] public UnityEvent onRatingReached;
		[ConditionalField("showEvents", false)] public UnityEvent onOpenPanel;
		[ConditionalField("showEvents", false)] public UnityEvent onClosePanel;
		[ConditionalField("showEvents", false)] public UnityEvent onOpenStatistics;
		[ConditionalField("showEvents", false)] public UnityEvent onCloseStatistics;
		[ConditionalField("showEvents", false)] public UnityEvent onOpenGameOver;

		[Header("Statistics")]
		[SerializeField] private GameObject statisticsPanel;
		[SerializeField] private StatisticsMode statisticsMode;
		[SerializeField] private List<StatisticsContainer> statisticsContainers = new List<StatisticsContainer>();
		[SerializeField] private float statisticsAnimationTime = 0.5f;

		/// <summary>
		/// ToggleFull shows or hides the whole statistics panel. ToggleAdditional keeps the main
		/// container and animates the others open or closed. ToggleStepwise reveals containers one
		/// per toggle and then closes everything.
		/// </summary>
		public enum StatisticsMode
		{
			ToggleFull, ToggleAdditional, ToggleStepwise
		}

		[Serializable]
		public class StatisticsContainer
		{
			[Header("Base")]
			public bool isMainContent;
			public RectTransform container;
			public GameObject entryPrefab;

			[Header("Stats")]
			public List<GameStatType> gameStats = new List<GameStatType>();
			public LocaTagStyle[] styleTags;
			public bool showTooltips;

			[Header("Scroll View")]
			public bool useScrollview;
			public RectTransform scrollviewRoot;
			public RectTransform scrollviewContainer;

			/// <summary>
			/// Set for the duration of AnimateContainer. While it is true,
			/// StatisticsToggleAdditional does not start a second animation on this container.
			/// </summary>
			public bool isAnimating;

			/// <summary>
			/// Empty until Initialze runs; SetStats indexes this list, so it needs Initialze first.
			/// </summary>
			private List<StatisticEntry> entries = new List<StatisticEntry>();

			[Header("Locas")]
			public string bronzeRatingLocaID = string.Empty;
			public string silverRatingLocaID = string.Empty;
			public string goldRatingLocaID = string.Empty;

			/// <summary>
			/// These stats are removed from gameStats in Challenge mode before any entry is
			/// created.
			/// </summary>
			private List<GameStatType> nonValidChallengeStats = new List<GameStatType>()
			{
				GameStatType.DecksDrawnTotal,
				GameStatType.MostDrawnDeck,
				GameStatType.KeepLevel
			};

			/// <summary>
			/// Captured in Initialze and used by AnimateContainer as the expanded height. It stays
			/// 0 when no scrollviewRoot is assigned.
			/// </summary>
			public float ScrollviewDefaultHeight { get; private set; }

			public enum GameStatType
			{
				GameDuration = 0,
				KeepLevel = 1,
				BuildingCount = 2,
				MostPointsBuilding = 3,
				DecksDrawnTotal = 4,
				MostDrawnDeck = 5,
				MostPointsDeck = 6,
				MergedBuildings = 7,
				BuildingRatingCount = 8,
				AreaCoverage = 9,
				AverageBuildingRating = 10,
				MostPointsBuildingType = 11,
				ExtraCards = 12,
				MostBuiltBuilding = 13
			}

			/// <summary>
			/// Creates one entry per game stat.
			/// </summary>
			public void Initialze()
			{
				if (scrollviewRoot != null)
				{
					scrollviewRoot.gameObject.SetActive(useScrollview);
					// The height is read here, before any animation changes sizeDelta, so it holds
					// the layout's own size.
					ScrollviewDefaultHeight = scrollviewRoot.sizeDelta.y;
				}

				// Filtering must happen before entries are created, so that the entry count
				// matches the filtered stat count.
				RemoveChallengeStats();

				for (int i = 0; i < gameStats.Count; i++)
				{
					Transform parent = useScrollview ? scrollviewContainer : container;
					StatisticEntry entry = Instantiate(entryPrefab, parent).GetComponent<StatisticEntry>();
					entry.SetTooltip(Helper.ToTooltipLocaId(gameStats[i]), showTooltips);
					entries.Add(entry);
				}
			}

			/// <summary>
			/// Runs only in Challenge mode and edits the serialized list itself. List.Remove takes
			/// out only the first match, so a stat listed twice keeps one copy.
			/// </summary>
			private void RemoveChallengeStats()
			{
				if (GameData.loadedData.gameMode == GameMode.Challenge)
				{
					for (int i = 0; i < nonValidChallengeStats.Count; i++)
					{
						if (gameStats.Contains(nonValidChallengeStats[i]))
						{
							gameStats.Remove(nonValidChallengeStats[i]);
						}
					}
				}
			}

			/// <summary>
			/// Affects main-content containers only. Non-main containers are hidden through
			/// AnimateContainer.
			/// </summary>
			public void HideStats()
			{
				if (isMainContent)
				{
					container.gameObject.SetActive(false);
				}
			}

			/// <summary>
			/// For a main container this always reaches SetStats, which activates and refreshes it.
			/// </summary>
			public void ToggleAdditional()
			{
				if (container.gameObject.activeSelf && !isMainContent)
				{
					HideStats();
				}
				else
				{
					SetStats();
				}
			}

			public bool IsActive()
			{
				return container.gameObject.activeSelf;
			}

			/// <summary>
			/// Returns 1 or 0 so that StatisticsToggleStepwise can Sum the number of active
			/// containers.
			/// </summary>
			public int IsActiveBinary()
			{
				return container.gameObject.activeSelf ? 1 : 0;
			}

			/// <summary>
			/// Reads fresh GameStats on every call, so values reflect the moment the panel or
			/// toggle is used. A stat type without a case in the switch gets an empty value.
			/// </summary>
			public void SetStats()
			{
				if (isMainContent)
				{
					container.gameObject.SetActive(true);
				}

				GameStats stats = Game.currentGame.localPlayer.GetGameStats();

				for (int i = 0; i < gameStats.Count; i++)
				{
					string value = string.Empty;

					switch (gameStats[i])
					{
						case GameStatType.GameDuration:
							// The cast drops fractional seconds before formatting.
							value = GetTime((int) stats.playTime);
							break;
						case GameStatType.KeepLevel:
							value = GetKeepLevel();
							break;
						case GameStatType.BuildingCount:
							value = GetBuiltBuildingsCount(stats);
							break;
						case GameStatType.MostPointsBuilding:
							value = GetMostPointsBuilding(stats);
							break;
						case GameStatType.DecksDrawnTotal:
							value = GetDecksDrawnTotal(stats);
							break;
						case GameStatType.MostDrawnDeck:
							value = GetMostDrawnDeck(stats);
							break;
						case GameStatType.MostPointsDeck:
							value = GetMostPointsDeck(stats);
							break;
						case GameStatType.MergedBuildings:
							value = GetMergedBuidingsCount(stats);
							break;
						case GameStatType.BuildingRatingCount:
							value = GetBuildingRating(stats);
							break;
						case GameStatType.AreaCoverage:
							value = Game.currentGame.GetCoverage().ToString("0.00");
							break;
						case GameStatType.AverageBuildingRating:
							value = GetAverageBuildingRating(stats);
							break;
						case GameStatType.MostPointsBuildingType:
							value = GetMostPointsBuildingType(stats);
							break;
						case GameStatType.ExtraCards:
							value = GetExtrasCardCount(stats);
							break;
						case GameStatType.MostBuiltBuilding:
							value = GetMostBuiltBuilding(stats);
							break;
					}

					// The label comes from the stat type through Helper, and the value and style
					// tags go to the entry at the same index.
					string locaId = Helper.ToLocaId(gameStats[i]);
					entries[i].SetValues(locaId, value, styleTags);
				}
			}

			/// <summary>
			/// Sums the per-type counts; an empty list gives "0".
			/// </summary>
			private string GetExtrasCardCount(GameStats stats)
			{
				int count = 0;

				for (int i = 0; i < stats.builtExtras.Count; i++)
				{
					count += stats.builtExtras[i].count;
				}

				return count.ToString();
			}

			private string GetBuiltBuildingsCount(GameStats stats)
			{
				int count = 0;

				for (int i = 0; i < stats.builtBuildings.Count; i++)
				{
					count += stats.builtBuildings[i].count;
				}

				return count.ToString();
			}

			private string GetMergedBuidingsCount(GameStats stats)
			{
				int count = 0;

				for (int i = 0; i < stats.builtMergedBuildings.Count; i++)
				{
					count += stats.builtMergedBuildings[i].count;
				}

				return count.ToString();
			}

			/// <summary>
			/// Splits the seconds into hours, minutes and seconds. For example, 3725 gives 1, 2 and
			/// 5, formatted as "01:02:05". D2 pads to two digits but allows more, so 100 hours
			/// prints as "100".
			/// </summary>
			private string GetTime(int secs)
			{
				int hours = secs / 3600;
				int minutes = secs % 3600 / 60;
				secs %= 60;

				return string.Format("{0:D2}:{1:D2}:{2:D2}", hours, minutes, secs);
			}

			/// <summary>
			/// Shown as the current keep level over the number of upgrade steps the map defines.
			/// </summary>
			private string GetKeepLevel()
			{
				int keepLevel = Game.currentGame.GetCurrentKeepUpgradeStep().keepLevel;
				int maxKeepLevel = Game.currentGame.currentMapInfo.keepUpgrades.Count;

				return string.Format("{0} / {1}", keepLevel, maxKeepLevel);
			}

			/// <summary>
			/// A linear scan for the largest count. The strict comparison keeps the earliest deck
			/// on ties, and an empty list yields an empty string.
			/// </summary>
			private string GetMostDrawnDeck(GameStats stats)
			{
				if (stats.drawnDecks.Count > 0)
				{
					DeckCount mostDrawn = stats.drawnDecks[0];

					for (int i = 1; i < stats.drawnDecks.Count; i++)
					{
						if (mostDrawn.count < stats.drawnDecks[i].count)
						{
							mostDrawn = stats.drawnDecks[i];
						}
					}

					return LocaDB.Get(Configurations._configs.decks.GetDeckByType(mostDrawn.deckType).deckLoca, CurrentSettings.currentLanguage);
				}

				return string.Empty;
			}

			/// <summary>
			/// Unlike the building sums, an empty deck list returns an empty string instead of "0".
			/// </summary>
			private string GetDecksDrawnTotal(GameStats stats)
			{
				if (stats.drawnDecks.Count > 0)
				{
					int count = 0;

					for (int i = 0; i < stats.drawnDecks.Count; i++)
					{
						count += stats.drawnDecks[i].count;
					}

					return count.ToString();
				}

				return string.Empty;
			}

			/// <summary>
			/// Picks the building type with the highest single-building score, keeping the first
			/// one on ties.
			/// </summary>
			private string GetMostPointsBuilding(GameStats stats)
			{
				if (stats.builtBuildings.Count > 0)
				{
					BuildingCount best = stats.builtBuildings[0];

					for (int i = 1; i < stats.builtBuildings.Count; i++)
					{
						if (stats.builtBuildings[i].highestPoints > best.highestPoints)
						{
							best = stats.builtBuildings[i];
						}
					}

					return LocaDB.Get(Configurations._configs.buildings.GetBuildingByType(best.buildingType).buildingLoca, CurrentSettings.currentLanguage);
				}

				return string.Empty;
			}

			/// <summary>
			/// Appends the deck's total points in parentheses after its localized name, for example
			/// "name (120)".
			/// </summary>
			private string GetMostPointsDeck(GameStats stats)
			{
				if (stats.drawnDecks.Count > 0)
				{
					DeckCount best = stats.drawnDecks[0];

					for (int i = 1; i < stats.drawnDecks.Count; i++)
					{
						if (stats.drawnDecks[i].overallPoints > best.overallPoints)
						{
							best = stats.drawnDecks[i];
						}
					}

					return LocaDB.Get(Configurations._configs.decks.GetDeckByType(best.deckType).deckLoca, CurrentSettings.currentLanguage) + " (" + best.overallPoints.ToString() + ")";
				}

				return string.Empty;
			}

			/// <summary>
			/// Picks the building type built most often, keeping the first one on ties.
			/// </summary>
			private string GetMostBuiltBuilding(GameStats stats)
			{
				if (stats.builtBuildings.Count > 0)
				{
					BuildingCount mostBuilt = stats.builtBuildings[0];

					for (int i = 1; i < stats.builtBuildings.Count; i++)
					{
						if (stats.builtBuildings[i].count > mostBuilt.count)
						{
							mostBuilt = stats.builtBuildings[i];
						}
					}

					return LocaDB.Get(Configurations._configs.buildings.GetBuildingByType(mostBuilt.buildingType).buildingLoca, CurrentSettings.currentLanguage);
				}

				return string.Empty;
			}

			/// <summary>
			/// Ranks by overallPoints per building type rather than by highestPoints, and appends
			/// that total in parentheses.
			/// </summary>
			private string GetMostPointsBuildingType(GameStats stats)
			{
				if (stats.builtBuildings.Count > 0)
				{
					BuildingCount best = stats.builtBuildings[0];

					for (int i = 1; i < stats.builtBuildings.Count; i++)
					{
						if (stats.builtBuildings[i].overallPoints > best.overallPoints)
						{
							best = stats.builtBuildings[i];
						}
					}

					return LocaDB.Get(Configurations._configs.buildings.GetBuildingByType(best.buildingType).buildingLoca, CurrentSettings.currentLanguage) + " (" + best.overallPoints.ToString() + ")";
				}

				return string.Empty;
			}

			/// <summary>
			/// Total points divided by total buildings, not an average of per-type averages. For
			/// example, counts 2 and 3 with points 10 and 20 give 30 / 5, formatted as "6.0". An
			/// empty list returns "0".
			/// </summary>
			private string GetAverageBuildingRating(GameStats stats)
			{
				if (stats.builtBuildings.Count > 0)
				{
					float count = 0f;
					float points = 0f;

					for (int i = 0; i < stats.builtBuildings.Count; i++)
					{
						count += stats.builtBuildings[i].count;
						points += stats.builtBuildings[i].overallPoints;
					}

					return (points / count).ToString("0.0");
				}

				return "0";
			}

			/// <summary>
			/// Output order is gold, silver, bronze. For example, counts 2, 1 and 0 give "2
			/// &lt;gold text&gt; / 1 &lt;silver text&gt; / 0 &lt;bronze text&gt;", using the loca
			/// ids set on this container.
			/// </summary>
			private string GetBuildingRating(GameStats stats)
			{
				int bronzeCount = GetBuildingQualityByPointsQuality(stats, PointsQuality.Bronze).count;
				int silverCount = GetBuildingQualityByPointsQuality(stats, PointsQuality.Silver).count;
				int goldCount = GetBuildingQualityByPointsQuality(stats, PointsQuality.Gold).count;

				string goldText = LocaDB.Get(goldRatingLocaID, CurrentSettings.currentLanguage);
				string silverText = LocaDB.Get(silverRatingLocaID, CurrentSettings.currentLanguage);
				string bronzeText = LocaDB.Get(bronzeRatingLocaID, CurrentSettings.currentLanguage);

				StringBuilder builder = new StringBuilder();
				builder.Append(goldCount);
				builder.Append(" ");
				builder.Append(goldText);
				builder.Append(" / ");
				builder.Append(silverCount);
				builder.Append(" ");
				builder.Append(silverText);
				builder.Append(" / ");
				builder.Append(bronzeCount);
				builder.Append(" ");
				builder.Append(bronzeText);

				return builder.ToString();
			}

			/// <summary>
			/// Returns the first entry with the given quality, or default(BuildingQuality) when
			/// none is found.
			/// </summary>
			private BuildingQuality GetBuildingQualityByPointsQuality(GameStats stats, PointsQuality pointsQuality)
			{
				for (int i = 0; i < stats.buildingQualities.Count; i++)
				{
					if (stats.buildingQualities[i].quality == pointsQuality)
					{
						return stats.buildingQualities[i];
					}
				}

				return default(BuildingQuality);
			}
		}

		[Header("Progressbar Marker")]
		[SerializeField, Tooltip("Whether you want progress markers or not. With the current systemt Gold is always the Max Valuewhich means it should be disabled")] private bool showMarker = true;
		/// <summary>
		/// Its width plus progressbarContainer's width is the width passed to SetMarker.
		/// </summary>
		[SerializeField, Tooltip("Used for width to place markers.")] private RectTransform mapPointsContainer;
		[SerializeField, Tooltip("The left-right values are used to calculate an offset")] private RectTransform progressbarContainer;

		/// <summary>
		/// All uses 99, so it cannot collide with the per-mode values.
		/// </summary>
		public enum ActiveInGameMode
		{
			None = 0, Scape = 1, Challenge = 2, Multiplayer = 3, All = 99
		}

		[Header("Game Over Conditions")]
		[SerializeField] private GameOverCondition[] gameOverConditions;
		[SerializeField] private Button nextChallengeButton;

		[Serializable]
		public class GameOverCondition
		{
			public string name = string.Empty;
			public GameOverState gameOverState = GameOverState.SPLost;
			public string locaID = string.Empty;
			// AudioClips
			public AudioClip audioClip;
			public float volume = 1f;
			// Game Objects
			public List<GameObject> activatedElements = new List<GameObject>();

			/// <summary>
			/// The ref parameters shadow the class's activatedElements field, so only the lists
			/// passed in are toggled, not this condition's own list.
			/// </summary>
			public void SetContent(TMPLocalization textLoca, ref List<GameObject> activatedElements, ref List<GameObject> deactivatedElements)
			{
				textLoca.SetLoca(locaID);
				activatedElements.ForEach(x => x.SetActive(true));
				deactivatedElements.ForEach(x => x.SetActive(false));
				PlaySound();
			}

			/// <summary>
			/// Activates only this condition's own elements, skipping those already active. Nothing
			/// is deactivated, so callers clear other elements first.
			/// </summary>
			public void SetContent(TMPLocalization textLoca)
			{
				textLoca.SetLoca(locaID);

				for (int i = 0; i < activatedElements.Count; i++)
				{
					if (!activatedElements[i].activeSelf)
					{
						activatedElements[i].SetActive(true);
					}
				}

				PlaySound();
			}

			public void PlaySound()
			{
				if (audioClip == null)
				{
					return;
				}

				AudioSystem.Spawn2DSourceOneShot(audioClip, volume, AudioChannel.UI);
			}
		}

		#region Public References
		/// <summary>
		/// Reads highestMapRating, so it can only be used after LateInit has assigned that field.
		/// </summary>
		public MapRanking HighestMapRanking { get { return highestMapRating.mapRanking; } }

		/// <summary>
		/// Set to true by InitMapRating when the stored highest rating is three-star; it can also
		/// be set from outside.
		/// </summary>
		public bool ShownGameOverPanel { get; set; }
		#endregion

		#region Game Over
		[SerializeField] private List<GameObject> allGameOverButtons = new List<GameObject>();
		[SerializeField] private List<GameObject> activatedChallengeNoRatingElements = new List<GameObject>();
		[SerializeField] private List<GameObject> activatedMultiplayerNoRatingElements = new List<GameObject>();

		#endregion

		#region Notifications
		[Header("Notifications")]
		[SerializeField] private bool pauseNotificationsOnOpen = true;
		#endregion

		/// <summary>
		/// Tier that matches the current points. Replaced by UpdateMapRating whenever the points
		/// reach a different tier.
		/// </summary>
		MapRating currentMapRating;
		/// <summary>
		/// Best tier reached. It is raised in InitMapRating, UpdateMapRating and
		/// TryUpdateRatingAndOpenPanel.
		/// </summary>
		MapRating highestMapRating;

		NetworkPlayer localPlayer;

		#endregion

		#region Init
		/// <summary>
		/// Calls the base Start directly. With enableRating, all remaining setup waits for the
		/// game's late-start event, and each call adds one more subscription. Without it, only the
		/// markers are hidden, and the rating fields stay unset.
		/// </summary>
		public void Init(bool enableRating = true)
		{
			base.Start();

			if (enableRating)
			{
				Game.currentGame.onLateStartLocalGame += LateInit;
			}
			else
			{
				// Requires every rating to have a markerTransform.
				mapRatings.ForEach(x => x.markerTransform.gameObject.SetActive(false));
			}
		}

		/// <summary>
		/// Order matters. Thresholds must be loaded before InitMapRating compares points and before
		/// InitMarker places markers. Entries must exist before any SetStats call. The points
		/// listener is added last, so no change is handled before the ratings exist.
		/// </summary>
		private void LateInit()
		{
			CacheReferences();
			InitializeTargetPoints();
			InitMapRating();
			InitDisableGameOverElements();
			InitMarker();
			InitStatistics();
			InitPointsChange();
		}

		private void CacheReferences()
		{
			localPlayer = Game.currentGame.localPlayer;
		}

		private void InitPointsChange()
		{
			// Requires a PointsManager on mapPointsContainer; every map-points change then runs
			// TryUpdateRatingAndOpenPanel.
			mapPointsContainer.GetComponent<PointsManager>().onMapPointsChange.AddListener(OnPointsChanged);
		}

		/// <summary>
		/// Pre-initializes the panel's game over elements depending on the game mode.
		/// </summary>
		private void InitDisableGameOverElements()
		{
			// Free mode shows the condition for the running state, so gameOverConditions needs an
			// entry for it.
			if (GameData.loadedData.gameMode == GameMode.Free)
			{
				SetContentOnConditionChange(GameOverState.running);
				return;
			}

			if (GameData.loadedData.gameMode == GameMode.Challenge)
			{
				DisableAllGameOverElements();
				activatedChallengeNoRatingElements.ForEach(x => x.SetActive(true));
				SetNextChallengeButton();
				return;
			}

			if (GameData.loadedData.gameMode == GameMode.Multiplayer)
			{
				DisableAllGameOverElements();
				activatedMultiplayerNoRatingElements.ForEach(x => x.SetActive(true));
				return;
			}
		}

		/// <summary>
		/// Disables all Game Over buttons.
		/// </summary>
		private void DisableAllGameOverElements()
		{
			for (int i = 0; i < allGameOverButtons.Count; i++)
			{
				if (allGameOverButtons[i].activeSelf)
				{
					allGameOverButtons[i].SetActive(false);
				}
			}
		}

		/// <summary>
		/// Initializes the currentMapRating and highestMapRating.
		/// </summary>
		private void InitMapRating()
		{
			// While a win-map requirement is active, currentMapRating is not computed here and
			// falls back to the default below.
			if (!GlobalObjectiveManager.HasActiveWinMapRequirementsData())
			{
				currentMapRating = GetMapCurrentRanking();
			}

			// Player already finished this map with 3 stars, we never need to display this again.
			if (highestMapRating != null && highestMapRating.mapRanking == MapRanking.ranking3Star)
			{
				ShownGameOverPanel = true;
			}

			// Covers both an active requirement and points below the lowest tier.
			if (currentMapRating == null)
			{
				currentMapRating = defaultMapRating;
				highestMapRating = defaultMapRating;
			}

			if (GameData.loadedData.gameMode == GameMode.Free 
				|| GameData.loadedData.gameMode == GameMode.Challenge)
			{
				// Compares the tier's ranking value with the medal value stored in the player's
				// stats. If the stored medal is equal or higher, highestMapRating becomes the tier
				// with that ranking. For example, current ranking 2 with stored 3 picks the
				// ranking-3 tier, so an earlier medal is kept.
				if ((int) currentMapRating.mapRanking > Game.currentGame.localPlayer.GetGameStats().highestMedalValue)
				{
					// We already have a higher rating, so this gets set
					highestMapRating = currentMapRating;
				}
				else
				{
					MapRanking highestRating = (MapRanking) Game.currentGame.localPlayer.GetGameStats().highestMedalValue;

					// We already have a higher medal, it should not expire.
					for (int i = 0; i < mapRatings.Count; i++)
					{
						if (mapRatings[i].mapRanking == highestRating)
						{
							highestMapRating = mapRatings[i];
						}
					}
				}
			}
			else if (GameData.loadedData.gameMode == GameMode.Multiplayer)
			{
				// In Multiplayer the highest rating only becomes the multiplayer tier if the
				// points already meet the goal at start.
				if (Game.currentGame.localPlayer.GetCurrentPoints() >= GameOver.multiplayerMapGoal)
				{
					highestMapRating = multiplayerMapRating;
				}
			}
		}

		/// <summary>
		/// Handles progress marker toggle and positions
		/// </summary>
		private void InitMarker()
		{
			if (GameData.loadedData.gameMode == GameMode.Free 
				|| GameData.loadedData.gameMode == GameMode.Challenge)
			{
				// Every tier gets the same full bar width, which is the sum of the two containers'
				// widths.
				mapRatings.ForEach(x => x.SetMarker(showMarker, mapPointsContainer.sizeDelta.x + progressbarContainer.sizeDelta.x));
			}
			else if (GameData.loadedData.gameMode == GameMode.Multiplayer)
			{
				// Deactivate challenge markers
				mapRatings.ForEach(x => x.SetMarker(false, 0));

				// Activate MP marker.
				multiplayerMapRating.SetMarker(showMarker, mapPointsContainer.sizeDelta.x + progressbarContainer.sizeDelta.x);
			}
		}

		/// <summary>
		/// Only for challenge, handles the "Next Challenge" button.
		/// </summary>
		private void SetNextChallengeButton()
		{
			// Next challenge available.
			if (GameManager.HasNextChallenge(GameData.loadedData.challengeData.challengeId))
			{
				// Has it been unlocked?
				if (!nextChallengeButton.gameObject.activeSelf)
				{
					// The button is shown whenever a next challenge exists. Whether it can be
					// clicked depends on the unlock check below.
					nextChallengeButton.gameObject.SetActive(true);
				}

				// The full check for the progress of the player
				bool hasNextUnlocked = GameManager.HasNextUnlockedChallenge(GameData.loadedData.challengeData.challengeId);
				nextChallengeButton.interactable = hasNextUnlocked;
			}
			// No challenge available, disable button.
			else
			{
				if (nextChallengeButton.gameObject.activeSelf)
				{
					nextChallengeButton.gameObject.SetActive(false);
				}
			}
		}
		#endregion

		#region Panel Actions
		/// <summary>
		/// Routes to OpenPanel or ClosePanel, so both interactability guards still apply.
		/// </summary>
		public void ShowPanel(bool show = true)
		{
			if (show)
			{
				OpenPanel();
			}
			else
			{
				ClosePanel();
			}
		}

		/// <summary>
		/// Uses the base Panel's isActive flag to choose the direction.
		/// </summary>
		public void TogglePanel()
		{
			if (isActive)
			{
				ClosePanel();
			}
			else
			{
				OpenPanel();
			}
		}

		/// <summary>
		/// Does nothing while the panel is not interactable. Otherwise it refreshes the rating,
		/// points, texts and statistics before showing content. The boolean from UpdateMapRating is
		/// ignored here, so opening never fires rating events.
		/// </summary>
		public void OpenPanel()
		{
			if (!IsPanelInteractable())
			{
				return;
			}

			if (pauseNotificationsOnOpen)
			{
				Game.currentGame.gameMenu.PauseNotifications(true);
			}

			// The preview is deselected one frame later, through DeselectNextFrame.
			StartCoroutine(DeselectNextFrame());

			onOpenPanel?.Invoke();

			UpdateMapRating();
			UpdatePoints();
			SetDetails();

			ActivateContent(true, null, true);

			// With interactability set to false, a further Open or Close call returns at its guard
			// while it stays false.
			SetPanelInteractable(false);
			Helper.ForceRebuildLayouts(forcedRebuildTransforms);
		}

		/// <summary>
		/// Mirrors OpenPanel: it resumes notifications, locks interaction, raises the close event,
		/// then hides content.
		/// </summary>
		public void ClosePanel()
		{
			if (!IsPanelInteractable())
			{
				return;
			}

			if (pauseNotificationsOnOpen)
			{
				Game.currentGame.gameMenu.PauseNotifications(false);
			}

			SetPanelInteractable(false);

			onClosePanel?.Invoke();

			ActivateContent(false, null, true);
		}
		#endregion

		#region Details
		private void SetDetails()
		{
			// Deactivating first means an object listed in both of the rating's lists ends up
			// active.
			currentMapRating.DeactivateElements();
			currentMapRating.ActivateElements();
			SetLoca();
			SetStatisticsOnOpenPanel();
		}

		/// <summary>
		/// Returns true if new tier is reached
		/// </summary>
		private bool UpdateMapRating()
		{
			MapRating currentMapRanking = GetMapCurrentRanking();

			if (currentMapRating == null)
			{
				// Player got too low, set to default banner
				currentMapRating = defaultMapRating;
			}

			if (GlobalObjectiveManager.HasActiveWinningRequirement())
			{
				return false;
			}

			if (currentMapRanking != null && !currentMapRating.Equals(currentMapRanking))
			{
				if (GameData.loadedData.gameMode == GameMode.Challenge)
				{
					SetNextChallengeButton();
				}

				// Adds the difference in ranking values as medals. For example, moving from
				// ranking 1 to 3 adds 2, and a drop from 3 to 2 passes -1.
				GameManager.AddNewMedals((int) currentMapRanking.mapRankingPoints.mapRanking - (int) currentMapRating.mapRankingPoints.mapRanking);
				GameManager.AddCurrentHighscoreAndSave();

				Debug.Log(currentMapRanking.mapRanking);

				// Player got too high, set higher banner
				currentMapRating = currentMapRanking;

				// ReachedNewTierFirstTime now compares the updated currentMapRating with
				// highestMapRating, so only a tier with a higher threshold raises the highest
				// rating and the stored medal.
				if (GameData.loadedData.gameMode == GameMode.Challenge 
					&& ReachedNewTierFirstTime())
				{
					highestMapRating = currentMapRanking;
					Game.currentGame.localPlayer.AddGameStatsHighestMedal((int) highestMapRating.mapRanking);
				}
				else if (GameData.loadedData.gameMode == GameMode.Multiplayer && Game.currentGame.localPlayer.GetGameOverState() == GameOverState.MPWon)
				{
					highestMapRating = multiplayerMapRating;
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Handles assigning correct Locas
		/// </summary>
		private void SetLoca()
		{
			// The banner color always follows currentMapRating, even in Multiplayer, where the
			// banner text comes from other ids.
			bannerTextfield.color = currentMapRating.bannerColor;

			if (GameData.loadedData.gameMode == GameMode.Free)
			{
				bannerLoca.SetLoca(currentMapRating.bannerLocaId);

				// In Free mode the description is only replaced while the game runs, so a
				// game-over description set by a condition stays.
				if (Game.currentGame.localPlayer.GetGameOverState() == GameOverState.running)
				{
					descriptionLoca.SetLoca(currentMapRating.descriptionLocaId);
				}
			}
			else if (GameData.loadedData.gameMode == GameMode.Challenge)
			{
				bannerLoca.SetLoca(currentMapRating.bannerLocaId);
				descriptionLoca.SetLoca(currentMapRating.descriptionLocaId);
			}
			else if (GameData.loadedData.gameMode == GameMode.Multiplayer)
			{
				bannerLoca.SetLoca(multiplayerBannerLocaId);

				if (Game.currentGame.localPlayer.GetGameOverState() != GameOverState.MPWon)
				{
					descriptionLoca.SetLoca(currentMapRating.descriptionLocaId);
				}
				else
				{
					// After MPWon the banner shows the multiplayer tier, and the game-over
					// description is left untouched.
					bannerLoca.SetLoca(multiplayerMapRating.bannerLocaId);
				}
			}
		}

		/// <summary>
		/// Note: also opens the panel if rating increases.
		/// Gets called when setting the points.
		/// </summary>
		public void TryUpdateRatingAndOpenPanel()
		{
			// Check whether the points raise! In a challenge UpdateMapRating already raises the
			// highest tier to the new one, which counts as reached for the first time too.
			MapRating previousHighestMapRating = highestMapRating;

			// Only a rise counts. For example, in Free mode going from silver to gold gives true
			// here, because gold's threshold beats silver's. Dropping from gold to silver makes
			// UpdateMapRating return true, but neither clause holds, so no event fires. In
			// Challenge mode the second clause catches the tier that UpdateMapRating already
			// stored as highest.
			if (UpdateMapRating() && (ReachedNewTierFirstTime() || (highestMapRating == currentMapRating && highestMapRating != previousHighestMapRating)))
			{
				// Global tier setting
				highestMapRating = currentMapRating;

				// Personal tier setting
				Game.currentGame.localPlayer.AddGameStatsHighestMedal((int) highestMapRating.mapRanking);

				// When we reach a new rating, add a notification to the notification panel.
				// When the next panel opens, it shows the notification
				currentMapRating.CreateNotificationEntry();

				// Events
				onRatingReached?.Invoke();
				// The tier's own event fires after the panel-wide one.
				highestMapRating.onRatingReached?.Invoke();

				// Panel
				if (openPanelOnRatingReached && 
					highestMapRating.IsRatingShownInMode() && 
					highestMapRating.mapRanking != MapRanking.ranking3Star &&
					Game.currentGame.localPlayer.GetGameOverState() == GameOverState.running)
				{
					highestMapRating.PlayAudio();
					OpenPanel();
				}
			}
		}
		#endregion

		#region Listener
		private void OnPointsChanged()
		{
			TryUpdateRatingAndOpenPanel();
		}

		/// <summary>
		/// Yields one frame before clearing the selected preview.
		/// </summary>
		private IEnumerator DeselectNextFrame()
		{
			yield return null;
			Game.currentGame.DeselectCurrentPreview();
		}
		#endregion

		#region Small Utility Methods
		/// <summary>
		/// Compares threshold points, not ranking values, so the result depends on the configured
		/// thresholds.
		/// </summary>
		private bool ReachedNewTierFirstTime()
		{
			if (currentMapRating.mapRankingPoints.points > highestMapRating.mapRankingPoints.points)
			{
				return true;
			}

			return false;
		}


		/// <summary>
		/// Free mode copies the map's ranking list by position, so mapRatings needs at least as
		/// many entries. Challenge mode places each ranking at index ranking value minus one; for
		/// example, ranking value 1 goes to index 0. Multiplayer only sets the multiplayer tier:
		/// three-star ranking with the map's goal as its threshold.
		/// </summary>
		private void InitializeTargetPoints()
		{
			if (GameData.loadedData.gameMode == GameMode.Free)
			{
				Configs.Map mapInfo = Game.currentGame.currentMapInfo;

				for (int i = 0; i < mapInfo.mapRankings.Count; i++)
				{
					mapRatings[i].mapRanking = mapInfo.mapRankings[i].mapRanking;
					mapRatings[i].mapRankingPoints = mapInfo.mapRankings[i];
				}
			}
			else if (GameData.loadedData.gameMode == GameMode.Challenge)
			{
				List<ChallengeRanking> challengeRankings = GameData.loadedData.challengeData.GetChallengeRankings();

				foreach (ChallengeRanking challengeRanking in challengeRankings)
				{
					int index = (int) challengeRanking.mapRanking - 1;
					mapRatings[index].mapRanking = challengeRanking.mapRanking;
					mapRatings[index].mapRankingPoints = new MapRankingPoints()
					{
						mapRanking = challengeRanking.mapRanking,
						points = challengeRanking.points
					};
				}
			}
			else if (GameData.loadedData.gameMode == GameMode.Multiplayer)
			{
				Configs.Map mapInfo = Game.currentGame.currentMapInfo;
				multiplayerMapRating.mapRankingPoints = new MapRankingPoints
				{
					mapRanking = MapRanking.ranking3Star,
					points = mapInfo.multiplayerMapGoal
				};
			}
		}

		/// <summary>
		/// The target is the three-star threshold in Free and Challenge mode, and the multiplayer
		/// goal otherwise.
		/// </summary>
		private void UpdatePoints()
		{
			currentPointsTextfield.text = Game.currentGame.localPlayer.GetCurrentPoints().ToString();

			if (GameData.loadedData.gameMode == GameMode.Free 
				|| GameData.loadedData.gameMode == GameMode.Challenge)
			{
				targetPointsTextfield.text = GameOver.threeStarMapRankingPoints.ToString();
			}
			else if (GameData.loadedData.gameMode == GameMode.Multiplayer)
			{
				targetPointsTextfield.text = GameOver.multiplayerMapGoal.ToString();
			}
		}

		/// <summary>
		/// Relies on ascending thresholds. For example, with thresholds 100, 250 and 500 and 300
		/// points, LastOrDefault returns the 250 tier, and 50 points return null. Multiplayer
		/// returns its single tier only at or above the goal.
		/// </summary>
		private MapRating GetMapCurrentRanking()
		{
			int currentPoints = Game.currentGame.localPlayer.GetCurrentPoints();

			if (GameData.loadedData.gameMode == GameMode.Free 
				|| GameData.loadedData.gameMode == GameMode.Challenge)
			{
				return mapRatings.LastOrDefault(x => currentPoints >= x.mapRankingPoints.points);
			}
			else if (GameData.loadedData.gameMode == GameMode.Multiplayer)
			{
				if (currentPoints < multiplayerMapRating.mapRankingPoints.points)
				{
					return null;
				}

				return multiplayerMapRating;
			}

			return null;
		}
		#endregion

		#region Statistics
		/// <summary>
		/// Toggles statistics panel.
		/// </summary>
		public void ToggleStatistics()
		{
			// The new state comes from the panel's active flag. All three toggle methods run, but
			// each acts only when statisticsMode matches its own mode.
			bool newState = !statisticsPanel.activeSelf;

			if (newState)
			{
				onOpenStatistics?.Invoke();
			}
			else
			{
				onCloseStatistics?.Invoke();
			}

			StatisticsToggleFull(newState);
			StatisticsToggleAdditional(newState);
			StatisticsToggleStepwise(newState);

			Helper.ForceRebuildLayouts(forcedRebuildTransforms);
		}

		/// <summary>
		/// Is used to initialze the necessary objects of the containers.
		/// </summary>
		private void InitStatistics()
		{
			// Must run before any SetStats call, because it creates the entries that SetStats
			// fills.
			statisticsContainers.ForEach(x => x.Initialze());
		}
		#endregion

		#region Game Stat Default Values
		/// <summary>
		/// Sets main and additional stat objects on open statistics panel
		/// </summary>
		private void SetStatisticsOnOpenPanel()
		{
			// This mode forces the panel visible, refreshes the main container, and refreshes the
			// first additional container that is already open.
			if (statisticsMode == StatisticsMode.ToggleAdditional)
			{
				if (!statisticsPanel.activeSelf)
				{
					statisticsPanel.SetActive(true);
				}

				statisticsContainers.Find(x => x.isMainContent)?.SetStats();
				statisticsContainers.Find(x => !x.isMainContent && x.IsActive())?.SetStats();
			}
			else
			{
				// In the other modes every container is refreshed, and SetStats activates those
				// marked as main content.
				statisticsContainers.ForEach(x => x.SetStats());
			}
		}
		#endregion

		#region Statistics Toggle
		/// <summary>
		/// Shows or hides the whole panel. Values are filled on open, and only main containers are
		/// hidden on close.
		/// </summary>
		private void StatisticsToggleFull(bool state)
		{
			if (statisticsMode == StatisticsMode.ToggleFull)
			{
				statisticsPanel.SetActive(state);

				// Set values

				if (state)
				{
					statisticsContainers.ForEach(x => x.SetStats());
				}
				// Hide objects
				else
				{
					statisticsContainers.ForEach(x => x.HideStats());
				}
			}
		}

		private void StatisticsToggleAdditional(bool state)
		{
			if (statisticsMode == StatisticsMode.ToggleAdditional)
			{
				for (int i = 0; i < statisticsContainers.Count; i++)
				{
					// Non-main containers that are not busy get the height animation. Main
					// containers, and any container still animating, go through ToggleAdditional
					// instead.
					if (!statisticsContainers[i].isMainContent && !statisticsContainers[i].isAnimating)
					{
						StartCoroutine(AnimateContainer(statisticsContainers[i], statisticsAnimationTime));
					}
					else
					{
						statisticsContainers[i].ToggleAdditional();
					}
				}
			}
		}

		/// <summary>
		/// Each call advances one step. The first call opens the panel and fills the main
		/// container, and later calls enable the first inactive container. Once every container is
		/// active, the next call hides them and closes the panel. For example, with three
		/// containers the panel closes on the fourth call. This needs a container marked
		/// isMainContent.
		/// </summary>
		private void StatisticsToggleStepwise(bool state)
		{
			if (statisticsMode == StatisticsMode.ToggleStepwise)
			{
				// Open statistics
				if (!statisticsPanel.activeSelf)
				{
					statisticsPanel.SetActive(true);
					statisticsContainers.Find(x => x.isMainContent).SetStats();
					return;
				}
				//  If panel is active and last container is enabled, toggle off and disable
				else if (statisticsPanel.activeSelf)
				{
					// Sum over IsActiveBinary counts the active containers, and equality means all
					// of them are showing.
					if (statisticsContainers.Sum(x => x.IsActiveBinary()) == statisticsContainers.Count)
					{
						statisticsContainers.ForEach(x => x.HideStats());
						statisticsPanel.SetActive(false);
						return;
					}
				}
				// If panel is active and enable another container
				{
					StatisticsContainer nextContainer = statisticsContainers.FirstOrDefault(x => !x.IsActive());

					if (nextContainer != null)
					{
						nextContainer.container.gameObject.SetActive(true);
						nextContainer.SetStats();
					}
				}
			}
		}
		#endregion

		#region Animation
		/// <summary>
		/// Opens or closes one container depending on whether it is active now. On opening, values
		/// are filled and the content is activated before the height grows from 0 to
		/// ScrollviewDefaultHeight. On closing, the content is deactivated only after the height
		/// reaches 0. Requires scrollviewRoot.
		/// </summary>
		private IEnumerator AnimateContainer(StatisticsContainer statisticsContainer, float time)
		{
			statisticsContainer.isAnimating = true;

			RectTransform container = statisticsContainer.scrollviewRoot;

			bool state = !statisticsContainer.IsActive();

			float height = statisticsContainer.ScrollviewDefaultHeight;

			float target = state ? height : 0;
			float start = state ? 0 : height;

			float width = container.sizeDelta.x;

			if (state)
			{
				statisticsContainer.SetStats();
				statisticsContainer.container.gameObject.SetActive(state);
			}
			

			float timer = 0;

			while (timer < time)
			{
				timer += Time.deltaTime;
				// Mathf.Lerp clamps its factor to 1, so the final frame lands on the target even
				// when timer overshoots time. For example, with time 0.5 and frames of 0.2, the
				// factors are 0.4, 0.8 and 1.
				float height1 = Mathf.Lerp(start, target, timer / time);
				container.sizeDelta = new Vector2(width, height1);

				Helper.ForceRebuildLayouts(forcedRebuildTransforms);

				yield return null;
			}

			if (!state)
			{
				statisticsContainer.container.gameObject.SetActive(state);
			}

			statisticsContainer.isAnimating = false;
		}
		#endregion

		#region Game Over Conditions

		#region Game Over Actions
		public void Continue()
		{
			// Hide game over Buttons
			if (GameData.loadedData.gameMode == GameMode.Free)
			{
				// DisableAfterWait is not awaited, so the state change and GameManager.Continue
				// run before the elements are restored.
				DisableAfterWait();
				Game.currentGame.localPlayer.SetGameOverState(GameOverState.running);

			}
			else if (GameData.loadedData.gameMode == GameMode.Challenge)
			{
				ClosePanel();
			}
			else if (GameData.loadedData.gameMode == GameMode.Multiplayer)
			{
				ClosePanel();
			}

			GameManager.Continue();
		}

		/// <summary>
		/// Waits the base class's DoTweenMaxAnimationTime, then resets the game-over elements for
		/// the current mode.
		/// </summary>
		private async Task DisableAfterWait()
		{
			await TaskHelper.WaitOrCancel(TaskHelper.DelayTask(DoTweenMaxAnimationTime));
			InitDisableGameOverElements();
		}

		public void Retry()
		{
			GameManager.Retry();
		}

		public void NextChallenge()
		{
			GameManager.NextChallenge();
		}

		public void MainMenu()
		{
			GameManager.OpenMainMenu();
		}
		#endregion

		#region Changing Content
		/// <summary>
		/// Always clears every game-over button first. Challenge and Multiplayer add their
		/// no-rating elements while running, and every mode then shows the content of the condition
		/// matching the state.
		/// </summary>
		public void SetContentOnConditionChange(GameOverState gameOverState)
		{
			DisableAllGameOverElements();

			if (GameData.loadedData.gameMode == GameMode.Free)
			{
				GetGameOverConditionByState(gameOverState).SetContent(descriptionLoca);
			}
			else if (GameData.loadedData.gameMode == GameMode.Challenge)
			{
				if (gameOverState == GameOverState.running)
				{
					activatedChallengeNoRatingElements.ForEach(x => x.SetActive(true));
				}

				GetGameOverConditionByState(gameOverState).SetContent(descriptionLoca);
				SetNextChallengeButton();
			}
			else if (GameData.loadedData.gameMode == GameMode.Multiplayer)
			{
				if (gameOverState == GameOverState.running)
				{
					activatedMultiplayerNoRatingElements.ForEach(x => x.SetActive(true));
				}

				GetGameOverConditionByState(gameOverState).SetContent(descriptionLoca);
			}
		}

		/// <summary>
		/// Gets the game over condition by game over state.
		/// </summary>
		/// <param name="gameOverState"></param>
		/// <returns></returns>
		private GameOverCondition GetGameOverConditionByState(GameOverState gameOverState)
		{
			for (int i = 0; i < gameOverConditions.Length; i++)
			{
				if (gameOverConditions[i].gameOverState == gameOverState)
				{
					return gameOverConditions[i];
				}
			}
			return null;
		}
		#endregion

		/// <summary>
		/// Entry point to open the panel. Called only once.
		/// </summary>
		public void OpenPanelGameOver()
		{
			// Content is set for the current state even when the rating check below keeps the
			// panel closed.
			SetContentOnConditionChange(Game.currentGame.localPlayer.GetGameOverState());

			if (highestMapRating.IsRatingShownInMode())
			{
				onOpenGameOver?.Invoke();

				// The panel is made interactable first, so that OpenPanel passes its guard.
				SetPanelInteractable(true, false);
				OpenPanel();

				highestMapRating.PlayAudio();

				// isActive is cleared after opening, so TogglePanel next chooses OpenPanel.
				isActive = false;
			}
		}
		#endregion
	}
}
