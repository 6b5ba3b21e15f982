/*
 * Checks single view rules by calling controllers directly inside scenes that the Viewer helpers
 * load. The rules covered are the HUD's territory shares and per-player counts, the rebuilding of
 * a cell's objects layer by layer, a delayed start for one map style, team health checks, the
 * result page, dark wall shapes and heartbeat reconnection. All tests share the World fixture, so
 * each one sets up its own scene. Stepping the engine is what lets queued messages, timers and
 * delayed deactivations take effect.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.Viewer;

namespace Tests
{
    [Collection("World")]
    public class ViewerRuleTests
    {
        /// <summary>
        /// Builds a grass cell held by team colour o and by player owner.
        /// </summary>
        static Cell Owned(OwnershipStatus o, int owner) => new Cell { terrain = TerrainType.TerrainGrass, ownership = o, owner_id = owner };

        [Fact]
        public void TerritoryShare_IsRoundedToOneDecimal_AndSlotsGoToTheLowerIdFirst()
        {
            var first = SampleInit();
            // Reversing the players shows that the HUD slots follow player id rather than input
            // order.
            first.players = first.players.Reverse().ToArray();
            Load(first);
            var hud = Object.FindFirstObjectByType<LevelPanelController>();
            var state = new RegularUnity { players = first.players, map = new UnityRegularMap { grid = new[] { new[] {
                Owned(OwnershipStatus.OwnershipBlue, 3), Owned(OwnershipStatus.OwnershipRed, 1), Owned(OwnershipStatus.OwnershipRed, 1),
                Owned(OwnershipStatus.OwnershipRed, 2), Owned(OwnershipStatus.OwnershipRed, 9) } } } };
            hud.UpdateUI(state);
            // One of five cells is 20% and four of five is 80%, and whole numbers show no decimal.
            // P1 shows player 1's two cells and P2 shows player 2's one cell, while owner 9's cell
            // only counts towards red's share.
            Assert.Equal(("20%", "80%"), (World.Text("Canvas/BlueShare"), World.Text("Canvas/RedShare")));
            Assert.Equal(("2", "1"), (World.Text("Canvas/RedTeam/P1/TotalOwnPoint"), World.Text("Canvas/RedTeam/P2/TotalOwnPoint")));
            state.map.grid[0] = state.map.grid[0].Take(4).ToArray();
            hud.UpdateUI(state);
            Assert.Equal(("25%", "75%"), (World.Text("Canvas/BlueShare"), World.Text("Canvas/RedShare")));
            state.map.grid[0] = state.map.grid[0].Take(3).ToArray();
            hud.UpdateUI(state);
            // One of three is 33.33…, which is rounded to one decimal as 33.3, and red's 66.66…
            // becomes 66.7.
            Assert.Equal(("33.3%", "66.7%"), (World.Text("Canvas/BlueShare"), World.Text("Canvas/RedShare")));
            state.map.grid = new[] { new Cell[0] };
            hud.UpdateUI(state);
            // With no cells at all, the shares fall back to an even split instead of dividing by
            // zero.
            Assert.Equal(("50%", "50%"), (World.Text("Canvas/BlueShare"), World.Text("Canvas/RedShare")));
        }

        [Fact]
        public void CellObjects_AreRebuiltOnlyForTheLayersThatChanged()
        {
            Load(SampleInit());
            var cell = new CellGOs { Pos = new Vector2Int(9, 8) };
            cell.UpdateGOs(new Cell { terrain = TerrainType.TerrainGrass });
            var floor = Assert.IsType<Floor1>(cell.TerrainGO);
            // A cell at Pos (x, y) sits at local position (x, 0, y).
            Assert.Equal(new Vector3(9, 0, 8), floor.transform.localPosition);
            cell.UpdateGOs(new Cell { terrain = TerrainType.TerrainGrass, ownership = OwnershipStatus.OwnershipBlue });
            // Only the ownership changed, so the same floor object stays and just takes the new
            // status.
            Assert.Same(floor, cell.TerrainGO);
            Assert.Equal(OwnershipStatus.OwnershipBlue, floor.OwnershipStatus);

            // The terrain change replaces the floor with the prefab for wall shape 1 and carries
            // the ownership over. The item and the bomb are built from their own fields.
            cell.UpdateGOs(new Cell { terrain = TerrainType.TerrainWall, shape = 1, ownership = OwnershipStatus.OwnershipBlue, item = ItemType.ItemCandyShield, has_bomb = true });
            Assert.Equal("baichui(Clone)", cell.TerrainGO.name);
            Assert.Equal(OwnershipStatus.OwnershipBlue, cell.TerrainGO.OwnershipStatus);
            Assert.Equal("heartprop(Clone)", cell.ItemGO.name);
            var bomb = cell.BombGO;
            Assert.True(bomb.gameObject.activeSelf);
            Engine.StepSeconds(0.6f);
            // The replaced floor is not removed at once, but it is inactive 0.6 seconds later.
            Assert.False(floor.gameObject.activeSelf);

            var item = cell.ItemGO;
            // Clearing has_bomb hides the bomb, while the unchanged item keeps its object.
            cell.UpdateGOs(new Cell { terrain = TerrainType.TerrainWall, shape = 1, ownership = OwnershipStatus.OwnershipBlue, item = ItemType.ItemCandyShield });
            Assert.False(bomb.gameObject.activeSelf);
            Assert.Same(item, cell.ItemGO);
            cell.UpdateGOs(new Cell { terrain = TerrainType.TerrainWall, shape = 1 });
            // Removing the item clears the reference, deactivates the old object and shows a
            // pickup effect at the cell's position.
            Assert.Null(cell.ItemGO);
            Assert.False(item.gameObject.activeSelf);
            Assert.Contains(Engine.Roots, r => r.name == "pickup(Clone)" && r.activeSelf && r.transform.localPosition == new Vector3(9, 0, 8));
        }

        [Fact]
        public void StyleOverride_LoadsThatScene_AndAPathDelaysTheStartUntilItEnds()
        {
            StartMatch(MapStyle.Huanghun);
            // The start request must not go out as soon as a match with this style starts, but it
            // must arrive within five seconds.
            Assert.False(Received("pleasestartgame"));
            Assert.True(Until(() => Received("pleasestartgame"), 5));
        }

        [Fact]
        public void HealthCheck_AsksBlueFirst_AndOnlyAHealthyPairStarts()
        {
            Home();
            var home = Object.FindFirstObjectByType<HomePageController>();
            int started = 0;
            // The pair that includes team 3 fails and leaves the callback unrun, while the pair 1
            // and 2 runs it once.
            home.CheckTeamHealth(1, 3, () => started++);
            Assert.True(Until(() => World.Toasts().Contains("蓝方队伍未连接")));
            home.CheckTeamHealth(1, 2, () => started++);
            Assert.True(Until(() => started == 1));
            // With the server unreachable, the first check fails. Half a second later neither of
            // the two toasts asserted below has appeared and the count is unchanged, so a failed
            // first check ends the sequence.
            Game.requestGather.SetBaseUrl($"http://127.0.0.1:{World.FreePort()}");
            home.CheckTeamHealth(1, 2, () => started++);
            Assert.True(Until(() => World.Toasts().Contains("请检查蓝方队伍连接状态")));
            Engine.StepSeconds(0.5f);
            Assert.DoesNotContain("请检查红方队伍连接状态", World.Toasts());
            Assert.DoesNotContain("红方队伍未连接", World.Toasts());
            Assert.Equal(1, started);
        }

        [Fact]
        public void Result_CardsFollowTheWinnersColour_AndEqualGridCountsShowKillsAndProps()
        {
            Load(SampleInit());
            var page = Object.Instantiate(Resources.Load<GameObject>("UI/ResultPage")).GetComponent<ResultPageController>();
            TeamResultInfo Team(Team t, int grids, string style) => new TeamResultInfo { teamtype = t, occupycount = grids, style = style, teamname = t.ToString() };
            page.InitData(new GameResult { winner = Team(global::Team.TeamRed, 3, "redcandy"), loser = Team(global::Team.TeamBlue, 1, "bluecandy") });
            // Three of four grids is 75% and one of four is 25%. Each card follows its team's
            // colour, not the order of winner and loser.
            Assert.Equal(("75%", "25%"), (page.RedTeamResult.RateText.text, page.BlueTeamResult.RateText.text));
            Assert.True(page.RedTeamResult.WinIcon.gameObject.activeSelf);
            Assert.False(page.BlueTeamResult.WinIcon.gameObject.activeSelf);
            Assert.Equal("lose", page.BlueTeamResult.StateImage.sprite.name);
            Assert.True(page.GridCount.activeSelf);
            // The loser's result model gets the CryParticle effect attached under its head bone.
            var cry = Engine.Roots.Where(r => r.name == "bluecandyResultUI(Clone)").SelectMany(r => r.GetComponentsInChildren<Transform>())
                .Single(t => t.name == "CryParticle(Clone)");
            Assert.Equal("Bip002 Head", cry.parent.name);

            // Zero of zero grids splits 50/50, and with equal grid counts the grid row is hidden
            // in favour of the kill and prop rows.
            page.InitData(new GameResult { winner = Team(global::Team.TeamBlue, 0, "bluecandy"), loser = Team(global::Team.TeamRed, 0, "redcandy") });
            Assert.Equal(("50%", "50%"), (page.BlueTeamResult.RateText.text, page.RedTeamResult.RateText.text));
            Assert.False(page.GridCount.activeSelf);
            Assert.True(page.KillCount.activeSelf && page.PropCount.activeSelf);
        }

        [Fact]
        public void DarkWalls_TakeTheirShapeFromTheirNeighbours()
        {
            var first = SampleInit(MapStyle.Dark);
            Cell C(TerrainType t) => new Cell { terrain = t };
            const TerrainType W = TerrainType.TerrainWall, G = TerrainType.TerrainGrass;
            // The first index is y and the second is x, so walls stand at (0,0), (1,0) and (0,1).
            // Each wall's active shape depends on which of its neighbours are walls.
            first.map.grid = new[] { new[] { C(W), C(W), C(G) }, new[] { C(W), C(G), C(G) }, new[] { C(G), C(G), C(G) } };
            Load(first);
            Engine.Step(1);
            // Returns the index of the first active shape object of the dark wall at (x, y) under
            // Map.
            int Shape(int x, int y) => GameObject.Find("Map").GetComponentsInChildren<WallDark>().Single(w => w.Pos == new Vector2Int(x, y)).wallShapes.FindIndex(s => s.activeSelf);
            Assert.Equal((7, 1, 2), (Shape(0, 0), Shape(1, 0), Shape(0, 1)));

            var grid = first.map.grid.Select(r => r.Select(c => C(c.terrain)).ToArray()).ToArray();
            grid[0][1] = C(G);
            // The grid is rebuilt from terrains only, with the wall at (1,0) turned to grass. The
            // shape at (0,0) goes from 7 to 4, while (0,1), whose neighbours kept their terrain,
            // stays at 2.
            Game.levelManager.UpdateMapCell(new UnityRegularMap { grid = grid });
            Assert.Equal((4, 2), (Shape(0, 0), Shape(0, 1)));

            var wall = GameObject.Find("Map").GetComponentsInChildren<WallDark>().Single(w => w.Pos == new Vector2Int(0, 1));
            // With every shape hidden, the break event must apply the shape again from the
            // neighbours after one step.
            wall.wallShapes.ForEach(s => s.SetActive(false));
            Game.levelManager.ShowGameEvent(RandomEventType.EventBreak);
            Engine.Step(1);
            Assert.Equal(2, Shape(0, 1));
        }

        [Fact]
        public void Heartbeat_SixSilentSecondsReconnect_AndADroppedSocketReconnects()
        {
            Home();
            var client = Game.networkClient;
            // Clearing both callbacks keeps the game's own connect and close handlers out of this
            // test.
            client.OnClientOpen = client.OnClientClose = null;
            client.Connet(World.QuietWs);
            Assert.True(Until(() => client.Open, 5));
            Game.heartBeatManager.StartHeartBeat();
            var socket = client.webSocket;
            Engine.StepSeconds(5);
            // A heartbeat at five seconds restarts the silence timer. 5.5 seconds after it the
            // socket is still the same; 6.1 seconds after it a new socket has replaced it.
            SingletonMonobehaviour<MessageCenter>.Instance.SendMessage(new UnityMessageBase { MessageName = UnityMessageGather.HeartBeat });
            Engine.StepSeconds(5.5f);
            Assert.Same(socket, client.webSocket);
            Engine.StepSeconds(0.6f);
            Assert.NotSame(socket, client.webSocket);
            Assert.True(Until(() => client.Open, 5));

            var match = JObject.Parse(System.IO.File.ReadAllText(World.SampleMatch));
            match["pingSeconds"] = 0;
            match["script"] = JArray.Parse("[{\"after\":0.1,\"close\":true}]");
            var (server, url) = World.Serve(World.WriteMatch("drop", match));
            try
            {
                // With the heartbeat stopped, the server's scripted close is left as the only
                // cause of a new socket.
                Game.heartBeatManager.StopHeartBeat();
                client.Connet(url + "/ws/game/v1");
                Assert.True(Until(() => client.Open, 5));
                socket = client.webSocket;
                client.SendMessage(new NetMessage { message = NetMessageGather.PleaseStartGameReq });
                Assert.True(Until(() => client.webSocket != socket && client.Open, 5));
            }
            finally
            {
                // The home scene is loaded again before the server stops, so later tests start
                // from it.
                Home();
                server.StopAsync().Wait();
            }
        }
    }
}
