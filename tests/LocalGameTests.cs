using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

namespace Tests
{
    [Collection("World")]
    public class LocalGameTests
    {
        /// <summary>
        /// Cells are indexed [row][column]: the row is y, the column x.
        /// </summary>
        const int G = (int)AreaType.ground, W = (int)AreaType.wall2, M = (int)AreaType.mist;

        /// <summary>5 rows of 7: a wall at (3,2), a box at (5,2), a void cell at (6,4); born points blue (1,2), red (6,2), blue (0,0), red (1,4).</summary>
        static void WriteMap(float totalTime = 30)
        {
            var cells = Enumerable.Range(0, 5).Select(i => Enumerable.Range(0, 7).Select(j => new MapCellData { AreaType = (AreaType)G }).ToArray()).ToArray();
            // Width 5 counts rows and Length 7 columns, so cells[2][3] is the wall at x 3, y 2.
            cells[2][3].AreaType = (AreaType)W;
            cells[2][5].AreaType = (AreaType)M;
            cells[4][6].AreaType = AreaType.void1;
            var map = new Map
            {
                MapName = "lg", MapStyle = MapStyle.Sweet, Width = 5, Length = 7, MapCells = cells, TotalTime = totalTime,
                BornPoints = new[] { (1, 2), (6, 2), (0, 0), (1, 4) }.Select(p => new Vector2_S(p.Item1, p.Item2)).ToList(),
            };
            File.WriteAllText(Path.Combine(World.DataPath, "StreamingAssets", "Maps", "lg.json"), JsonConvert.SerializeObject(map));
        }

        static LevelManager Start(float totalTime = 30, bool play = true)
        {
            // Closes the socket, and with it any match script an earlier viewer test started.
            Viewer.Home();
            WriteMap(totalTime);
            // The map file lg is registered as a scene name so the LocalGame scene can open it.
            GameHost.Scenes.Register("lg");
            Engine.LoadSceneNow("LocalGame");
            if (!play)
            {
                // Disabling Test leaves the level unbuilt, so a test can build it through the
                // context menus.
                Object.FindFirstObjectByType<Test>().enabled = false;
                return Object.FindFirstObjectByType<LevelManager>();
            }
            Engine.Step(1);
            return Object.FindFirstObjectByType<LevelManager>();
        }

        static Player[] Players() => GameObject.Find("Map").GetComponentsInChildren<Player>();
        static Player Character(string name) => Players().Single(p => p.name == name + "(Clone)");

        static void Hold(float seconds, params KeyCode[] keys)
        {
            foreach (var k in keys) Input.SetKey(k, true);
            Engine.StepSeconds(seconds);
            foreach (var k in keys) Input.SetKey(k, false);
            // One more frame after release so the released keys are seen.
            Engine.Step(1);
        }

        /// <summary>
        /// A null entry, such as a broken box, reads as unowned.
        /// </summary>
        static OwnershipStatus Owner(LevelManager level, int x, int y) => level.mapCellGOs[y][x]?.OwnershipStatus ?? OwnershipStatus.OwnershipNone;

        [Fact]
        public void LoadSavedMap_BuildsCellsWallsCharactersCamerasAndViewDropdown()
        {
            var level = Start();
            var map = GameObject.Find("Map");
            Assert.Equal(new Vector3(3, 0, 2), map.GetComponentsInChildren<Transform>().Single(t => t.name == "wall1(Clone)").localPosition);
            Assert.Equal(new Vector3(5, 0, 2), map.GetComponentsInChildren<Transform>().Single(t => t.name == "dangao1(Clone)").localPosition);
            // 35 cells minus the wall, the box and the void cell leave 32 floors.
            Assert.Equal(32, map.GetComponentsInChildren<Floor1>().Length);
            // The border has 28 walls.
            Assert.Equal(2 * 6 + 2 * 7 + 2, map.GetComponentsInChildren<Transform>().Count(t => t.name == "wall(Clone)"));
            // Pos is (x, y), the reverse of the [y][x] indexing.
            Assert.Equal(new Vector2Int(4, 1), level.mapCellGOs[1][4].Pos);
            Assert.Equal(new Vector3(1, 0, 2), Character("blue_guowang").transform.localPosition);
            Assert.Equal(new Vector3(6, 0, 2), Character("red_guowang").transform.localPosition);
            Assert.Equal(new Vector3(0, 0, 0), Character("blue_normal").transform.localPosition);
            Assert.Equal(new Vector3(1, 0, 4), Character("red_normal").transform.localPosition);
            Assert.Equal(new[] { TeamType.P1, TeamType.P1, TeamType.P2, TeamType.P2 }, Players().Select(p => p.teamType));
            Assert.Equal(4, level.playerCamera.Count);
            // Option 0 is the main camera, then one per player camera, so option n selects
            // playerCamera[n - 1].
            Assert.Equal(new[] { "Main", "P1", "P1", "P2", "P2" }, World.Find("Canvas/ViewDrop").GetComponent<TMPro.TMP_Dropdown>().options.Select(o => o.text));
        }

        [Fact]
        public void AfterTheStart_WASDMovesBlue_ArrowsMoveRed_InEightDirections()
        {
            Start();
            var blue = Character("blue_guowang");
            var red = Character("red_guowang");
            Hold(1, KeyCode.W);
            // Input is ignored during the opening countdown.
            Assert.Equal(new Vector3(1, 0, 2), blue.transform.localPosition);

            Engine.StepSeconds(3.2f);
            Hold(0.5f, KeyCode.W);
            // Half a second of W moves blue from z 2 to z 3, which is 2 units a second.
            Assert.Equal(3, blue.transform.localPosition.z, 1);
            Assert.Equal(new Vector3(6, 0, 2), red.transform.localPosition);

            Hold(0.5f, KeyCode.LeftArrow, KeyCode.DownArrow);
            // A diagonal splits that speed over both axes: 2 * 0.5 / √2 ≈ 0.71 each, facing 225°.
            var step = 2 * 0.5f / System.MathF.Sqrt(2);
            Assert.Equal(6 - step, red.transform.localPosition.x, 1);
            Assert.Equal(2 - step, red.transform.localPosition.z, 1);
            Assert.Equal(225, red.transform.localEulerAngles.y, 1);
            Assert.Equal(3, blue.transform.localPosition.z, 1);

            Input.SetKey(KeyCode.D, true);
            Engine.Step(2);
            Assert.True(blue.GetComponent<Animator>().GetBool("run1"));
            Assert.True(blue.GetComponent<MoveParticle>().Open);
            Input.SetKey(KeyCode.D, false);
            Engine.Step(2);
            Assert.True(blue.GetComponent<Animator>().GetBool("idle"));
        }

        [Fact]
        public void Bomb_BurstsAfterASecond_PaintsTheCells_StunsPlayers_AndGoes()
        {
            var level = Start();
            // Waits out the countdown; Space drops a bomb for each blue character.
            Engine.StepSeconds(4.1f);
            Hold(0.02f, KeyCode.Space);
            Engine.Step(2);
            Assert.Equal(2, GameObject.Find("Map").GetComponentsInChildren<Transform>().Count(t => t.name == "zhadan(Clone)"));
            Assert.Equal(OwnershipStatus.OwnershipNone, Owner(level, 1, 3));

            Engine.StepSeconds(1);
            // One second later the bombs burst; paint stops before the wall at (3,2), leaving
            // (4,2) unowned.
            Assert.Equal(OwnershipStatus.OwnershipBlue, Owner(level, 1, 3));
            Assert.Equal(OwnershipStatus.OwnershipBlue, Owner(level, 2, 2));
            Assert.Equal(OwnershipStatus.OwnershipNone, Owner(level, 4, 2));
            var red = Character("red_normal");
            Assert.False(red.MoveController.CanMove);
            // The stunned red character turns black and can't move; two seconds later it moves
            // again and is white.
            Assert.Equal(Color.black, red.GetComponentInChildren<SkinnedMeshRenderer>().material.color);
            Assert.Contains("boom", Viewer.Sounds());
            Engine.Step(2);
            Assert.DoesNotContain(GameObject.Find("Map").GetComponentsInChildren<Transform>(), t => t.name == "zhadan(Clone)");

            Engine.StepSeconds(2);
            Assert.True(red.MoveController.CanMove);
            Assert.Equal(Color.white, red.GetComponentInChildren<SkinnedMeshRenderer>().material.color);
        }

        [Fact]
        public void TheShareFollowsPaintedCells_AndTheResultComesWhenTimeRunsOut()
        {
            var level = Start(totalTime: 3);
            Engine.StepSeconds(4.1f);
            Hold(0.02f, KeyCode.Return);
            Engine.StepSeconds(1.1f);
            // Only red bombed, so red holds all painted cells.
            Assert.Equal(("0%", "100%"), (World.Text("Canvas/BlueShare"), World.Text("Canvas/RedShare")));
            Input.SetKey(KeyCode.W, true);
            Engine.StepSeconds(2);
            // With a three-second limit the result comes during the two seconds of held W, and
            // movement stays frozen after.
            Assert.Contains("红方胜利", World.Toasts());
            var blue = Character("blue_normal");
            var stoppedAt = blue.transform.localPosition;
            Assert.False(blue.MoveController.CanMove);
            Assert.Equal((false, true), (blue.GetComponent<Animator>().GetBool("run1"), blue.GetComponent<Animator>().GetBool("idle")));
            Hold(0.5f, KeyCode.W);
            Assert.Equal(stoppedAt, blue.transform.localPosition);
        }

        [Fact]
        public void ViewDropdown_SwitchesCameras()
        {
            var level = Start();
            World.Find("Canvas/ViewDrop").GetComponent<TMPro.TMP_Dropdown>().value = 3;
            Assert.Equal(new[] { false, false, true, false }, level.playerCamera.Select(c => c.enabled));
            Assert.False(level.mainCamera.enabled);
            World.Find("Canvas/ViewDrop").GetComponent<TMPro.TMP_Dropdown>().value = 0;
            Assert.True(level.mainCamera.enabled);
            Assert.DoesNotContain(level.playerCamera, c => c.enabled);
        }

        static void Menu(string name)
        {
            var test = Object.FindFirstObjectByType<Test>();
            // Single throws unless exactly one method has a ContextMenu with this name.
            test.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Single(m => m.GetCustomAttribute<ContextMenu>()?.menuItem == name).Invoke(test, null);
        }

        [Fact]
        public void ContextMenus_LoadWithoutStarting_AndWriteADefaultMap()
        {
            Start(play: false);
            // Building through the menu never runs the countdown, so W still moves nothing after
            // 4.5 s.
            Menu("CreateLevelEditor");
            Assert.Equal(4, Players().Length);
            Engine.StepSeconds(4.5f);
            Hold(0.5f, KeyCode.W);
            Assert.Equal(new Vector3(1, 0, 2), Character("blue_guowang").transform.localPosition);

            Menu("CreateMapJson");
            var map = JsonConvert.DeserializeObject<Map>(File.ReadAllText(Path.Combine(World.DataPath, "StreamingAssets", "SweetMap.json")));
            Assert.Equal((16, 28, MapStyle.Sweet, 16, 28), (map.Width, map.Length, map.MapStyle, map.MapCells.Length, map.MapCells[0].Length));
        }

        [Fact]
        public void Burst_StopsAtTheMapEdge_BeforeAWall_AndAfterABoxItBreaks_AndLeavesVoidCellsUnpainted()
        {
            Start(play: false);
            Menu("CreateLevelEditor");
            var level = Object.FindFirstObjectByType<LevelManager>();
            var box = level.mapCellGOs[2][5];
            // From (6,2) with range 3: up stays inside the map, the void cell at (6,4) stays
            // unpainted, and leftward the box at (5,2) is broken and the burst stops without
            // painting it.
            level.BurstBoom(new Boom { Owner = Character("red_guowang"), Pos = new Vector2Int(6, 2), Range = 3, PropData = new PropData() });
            var red = Enumerable.Range(0, 5).SelectMany(y => Enumerable.Range(0, 7).Select(x => (x, y)))
                .Where(p => Owner(level, p.x, p.y) == OwnershipStatus.OwnershipRed).ToList();
            Assert.Equal(new[] { (6, 0), (6, 1), (6, 2), (6, 3) }, red.OrderBy(p => p).ToArray());
            // The broken box's entry is cleared at once; its object goes within about 0.6 s.
            Assert.Null(level.mapCellGOs[2][5]);
            Engine.StepSeconds(0.6f);
            Assert.True(box == null);
            // The owner standing in its own burst is stunned too.
            Assert.False(Character("red_guowang").MoveController.CanMove);

            level.BurstBoom(new Boom { Owner = Character("blue_guowang"), Pos = new Vector2Int(4, 2), Range = 3, PropData = new PropData() });
            // With the box gone, blue's burst from (4,2) reaches and repaints (6,2), while
            // leftward it stops before the wall at (3,2).
            Assert.Equal(OwnershipStatus.OwnershipBlue, Owner(level, 6, 2));
            Assert.Equal(OwnershipStatus.OwnershipNone, Owner(level, 2, 2));
        }
    }
}
