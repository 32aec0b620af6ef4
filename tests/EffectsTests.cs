using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TerraScape.Animations;
using TerraScape.Audio;
using TerraScape.Configs;
using TerraScape.Gameplay;
using TerraScape.Map;
using TerraScape.Optimizations;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>Audio, animations and the optimizations: ambient sound, building sounds, the build ring, pooling and mesh combining.</summary>
    public class EffectsTests : EngineTest
    {
        static Game Game => Game.currentGame;
        static Building BuildingOf(BuildingType type) => Configurations._configs.buildings.GetBuildingByType(type);
        static object Field(object target, string name) => Host.Build.Get(target, name);

        /// <summary>The cells nearest the camera's sampled centre cell first.</summary>
        static IEnumerable<HexCell> Near(HexCell centre) =>
            Game.hexGrid.cells.Where(c => !c.IsGhostCell).OrderBy(c => (c.Position - centre.Position).sqrMagnitude);

        /// <summary>Places the card on the cell as a player does: picks it from the hand, points at the cell, builds.</summary>
        static void Build(string card, HexCell cell) =>
            Play("key Deselect", "click Canvas/GameMenu/BuildingsPanel/Content/Cards/" + card, $"point {cell.Coordinates.X} {cell.Coordinates.Z}", "key Build", "wait 1");

        /// <summary>The keep on the free cell nearest the centre, then a house beside it.</summary>
        static (HexCell keep, HexCell house) KeepAndHouse(HexCell centre)
        {
            HexCell keep = Near(centre).First(c => Game.CheckBuildable(BuildingOf(BuildingType.Keep), c) && c.CurrentFeatureType == HexCellFeature.None
                && c.neighbors.Where(n => n != null).All(n => n.CurrentFeatureType == HexCellFeature.None));
            Build("Keep", keep);
            HexCell house = Near(keep).First(c => Game.CheckBuildable(BuildingOf(BuildingType.House), c) && c.CurrentFeatureType == HexCellFeature.None);
            Build("House", house);
            return (keep, house);
        }

        static List<Vector3> WorldVertices(MeshCombineObject part) =>
            part.meshFilter.sharedMesh.vertices.Select(v => part.gameObject.transform.localToWorldMatrix.MultiplyPoint3x4(v)).ToList();

        [Fact]
        public void WithOptimizeOnEachClusterIsOneMeshOfItsPartsAndHidesThem()
        {
            StartNewGame();
            GameOptimizer optimizer = Object.FindObjectOfType<GameOptimizer>();
            // This map has no forest, so no tree props: its tree group stays empty.
            foreach (OptimizationGroupType type in new[] { OptimizationGroupType.AllProps, OptimizationGroupType.BorderCliff, OptimizationGroupType.Transitions, OptimizationGroupType.Tree })
            {
                var clusters = ((IList)Field(optimizer.GetOptimizationGroupByType(type), "optimizedObjects")).Cast<OptimizedMeshCombineCluster>().ToList();
                Assert.Equal(type == OptimizationGroupType.Tree, clusters.Count == 0);
                foreach (OptimizedMeshCombineCluster cluster in clusters)
                {
                    List<MeshCombineObject> parts = cluster.GetMeshCombineObjects();
                    var combined = (MeshCombineObject)Field(cluster, "cluster");
                    Assert.True(cluster.IsOptimized);
                    Assert.True(parts.Count >= optimizer.MinMeshCombineAmount);
                    // One mesh: the parts' vertices where they stand in the world, their count the sum of the parts'.
                    Assert.Equal(parts.SelectMany(WorldVertices), combined.meshFilter.sharedMesh.vertices);
                    Assert.Equal(parts.Sum(p => p.meshFilter.sharedMesh.vertices.Length), combined.meshFilter.sharedMesh.vertices.Length);
                    Assert.Same(parts[0].meshRenderer.sharedMaterial, combined.meshRenderer.sharedMaterial);
                    Assert.All(parts, p => Assert.False(p.meshRenderer.enabled));
                    Assert.True(combined.gameObject.activeInHierarchy);
                    // A cell's cluster holds that cell's props of its group; the biome clusters hold at most their limit.
                    if (cluster.GetRootObject != null)
                        Assert.All(parts, p => Assert.Contains(p.gameObject.transform.parent.gameObject, cluster.GetRootObject.GetComponent<HexCell>().props));
                    else
                        Assert.True(parts.Count <= 50);
                }
            }
        }

        [Fact]
        public void DestroyedBuildingGoesBackToItsPoolAndIsHandedOutAgain()
        {
            StartNewGame();
            Play("console buildings add House 3", "console extras add Destroy", "console exit");
            (HexCell keep, HexCell first) = KeepAndHouse(Game.hexGrid.cells[Game.hexGrid.cells.Length / 2]);
            GameObject house = first.builtObject;
            Transform pool = Object.FindObjectOfType<ObjectPool>().transform;
            Assert.True(house.activeInHierarchy);

            Build("Destroy", first);
            Assert.Equal(BuildingType.None, first.BuildingType);
            // Back in the pool, kept hidden under it rather than destroyed.
            Assert.True(house != null);
            Assert.False(house.activeSelf);
            Assert.Same(pool, house.transform.parent);

            // The pool hands out its oldest idle house first (the one it refilled), then the destroyed one, now standing on the new cell.
            var built = new List<GameObject>();
            for (int i = 0; i < 2; i++)
            {
                HexCell cell = Near(keep).First(c => Game.CheckBuildable(BuildingOf(BuildingType.House), c) && c.CurrentFeatureType == HexCellFeature.None && c.ExtraType == ExtraCardType.None);
                Build("House", cell);
                Assert.Equal(BuildingType.House, cell.BuildingType);
                built.Add(cell.builtObject);
            }
            Assert.NotSame(house, built[0]);
            Assert.Same(house, built[1]);
            Assert.True(house.activeInHierarchy);
            Assert.NotSame(pool, house.transform.parent);
        }

        [Fact]
        public void AmbientLayerFollowsTheCameraHeightAndPlacedBuildingsSoundWhereTheyStand()
        {
            StartNewGame();
            Assert.Contains("[playing] AudioSystem/Audio 2D Ambient AmbientMedium", Play("screen"));
            string close = Play("scroll 1000", "wait 2", "screen");
            Assert.Contains("[playing] AudioSystem/Audio 2D Ambient AmbientClose", close);
            Assert.DoesNotContain("AmbientMedium", close.Split('\n').Where(l => l.StartsWith("[playing]") && l.Contains("Audio 2D")).Last());

            AmbientAudioSystem ambient = AmbientAudioSystem.Instance;
            HexCell house = KeepAndHouse(ambient.GetCurrentCenterCell).house;
            Play("wait 1");
            Assert.Contains(house, ambient.CurrentCells);
            // Each building type in the sampled cells loops one sound amid its cells (the keep stands on several), on the
            // ambient (SFX) channel.
            AudioSource[] playing = Object.FindObjectsOfType<AudioSource>().Where(s => s.isPlaying).ToArray();
            foreach (BuildingType type in new[] { BuildingType.Keep, BuildingType.House })
            {
                AudioSource source = Assert.Single(playing, s => s.clip == BuildingOf(type).ambientClip);
                Assert.True(source.loop);
                HexCell[] cells = ambient.CurrentCells.Where(c => c != null && c.BuildingType == type).ToArray();
                Assert.Equal(cells.Aggregate(Vector3.zero, (sum, c) => sum + c.WorldPosition) / cells.Length, source.transform.position);
                Assert.Equal("SFX", source.outputAudioMixerGroup.name);
            }

            // Far out only the far layer's loop is left; the building loops have faded out and are gone.
            string far = Play("scroll -1000", "wait 3", "screen");
            Assert.Equal(new[] { "[playing] AudioSystem/Audio 2D Ambient AmbientFar" }, far.Split('\n').Where(l => l.StartsWith("[playing]")).ToArray());
            Assert.DoesNotContain(Object.FindObjectsOfType<AudioSource>(), s => s.clip == BuildingOf(BuildingType.House).ambientClip);
        }

        [Fact]
        public void ABuildGrowsItsRingOverTheRangeThenTheRingGoes()
        {
            StartNewGame();
            HexCell centre = Game.hexGrid.cells[Game.hexGrid.cells.Length / 2];
            HexCell keep = Near(centre).First(c => Game.CheckBuildable(BuildingOf(BuildingType.Keep), c) && c.CurrentFeatureType == HexCellFeature.None);
            Play("key Deselect", "click Canvas/GameMenu/BuildingsPanel/Content/Cards/Keep", $"point {keep.Coordinates.X} {keep.Coordinates.Z}");
            int range = BuildingOf(BuildingType.Keep).range;
            StandIn.PerformAction("Build");
            StandIn.Frames(3);
            PointsAndReachAnimation ring = Object.FindObjectOfType<PointsAndReachAnimation>();
            Assert.NotNull(ring);
            Assert.Equal(keep.Position, ring.transform.position);
            // It grows to cover the range: 1 + 2 * range across, in (range + 1) steps of 0.2 s.
            StandIn.Run((range + 1) * 0.2f);
            Assert.Equal(1 + 2 * range, ring.transform.localScale.x, 2);
            StandIn.Run(1f);
            Assert.True(ring == null);
        }

        [Fact]
        public void APoolRefillsThroughTheBatcherOnlyWhenEmptyAndKeepsAtMostItsMaximum()
        {
            StartNewGame();
            GameObject prefab = StandIn.NewPrefab("Pooled");
            int Idle(GameObject p) => ((IList)Field(ObjectPool.GetPool(p), "pool")).Count;

            // An unknown prefab gets a pool of one on its first spawn; taking it leaves the pool empty until the batcher
            // refills it, two physics steps later.
            GameObject first = ObjectPool.Spawn(prefab);
            Assert.True(first.activeSelf);
            Assert.Equal(0, Idle(prefab));
            StandIn.Frames(1);
            Assert.Equal(0, Idle(prefab));
            Play("frames 10");
            Assert.Equal(1, Idle(prefab));
            GameObject refilled = (GameObject)((IList)Field(ObjectPool.GetPool(prefab), "pool"))[0];
            Assert.Same(refilled, ObjectPool.Spawn(prefab));

            // A refill queued while an object comes back adds nothing: the pool is not empty when it runs.
            ObjectPool.Despawn(prefab, first);
            Play("frames 10");
            Assert.Equal(1, Idle(prefab));
            Assert.False(first.activeSelf);

            // At its maximum (one) a returned object is destroyed instead; by name it goes to the pool of that prefab.
            ObjectPool.DespawnByName("Pooled", refilled);
            Play("frames 10");
            Assert.True(refilled == null);
            Assert.Equal(1, Idle(prefab));

            // A pool without refill stays empty; an unknown name or prefab is destroyed.
            ObjectPool.GetPool(prefab).refill = false;
            ObjectPool.Spawn(prefab);
            Play("frames 10");
            Assert.Equal(0, Idle(prefab));
            var stray = new GameObject("Stray");
            ObjectPool.DespawnByName("Stray", stray);
            Play("frames 1");
            Assert.True(stray == null);
        }

        static Mesh Square() => new Mesh { vertices = new[] { new Vector3(-1, 0, -1), new Vector3(-1, 0, 1), new Vector3(1, 0, 1), new Vector3(1, 0, -1) }, triangles = new[] { 0, 1, 2, 0, 2, 3 } };

        static GameObject Part(string name, Transform parent, Vector3 position, float yaw, float scale, params Material[] materials)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = position;
            go.transform.localRotation = Quaternion.Euler(0, yaw, 0);
            go.transform.localScale = Vector3.one * scale;
            go.AddComponent<MeshFilter>().sharedMesh = Square();
            go.AddComponent<MeshRenderer>().sharedMaterials = materials;
            return go;
        }

        [Fact]
        public void CorrectedCombinerMergesRootAndChildrenIntoTheRootsSpace()
        {
            var root = new GameObject("Root");
            root.SetActive(false);
            root.transform.position = new Vector3(10, 2, -5);
            root.AddComponent<MeshFilter>().sharedMesh = Square();
            root.AddComponent<MeshRenderer>();
            MeshCollider collider = root.AddComponent<MeshCollider>();
            GameObject a = Part("A", root.transform, new Vector3(3, 0, 0), 90, 2);
            GameObject b = Part("B", a.transform, new Vector3(0, 1, 1), 45, 1);
            root.AddComponent<CombineMesh_Corrected>();
            // Where each vertex stands relative to the root before the merge.
            List<Vector3> expected = new[] { root, a, b }
                .SelectMany(go => go.GetComponent<MeshFilter>().sharedMesh.vertices.Select(v => root.transform.InverseTransformPoint(go.transform.TransformPoint(v)))).ToList();

            root.SetActive(true);
            StandIn.Frames(1);

            Mesh combined = root.GetComponent<MeshFilter>().sharedMesh;
            Assert.Equal(12, combined.vertices.Length);
            Assert.All(combined.vertices.Zip(expected), p => Assert.True((p.First - p.Second).magnitude < 1e-4f, $"{p.First} != {p.Second}"));
            Assert.Same(combined, collider.sharedMesh);
            // The parts are hidden and left where they were; the root shows the merged mesh.
            Assert.True(root.activeSelf);
            Assert.False(a.activeSelf);
            Assert.False(b.activeSelf);
            Assert.Equal(new Vector3(10, 2, -5), root.transform.position);
            Assert.Equal(new Vector3(13, 2, -5), a.transform.position);
        }

        [Fact]
        public void ImprovedCombinerMakesASubmeshPerChildMaterialInWorldSpace()
        {
            var root = new GameObject("Root");
            root.SetActive(false);
            root.AddComponent<MeshFilter>().sharedMesh = Square();
            root.AddComponent<MeshRenderer>();
            Material stone = new Material(new Shader("Blank")) { name = "Stone" }, wood = new Material(new Shader("Blank")) { name = "Wood" };
            GameObject a = Part("A", root.transform, new Vector3(4, 0, 0), 0, 1, stone);
            GameObject b = Part("B", root.transform, new Vector3(0, 0, 4), 90, 3, wood);
            // A two-part mesh drawn with two materials: one entry per material, each with all its vertices.
            Mesh twoParts = new Mesh();
            twoParts.CombineMeshes(new[] { new CombineInstance { mesh = Square(), transform = Matrix4x4.identity }, new CombineInstance { mesh = Square(), transform = Matrix4x4.identity } }, false);
            GameObject c = Part("C", root.transform, new Vector3(-4, 0, 0), 0, 1, wood, stone);
            c.GetComponent<MeshFilter>().sharedMesh = twoParts;
            root.AddComponent<ExampleCombinerImproved>();
            List<Vector3> expected = new[] { a, b, c, c }
                .SelectMany(go => go.GetComponent<MeshFilter>().sharedMesh.vertices.Select(v => go.transform.TransformPoint(v))).ToList();

            root.SetActive(true);
            StandIn.Frames(1);

            Mesh combined = root.GetComponent<MeshFilter>().sharedMesh;
            // The root's own mesh is left out; the children's vertices stay in world space.
            Assert.Equal(4 + 4 + 8 + 8, combined.vertices.Length);
            Assert.All(combined.vertices.Zip(expected), p => Assert.True((p.First - p.Second).magnitude < 1e-4f, $"{p.First} != {p.Second}"));
            Assert.Equal(4, combined.subMeshCount);
            Assert.Equal(new[] { "Stone", "Wood", "Wood", "Stone" }, root.GetComponent<MeshRenderer>().sharedMaterials.Select(m => m.name.Replace(" (Instance)", "")).ToArray());
            Assert.False(a.activeSelf || b.activeSelf || c.activeSelf);
            Assert.True(root.activeSelf);
        }

        [Fact]
        public void AWorkingWindmillsAnimatorLoopsItsSoundAndShowsItsEffectsWithTheCreakHeardOnlyInView()
        {
            StartNewGame();
            Play("console buildings add Windmill 1", "console exit", "scroll 1000", "wait 2");
            // A sampled cell (heard) that is on the screen (so the pointer can reach it).
            HexCell cell = AmbientAudioSystem.Instance.CurrentCells.First(c => c != null && Game.CheckBuildable(BuildingOf(BuildingType.Windmill), c)
                && c.CurrentFeatureType == HexCellFeature.None && new Rect(0, 0, Screen.width, Screen.height).Contains(Camera.main.WorldToScreenPoint(c.transform.position)));
            Build("Windmill", cell);
            string screen = Play("wait 1", "screen");
            // The game's "isWorking" bool took the animator to Working: its sound loops on the mill, its dust plays, its
            // clip's events showed the flour and started the creak on the ambient channel.
            Transform mill = cell.builtObject.transform;
            Assert.Contains($"[playing] {Host.Program.PathOf(mill)}/Work WindmillWork", screen);
            Assert.Contains("[playing] AudioSystem/Audio 3D Ambient (WindmillCreak) WindmillCreak", screen);
            Assert.True(mill.Find("Dust").GetComponent<ParticleSystem>().isPlaying);
            Assert.True(mill.Find("Flour").gameObject.activeInHierarchy);

            // Out of view the managed creak fades out; the state's own loop goes on.
            string far = Play("scroll -1000", "wait 3", "screen");
            Assert.DoesNotContain("WindmillCreak", far);
            Assert.Contains("/Work WindmillWork", far);
            // Back in view, the clip's next loop starts the creak again.
            Assert.Contains("WindmillCreak", Play("scroll 1000", "wait 5", "screen"));
        }

        [Fact]
        public void NotificationsFadeOutBeforeTheyHideTheLogFadesBackBeforeItClosesAndADeckCardFlipsIn()
        {
            static CanvasGroup Group(TerraScape.UI.Panel panel) => ((RectTransform)Field(panel, "content")).GetComponent<CanvasGroup>();
            Host.Program.Start();
            Play("click Canvas/DisclaimerPanel/Content/AcceptButton", "click Canvas/MainMenu/NewGameButton", TypeSeed, "click Canvas/NewGamePanel/Content/StartButton");
            // The Timber notification, its lifetime over, fades while it stays open; the fade's end hides it.
            TerraScape.UI.UnlockDeckAndBuildingNotification unlock = null;
            for (int i = 0; i < 900 && (unlock == null || !unlock.isActive || Group(unlock).alpha == 1f); i++)
            {
                Play("frames 1");
                unlock = Object.FindObjectOfType<TerraScape.UI.UnlockDeckAndBuildingNotification>(true);
            }
            Assert.True(unlock.isNotificationActive && Group(unlock).alpha > 0f && Group(unlock).alpha < 1f);
            Play("frames 30");
            Assert.False(unlock.isActive || unlock.isNotificationActive);
            Assert.Equal(0f, Group(unlock).alpha);

            // The log fades in as it opens; closing plays that backwards, and the log hides once it is done.
            var log = Object.FindObjectOfType<TerraScape.UI.NotificationHistoryPanel>();
            Play("key Log");
            Assert.True(log.isActive && Group(log).alpha == 1f);
            StandIn.PerformAction("Log");
            Play("frames 10");
            Assert.True(log.isActive && log.isAnimatingDeactivation && Group(log).alpha > 0f && Group(log).alpha < 1f);
            Play("frames 20");
            Assert.False(log.isActive || log.isAnimatingDeactivation);
            Assert.Equal(0f, Group(log).alpha);

            // With points for a deck, the offered card flips in: edge-on it takes its deck's picture, its name shows once it is back.
            Play("console points add 15", "console exit", "wait 1");
            Assert.Null(StandIn.Click(((Component)Field(Object.FindObjectOfType<TerraScape.UI.DeckButtonPanel>(), "button")).gameObject));
            Play("frames 8");
            TerraScape.UI.DeckButton card = Object.FindObjectOfType<TerraScape.UI.DeckButton>();
            GameObject name = ((Component)Field(card, "deckNameContainer")).gameObject;
            Assert.InRange(card.transform.localScale.x, 0.01f, 0.99f);
            Assert.False(name.activeSelf);
            Play("wait 1");
            var deck = Configurations._configs.decks.GetDeckByType((DeckType)Field(card, "type"));
            Assert.Equal(Vector3.one, card.transform.localScale);
            Assert.Same(deck.image != null ? deck.image : Configurations._configs.decks.defaultImage, ((UnityEngine.UI.Image)Field(card, "deckPreview")).sprite);
            Assert.True(name.activeSelf);
        }
    }
}
