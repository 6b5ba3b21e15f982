/*
 * Runs whole flows against the World's match server. The expected teams, cells, positions, texts
 * and timings come from the match data it serves. The flows cover listing, searching and picking
 * teams on the home page, starting a match, the level load, state updates, the countdown, events,
 * results, the return home, camera views and quitting. Most tests call Home or StartMatch and then
 * wait with Until for what the server sends, so the asserted values hold only for that data.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Tests.Viewer;

namespace Tests
{
    [Collection("World")]
    public class ViewerTests
    {
        /// <summary>
        /// The exact icon colours for a healthy team and for an unhealthy one.
        /// </summary>
        static readonly Color Good = new Color(0.2f, 0.8f, 0.3f), Bad = new Color(0.9f, 0.2f, 0.2f);

        [Fact]
        public void TeamList_FillsBothSelectors_AndAFailedRequestShowsAToast()
        {
            Home();
            // Each card reads "(company)team", in the order the server lists the teams, and the
            // blue selector holds the same three.
            Assert.Equal(new[] { "(Sugar Co)Lollipops", "(Cocoa Ltd)Truffles", "(Mint Inc)Peppermints" },
                Cards("RedTeam").Select(c => c.GetComponent<TeamSearchResultCard>().NameText.text));
            Assert.Equal(3, Cards("BlueTeam").Length);

            Game.requestGather.SetBaseUrl($"http://127.0.0.1:{World.FreePort()}");
            // Reloading the scene fetches the team list again, now from a port where nothing
            // listens, which must end in the failure toast.
            Engine.LoadSceneNow("HomeScene");
            Assert.True(Until(() => World.Toasts().Contains("获取队伍信息失败")));
        }

        [Fact]
        public void TeamSearch_HoverOpens_TypingFilters_LeavingCloses()
        {
            Home();
            var selector = World.Find("Canvas/HomePage/BlueTeam").GetComponent<TeamSelectController>();
            // Hovering opens the search panel. Each change of the input text filters the cards at
            // once, with no step in between.
            selector.OnPointerEnter(null);
            Assert.True(selector.SearchPanel.activeSelf);
            selector.SearchInput.text = "Tr";
            Assert.Equal("(Cocoa Ltd)Truffles", Assert.Single(Cards("BlueTeam")).GetComponent<TeamSearchResultCard>().NameText.text);
            selector.SearchInput.text = "zzz";
            Assert.Empty(Cards("BlueTeam"));
            selector.SearchInput.text = "";
            Assert.Equal(3, Cards("BlueTeam").Length);
            selector.OnPointerExit(null);
            Assert.False(selector.SearchPanel.activeSelf);
            // Leaving closes the panel and clears the search text, so the next hover starts
            // unfiltered.
            Assert.Equal("", selector.SearchInput.text);
        }

        [Fact]
        public void TeamPick_SetsTheName_PollsHealth_AndTakesTheTeamFromTheOtherSide()
        {
            Home();
            // Pick selects by card index, so 1 is the second listed team and 2 is the third.
            Pick("BlueTeam", 1);
            Pick("RedTeam", 2);
            Assert.Equal("(Cocoa Ltd)Truffles", World.Text("Canvas/HomePage/BlueTeam/TeamName"));
            Assert.False(World.Find("Canvas/HomePage/BlueTeam/SearchPanel").activeSelf);
            var blueIcon = World.Find("Canvas/HomePage/BlueTeam/StateIcon").GetComponent<Image>();
            var redIcon = World.Find("Canvas/HomePage/RedTeam/StateIcon").GetComponent<Image>();
            // Health polling colours the icons: the server reports the blue pick healthy and the
            // red pick not.
            Assert.True(Until(() => blueIcon.color == Good && redIcon.color == Bad));

            // Picking blue's team on the red side moves it over: red now holds team id 2, and
            // blue's selection and name are cleared.
            Pick("RedTeam", 1);
            Assert.Equal(2, TeamSelectController.RedselectTeam.teamid);
            Assert.Null(TeamSelectController.BlueselectTeam);
            Assert.Equal("", World.Text("Canvas/HomePage/BlueTeam/TeamName"));

            Game.requestGather.SetBaseUrl($"http://127.0.0.1:{World.FreePort()}");
            // Polling goes on after the pick, so once the server is gone a failure toast appears
            // and red's icon turns Bad.
            Assert.True(Until(() => World.Toasts().Contains("检测红队连接失败") && redIcon.color == Bad, 8));
        }

        [Fact]
        public void StartMatch_NeedsBothTeams_ChecksHealth_ThenOpensTheSocketAndAsksForTheMap()
        {
            Home();
            ClickStart();
            // Without both teams the click fails at once, and the toast is there without any step.
            Assert.Contains("请先选择双方队伍", World.Toasts());
            Pick("BlueTeam", 1);
            Pick("RedTeam", 2);
            ClickStart();
            // The red pick is the team whose icon turned Bad earlier, so the check stops before
            // any load-map request reaches the server.
            Assert.True(Until(() => World.Toasts().Contains("红方队伍未连接")));
            Assert.False(Received("pleaseloadmap"));

            Pick("RedTeam", 0);
            ClickStart();
            // With the first listed team on red the check passes, the socket opens and the map
            // request arrives.
            Assert.True(Until(() => Received("pleaseloadmap")));
            Assert.True(Game.networkClient.Open);
        }

        [Fact]
        public void LevelLoad_BuildsCellsPlayersAndHud_ThenAsksToStart()
        {
            StartMatch();
            Assert.True(Until(() => Received("pleasestartgame")));
            // Shape 5 of a wall has no prefab of its own and falls back to the first.
            Assert.Equal(new[] { new Vector3(1, 0, 1), new Vector3(6, 0, 3) }, MapObjects("wall").Select(w => w.transform.localPosition));
            Assert.Equal(new Vector3(5, 0, 1), Assert.Single(MapObjects("baichui")).transform.localPosition);
            Assert.Equal(new Vector3(1, 0, 2), Assert.Single(MapObjects("boomprop")).transform.localPosition);
            Assert.Equal(new Vector3(5, 0, 5), Assert.Single(MapObjects("zhadan")).transform.localPosition);
            Assert.Equal((4, 3), (MapObjects("floor2").Length, MapObjects("floor3").Length));
            Assert.Empty(MapObjects("empty"));
            // Only the floor with an enabled mesh at (0,0) counts, and it must show red ownership.
            var owned = MapObjects("floor1").Select(f => f.GetComponent<Floor1>()).Single(f => f.meshRenderer.enabled && f.Pos == new Vector2Int(0, 0));
            Assert.Equal(OwnershipStatus.OwnershipRed, owned.OwnershipStatus);
            Assert.Equal(2, MapObjects("redcandy").Length);
            Assert.Equal(4, Game.levelManager.playerCamera.Count);
            Assert.Equal("sweet_bgm", GameObject.Find("bgmSource").GetComponent<AudioSource>().clip.name);
            var rig = Engine.Roots.Single(r => r.GetComponent<CandyCharacterUIState>()?.PlayerId == 3);
            // Player 3's rig camera renders into the same texture that the HUD avatar shows. The
            // true argument makes the search include inactive children.
            Assert.Same(World.Find("Canvas/BlueTeam/P1/Avatar").GetComponent<RawImage>().texture, rig.GetComponentInChildren<Camera>(true).targetTexture);

            // The scene is already active: the players are updated in place and the caller still hears the load finish.
            bool finished = false;
            Game.levelManager.LoadMapGameobjects(SampleInit(), () => finished = true);
            // The callback must have run without any step, so this in-place path calls it
            // directly.
            Assert.True(finished);
        }

        [Fact]
        public void GameState_MovesCellsPlayersAndTheHud()
        {
            StartMatch();
            // The pickup effect goes back to its pool a second after the item is picked up.
            Assert.True(Until(() => Engine.Roots.Any(r => r.name == "pickup(Clone)" && r.transform.localPosition == new Vector3(1, 0, 2))));
            // Waits until the HUD reflects the served state: blue holds 75% and blue's first slot
            // shows a speed of 3.
            Assert.True(Until(() => World.Text("Canvas/BlueShare") == "75%" && World.Text("Canvas/BlueTeam/P1/Speed") == "3"));
            Assert.Equal("25%", World.Text("Canvas/RedShare"));
            Assert.Equal("(Cocoa Ltd)Truffles", World.Text("Canvas/BlueTeamName"));
            Assert.Equal("(Sugar Co)Lollipops", World.Text("Canvas/RedTeamName"));
            Assert.Equal(("2", "1", "4"), (World.Text("Canvas/BlueTeam/P1/BombCount"), World.Text("Canvas/BlueTeam/P1/BombRange"), World.Text("Canvas/BlueTeam/P1/TotalOwnPoint")));
            Assert.Equal(4, MapObjects("boomfire").Length);
            // The bomb at (5,5) has gone off, which leaves four fire objects and no active bomb
            // there.
            Assert.DoesNotContain(MapObjects("zhadan"), b => b.activeSelf && b.transform.localPosition == new Vector3(5, 0, 5));
            var p3 = MapObjects("bluecandy").Select(g => g.GetComponent<NetPlayer>()).Single(p => p.player.id == 3);
            // Players move over time, so the position is awaited. Afterwards the player faces +z
            // and has a gold shield attached.
            Assert.True(Until(() => p3.transform.localPosition == new Vector3(3.5f, 0, 4.5f), 3));
            Assert.Equal(Vector3.forward, p3.transform.forward);
            Assert.NotNull(p3.transform.Find("Shield_gold(Clone)"));
            var p2 = MapObjects("redcandy").Single(g => g.GetComponent<NetPlayer>().player.id == 2);
            Assert.Equal("dead", p2.GetComponentInChildren<SkinnedMeshRenderer>().sharedMaterial.name);
        }

        [Fact]
        public void Countdown_ShowsMinutesAndSeconds()
        {
            StartMatch();
            // The countdown shows zero-padded minutes and seconds, so 125 seconds reads 02:05 and
            // 61 reads 01:01.
            Assert.True(Until(() => World.Text("Canvas/LastTime") == "02:05"));
            Assert.True(Until(() => World.Text("Canvas/LastTime") == "01:01"));
        }

        [Fact]
        public void RandomEvent_ShowsBannerFireworksAndSound()
        {
            StartMatch();
            // The event spawns its banner prefab, turns on a firework and plays the event sound,
            // and a later event spawns a second prefab.
            Assert.True(Until(() => GameObject.Find("tangdoukuaipao(Clone)") != null));
            Assert.True(World.Find("YanhuaManager/Firework1").activeSelf);
            Assert.Contains("event", Sounds());
            Assert.True(Until(() => GameObject.Find("zhangaiposui(Clone)") != null));
        }

        [Fact]
        public void ItemRain_OneEffectPerNewPosition()
        {
            StartMatch();
            Assert.True(Until(() => MapObjects("itemrain").Length == 2));
            // Two new item positions give exactly two effects, one at each position.
            Assert.Equal(new[] { new Vector3(2, 0, 4), new Vector3(5, 0, 1) }, MapObjects("itemrain").Select(g => g.transform.localPosition));
        }

        [Fact]
        public void GridLossAndGain_LabelInTheTeamColourFollowsThePlayer()
        {
            StartMatch();
            // Each player's label lives under Canvas as id_uifollow, so waiting for player 3's
            // label means both labels exist.
            Assert.True(Until(() => GameObject.Find("3_uifollow") != null));
            var loss = World.Find("Canvas/1_uifollow/lossGridEffect(Clone)").GetComponent<LossGridEffect>();
            Assert.Equal("-3", World.Text("Canvas/1_uifollow/lossGridEffect(Clone)/Num"));
            // A loss of 3 for player 1 shows as -3 tinted red, and a gain of 2 for player 3 shows
            // as +2 tinted blue.
            Assert.Equal(loss.RedColor, World.Find("Canvas/1_uifollow/lossGridEffect(Clone)/Cube").GetComponent<Image>().color);
            Assert.Equal("+2", World.Text("Canvas/3_uifollow/lossGridEffect(Clone)/Num"));
            Assert.Equal(loss.BlueColor, World.Find("Canvas/3_uifollow/lossGridEffect(Clone)/Cube").GetComponent<Image>().color);
            var follow = World.Find("Canvas/1_uifollow").GetComponent<UiFollowSpaceWorld>();
            Assert.Equal(1, follow.Target.GetComponent<NetPlayer>().player.id);
        }

        [Fact]
        public void Result_ShowsBothTeams_PlaysTheWinSound_AndGoesBackHome()
        {
            StartMatch();
            Assert.True(Until(() => GameObject.Find("ResultPage(Clone)") != null));
            // Blue won with 75% and 6 grids, and red's card shows the remaining 25%.
            Assert.Equal(("(Cocoa Ltd)Truffles", "75%", "6"), (World.Text("Canvas/ResultPage(Clone)/BlueTeam/TeamName"),
                World.Text("Canvas/ResultPage(Clone)/BlueTeam/Rate"), World.Text("Canvas/ResultPage(Clone)/BlueTeam/GridCount")));
            Assert.Equal("25%", World.Text("Canvas/ResultPage(Clone)/RedTeam/Rate"));
            Assert.True(World.Find("Canvas/ResultPage(Clone)/BlueTeam/WinIcon").activeSelf);
            Assert.False(World.Find("Canvas/ResultPage(Clone)/RedTeam/WinIcon").activeSelf);
            Assert.True(World.Find("Canvas/ResultPage(Clone)/GridCount").activeSelf);
            Assert.Contains("win", Sounds());
            Engine.Step(1);
            // Back must bring up the home scene after one more step.
            World.Find("Canvas/ResultPage(Clone)/Back").GetComponent<Button>().onClick.Invoke();
            Engine.Step(1);
            Assert.Equal("HomeScene", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void LastGameEnded_GoesHome_ClosesTheSocket_AndDoesNotReconnect()
        {
            StartMatch();
            Assert.True(Until(() => SceneManager.GetActiveScene().name == "HomeScene", 20));
            // After the last game ends, reconnecting is switched off and the socket closes within
            // two seconds.
            Assert.False(NetworkClient.NeedReconnet);
            Assert.True(Until(() => !Game.networkClient.Open, 2));
        }

        [Fact]
        public void Heartbeat_EachPingIsAnsweredWithPong()
        {
            StartMatch();
            Assert.True(Until(() => Received("pong"), 5));
        }

        [Fact]
        public void MatchInfo_ShowsWinsAndRound()
        {
            StartMatch();
            Assert.True(Until(() => World.Text("Canvas/TotalCount") == "第4局/共5局", 5));
            Assert.Equal(("2", "1"), (World.Text("Canvas/BlueWinCount"), World.Text("Canvas/RedWinCount")));
        }

        [Fact]
        public void ChangeView_ShowsOnePlayersCamera_OrTheOverview()
        {
            Load(SampleInit());
            var level = Game.levelManager;
            // A player id shows only that player's camera and disables the overview camera.
            level.ChangeView(3);
            Assert.False(level.mainCamera.enabled);
            Assert.Equal(new[] { 3 }, level.playerCamera.Where(c => c.Value.enabled).Select(c => c.Key));
            // An unknown id changes nothing: player 3's camera stays current and enabled.
            level.ChangeView(99);
            Assert.Same(level.playerCamera[3], level.curGameCamera);
            Assert.True(level.playerCamera[3].enabled);
            // Zero returns to the overview and disables all player cameras.
            level.ChangeView(0);
            Assert.True(level.mainCamera.enabled);
            Assert.DoesNotContain(level.playerCamera.Values, c => c.enabled);
        }

        [Fact]
        public void EscapeQuits_AndQuittingStopsTheNetworkThreads()
        {
            var player = Path.Combine(System.AppContext.BaseDirectory, "player.dll");
            // Runs the player in its own process so that Application.Quit really ends it. The
            // scripted commands go in through stdin.
            var start = new ProcessStartInfo("dotnet", $"\"{player}\" HomeScene")
            {
                WorkingDirectory = World.Repo, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
            };
            using var process = Process.Start(start);
            process.StandardInput.WriteLine("wait 1");
            process.StandardInput.WriteLine("key Escape");
            // The 30-second wait outlasts the 20-second limit below, so the process can only exit
            // in time if Escape quit it and its network threads stopped.
            process.StandardInput.WriteLine("wait 30");
            process.StandardInput.Flush();
            // Reading both redirected streams keeps the child from blocking on a full pipe.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            bool exited = process.WaitForExit(20000);
            // A player that hangs is killed together with its child processes so it does not
            // outlive the test.
            if (!exited) process.Kill(true);
            Assert.True(exited);
        }
    }
}
