/*
 * Test helpers that drive the GameManager singleton the way the host does. Home resets shared
 * static state: the socket, the heartbeat, both team selections, the map style and the match
 * server's Received queue. It then reloads the home page. StartMatch builds on Home to pick teams,
 * click start and wait for the level. SampleInit and Load build a level straight from sample init
 * data, without a server.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Tests
{
    /// <summary>Drives the viewer as the host does: scenes, clicks, hovers, frames.</summary>
    public static class Viewer
    {
        public static GameManager Game => GameManager.Instance;

        /// <summary>Back to a fresh home page with the teams loaded, and no socket or match under way.</summary>
        public static void Home()
        {
            Game.heartBeatManager.StopHeartBeat();
            NetworkClient.NeedReconnet = false;
            Game.networkClient.Close();
            TeamSelectController.RedselectTeam = TeamSelectController.BlueselectTeam = null;
            // MapStyle.Length serves as the unchosen style, which StartMatch turns into the Sweet
            // scene.
            Game.mapStyle = MapStyle.Length;
            Game.requestGather.SetBaseUrl(World.Url);
            // Emptying the queue means Received later reports only messages sent after this reset.
            while (MatchServer.Program.Received.TryDequeue(out _)) { }
            Engine.LoadSceneNow("HomeScene");
            // Three active blue cards mean the team list has loaded, with a 10-second limit.
            Engine.StepUntil(() => Cards("BlueTeam").Length == 3, 10);
        }

        /// <summary>
        /// Hidden cards are collected and then filtered out, so indexes count visible cards only.
        /// </summary>
        public static GameObject[] Cards(string side) => World.Find("Canvas/HomePage/" + side + "/SearchPanel/Results")
            .GetComponentsInChildren<TeamSearchResultCard>(true).Where(c => c.gameObject.activeSelf).Select(c => c.gameObject).ToArray();

        public static void Pick(string side, int card)
        {
            var selector = World.Find("Canvas/HomePage/" + side).GetComponent<TeamSelectController>();
            // A hover with no event data goes to the side panel before its card is toggled, as a
            // pointer would.
            selector.OnPointerEnter(null);
            Cards(side)[card].GetComponent<Toggle>().isOn = true;
        }

        public static bool Received(string name) => MatchServer.Program.Received.Contains(name);

        public static void ClickStart()
        {
            Engine.StepSeconds(1.1f);
            World.Find("Canvas/HomePage/StartGameButton").GetComponent<Button>().onClick.Invoke();
        }

        /// <summary>Picks Truffles (blue) and Lollipops (red), starts, and waits for the level to be built.</summary>
        public static void StartMatch(MapStyle style = MapStyle.Length)
        {
            Home();
            Game.mapStyle = style;
            // For example, MapStyle.Length waits for scene "Sweet", and any other style waits for
            // the scene of its own name.
            var scene = style == MapStyle.Length ? "Sweet" : style.ToString();
            Pick("BlueTeam", 1);
            Pick("RedTeam", 0);
            ClickStart();
            // The active scene alone isn't enough; the Map object must exist too.
            if (!Engine.StepUntil(() => SceneManager.GetActiveScene().name == scene && GameObject.Find("Map") != null, 15))
                throw new TimeoutException("level not built");
        }

        public static bool Until(Func<bool> condition, float seconds = 15) => Engine.StepUntil(condition, seconds);

        /// <summary>
        /// Spawned objects carry the "(Clone)" suffix, so MapObjects("Wall") matches "Wall(Clone)".
        /// This needs a Map object in the scene.
        /// </summary>
        public static GameObject[] MapObjects(string name) => GameObject.Find("Map").GetComponentsInChildren<Transform>()
            .Where(t => t.name == name + "(Clone)").Select(t => t.gameObject).ToArray();

        public static string[] Sounds() => Game.audioManager.GetComponentsInChildren<AudioSource>()
            .Where(s => s.isPlaying).Select(s => s.clip.name).ToArray();

        /// <summary>The sample match's init, with the players' team names and styles filled as the server does.</summary>
        public static FirstUnity SampleInit(MapStyle style = MapStyle.Sweet)
        {
            var init = (JObject)JObject.Parse(File.ReadAllText(World.SampleMatch))["init"];
            foreach (JObject p in init["players"])
            {
                // Any player not on "TeamRed" gets the blue name, company and style.
                bool red = (string)p["team"] == "TeamRed";
                p["TeamName"] = red ? "Lollipops" : "Truffles";
                p["companyName"] = red ? "Sugar Co" : "Cocoa Ltd";
                p["style"] = red ? "redcandy" : "bluecandy";
            }
            var first = init.ToObject<FirstUnity>();
            // The style argument replaces whatever map style the sample file holds.
            first.map.mapstyle = style;
            return first;
        }

        /// <summary>Builds a level from init data as the init message does, without a server.</summary>
        public static void Load(FirstUnity first)
        {
            Engine.LoadSceneNow("HomeScene");
            Game.levelManager.LoadMapGameobjects(first);
            Engine.Step(2);
        }
    }
}
