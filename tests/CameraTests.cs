using System.Collections;
using System.Linq;
using System.Reflection;
using Host;
using TerraScape.Configs;
using TerraScape.Gameplay;
using TerraScape.Map;
using TerraScape.Settings;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Tests
{
    /// <summary>The map camera moved by the player's input actions, the pointer on the map, the stored rebinds, Cancel and quitting.</summary>
    public class CameraTests : EngineTest
    {
        const string Cards = "Canvas/GameMenu/BuildingsPanel/Content/Cards/", Esc = "Canvas/GameMenu/EscMenuPanel/Content/", Settings = "Canvas/GameMenu/SettingsPanel/Content/";

        static HexMapCamera Rig => HexMapCamera._hexMapCamera;
        static Vector3 Position => Rig.transform.localPosition;
        static float Field(string name) => (float)Build.Get(Rig, name);

        /// <summary>Where the camera's line of sight meets the ground.</summary>
        static Vector3 Centre()
        {
            Transform camera = Rig.camera.transform;
            Physics.Raycast(camera.position, camera.forward, out RaycastHit hit, Mathf.Infinity, LayerMask.GetMask(TerraScape.Utilities.LayerSettings.terrainLayerName));
            return hit.point;
        }

        /// <summary>A free land cell, without features around it, that the camera can centre on (inside its bounds).</summary>
        static HexCell KeepCell()
        {
            Building keep = Configurations._configs.buildings.GetBuildingByType(BuildingType.Keep);
            float boundary = Field("cameraMapBoundary") + 10f;
            return Game.currentGame.hexGrid.cells.First(c => !c.IsGhostCell && c.Position.x > boundary && c.Position.z > boundary
                && Game.currentGame.CheckBuildable(keep, c) && c.neighbors.Where(n => n != null).Append(c).All(n => n.CurrentFeatureType == HexCellFeature.None));
        }

        [Fact]
        public void ARunPansZoomsAndTurnsTheCameraPointsAtTheCellFocusesTheKeepAndQuitsThroughThePauseMenu()
        {
            StartNewGame();
            Vector3 start = Position;
            float zoom = Rig.ZoomLevel;
            // A pan to the right, a notch of the wheel (zooms in), a turn of the rig.
            Play("key CameraMove 1 0", "scroll 120", "hold CameraRotate", "release CameraRotate");
            Assert.True(Position.x > start.x);
            Assert.Equal(start.z, Position.z, 3);
            Assert.Equal(zoom + 0.12f, Rig.ZoomLevel, 3);
            Assert.InRange(Rig.transform.localRotation.eulerAngles.y, 30f, 180f);

            // Through the turned camera the pointer still lands on the cell it was put over: the keep goes there.
            HexCell cell = KeepCell();
            Play("click " + Cards + "Keep", $"point {cell.Coordinates.X} {cell.Coordinates.Z}", "key Build", "wait 2");
            Assert.Equal(BuildingType.Keep, cell.BuildingType);

            // Away from the keep, then back through its focus button: the camera centres on it.
            Play("hold CameraMove 1 1", "wait 2", "release CameraMove");
            Assert.True(Vector2.Distance(new Vector2(Centre().x, Centre().z), new Vector2(cell.Position.x, cell.Position.z)) > 20f);
            Play("click Canvas/GameMenu/PointsPanel/KeepButtonPanel/Focus/FocusButton", "wait 2");
            Assert.True(Vector2.Distance(new Vector2(Centre().x, Centre().z), new Vector2(cell.Position.x, cell.Position.z)) < 1f);

            // Cancel opens the pause menu, whose Quit asks and quits.
            Assert.Contains("Canvas/DialogPanel/Content/Heading: Quit game?", Play("key Cancel", "click " + Esc + "QuitButton", "screen"));
            Assert.Equal("", Play("click Canvas/DialogPanel/Content/positiveButton"));
            Assert.True(StandIn.QuitRequested);
        }

        [Fact]
        public void TheCameraStaysOverTheMapZoomsBetweenItsLimitsNotOverTheUiAndEdgeScrollsAsTheSettingsSay()
        {
            StartNewGame();
            HexGrid grid = Game.currentGame.hexGrid;
            float boundary = Field("cameraMapBoundary");
            float xMax = grid.chunkCountX * 4 * 8.660254f * 2 - boundary, zMax = grid.chunkCountZ * 4 * 10f * 1.5f - boundary;
            Play("hold CameraMove 1 1", "wait 6", "release CameraMove");
            Assert.Equal(xMax, Position.x, 2);
            Assert.Equal(zMax, Position.z, 2);
            Play("hold CameraMove -1 -1", "wait 6", "release CameraMove");
            Assert.Equal(boundary, Position.x, 2);
            Assert.Equal(boundary, Position.z, 2);

            // Ten notches in one turn of the wheel: the zoom stops at 1, the stick at its nearest; then at 0 and its farthest.
            Play("scroll 1200");
            Assert.Equal(1f, Rig.ZoomLevel);
            Assert.Equal(Field("stickMaxZoom"), Rig.GetStick.localPosition.z, 3);
            Play("scroll -1200");
            Assert.Equal(0f, Rig.ZoomLevel);
            Assert.Equal(Field("stickMinZoom"), Rig.GetStick.localPosition.z, 3);
            // The wheel over the UI does not zoom the map.
            Play("hover " + Cards + "House", "scroll 600");
            Assert.Equal(0f, Rig.ZoomLevel);

            // The pointer at the right edge scrolls the map right (on by default), and not once the setting is off.
            StandIn.PointerExit();
            StandIn.SetPointer(new Vector2(UnityEngine.Screen.width - 1, UnityEngine.Screen.height / 2f));
            Play("frames 30");
            float x = Position.x;
            Assert.True(x > boundary);
            Play("key Cancel", "click " + Esc + "SettingsButton", "click " + Settings + "edgeScrollingToggle", "click " + Settings + "ApplyButton", "key Cancel");
            Assert.False(CurrentSettings.isPaused);
            StandIn.PointerExit();
            StandIn.SetPointer(new Vector2(UnityEngine.Screen.width - 1, UnityEngine.Screen.height / 2f));
            Play("frames 30");
            Assert.Equal(x, Position.x, 3);
        }

        /// <summary>The id of the action's binding to the control path, as a saved rebind names it.</summary>
        static string BindingId(string action, string path)
        {
            InputAction inputAction = Scenes.inputActions.FindAction(action);
            foreach (object binding in (IList)typeof(InputAction).GetField("m_Bindings", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(inputAction))
                if ((string)binding.GetType().GetProperty("path").GetValue(binding) == path) return binding.GetType().GetProperty("id").GetValue(binding).ToString();
            return null;
        }

        static float TurnWithKey(Key key)
        {
            float before = Rig.transform.localRotation.eulerAngles.y;
            StandIn.SetKey(key, true);
            Play("frames 10");
            StandIn.SetKey(key, false);
            Play("frames 1");
            return Mathf.DeltaAngle(before, Rig.transform.localRotation.eulerAngles.y);
        }

        [Fact]
        public void ARebindStoredInThePrefsMovesTheActionToItsNewKeyInEveryGameOfTheRun()
        {
            Program.Start();
            // Turning right moved from X to Q, as the game keeps rebinds.
            CurrentSettings.SetCurrentRebinds("{\"bindings\":[{\"action\":\"Player/CameraRotate\",\"id\":\"" + BindingId("CameraRotate", "<Keyboard>/x") + "\",\"path\":\"<Keyboard>/q\"}]}");
            Play("click Canvas/DisclaimerPanel/Content/AcceptButton", "click Canvas/MainMenu/NewGameButton", "click Canvas/NewGamePanel/Content/StartButton", "wait 5");
            Assert.Equal(0f, TurnWithKey(Key.X));
            Assert.True(TurnWithKey(Key.Q) > 0f);
            // The left turn keeps its key.
            Assert.True(TurnWithKey(Key.Z) < 0f);

            // The next game of the same run has the rebind too.
            Play("key Cancel", "click " + Esc + "MainMenuButton", "click Canvas/DialogPanel/Content/positiveButton", "wait 3",
                "click Canvas/MainMenu/NewGameButton", "click Canvas/NewGamePanel/Content/StartButton", "wait 5");
            Assert.Equal(0f, TurnWithKey(Key.X));
            Assert.True(TurnWithKey(Key.Q) > 0f);
        }

        [Fact]
        public void OnTheChallengePathTheMenusPointerHoldsTheButtonFromPressToRelease()
        {
            Program.Start();
            Play("click Canvas/DisclaimerPanel/Content/AcceptButton", "click Canvas/MainMenu/ChallengesButton", "wait 1");
            var input = Object.FindObjectOfType<TerraScape.UI.SimplePlayerInput>();
            StandIn.PointerExit();
            StandIn.SetMouseButton(0, true);
            Play("frames 2");
            Assert.True(input.IsMouseDown);
            Assert.Equal(StandIn.PointerPosition, input.mouseDownPosition);
            StandIn.SetMouseButton(0, false);
            Play("frames 2");
            Assert.False(input.IsMouseDown);
            Assert.Empty(StandIn.Errors);
        }

        [Fact]
        public void ABuildOverTheUiIsIgnoredAndCancelDropsThePreviewAndPauses()
        {
            StartNewGame();
            HexCell cell = KeepCell();
            string point = $"point {cell.Coordinates.X} {cell.Coordinates.Z}";
            Play("click " + Cards + "Keep", point, "hover " + Cards + "Keep", "key Build", "wait 1");
            Assert.False(cell.HasBuilding);
            Assert.True(Game.currentGame.HasBuildingPreview);

            Play(point, "key Cancel");
            Assert.False(Game.currentGame.HasBuildingPreview);
            Assert.True(CurrentSettings.isPaused);
            Assert.NotNull(GameObject.Find(Esc + "ContinueButton"));
            Play("key Cancel", "key Build", "wait 1");
            Assert.False(CurrentSettings.isPaused);
            Assert.False(cell.HasBuilding);
        }
    }
}
