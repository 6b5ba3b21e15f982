/*
 * Provides the single fixture shared by all test classes in the World collection. xUnit creates it
 * before the first of them runs and disposes it after the last. The constructor works in a set
 * order: the Resources root and dataPath, then the two match servers, then the ipconfig.config
 * pointing at the main server, scene registration, GameManager.Init, and last the client's
 * connection to the quiet server. Dispose quits the application before it stops the servers and
 * deletes the directory.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// One world a test run, as one process is one Unity player: a temporary dataPath whose
    /// ipconfig.config points at the match server stand-in on a free port of 127.0.0.1, the project's
    /// Resources, the host's scene builders and GameManager initialised once; Application.Quit at the
    /// end so the network threads stop. A quiet server (no pings, no script) takes the client's
    /// socket between tests.
    /// </summary>
    public sealed class World : IDisposable
    {
        public static readonly string Repo = FindRepo();
        public static readonly string SampleMatch = Path.Combine(Repo, "stubs", "MatchServer", "match.json");
        /// <summary>
        /// A new GUID name on each run gives each run its own directory.
        /// </summary>
        public static string DataPath { get; } = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        public static string Url { get; private set; }
        public static string QuietWs { get; private set; }
        readonly WebApplication server, quiet;

        public World()
        {
            Resources.Root = Path.Combine(Repo, "Assets", "Resources");
            Directory.CreateDirectory(Path.Combine(DataPath, "StreamingAssets", "Maps"));
            Application.dataPath = DataPath;
            (server, Url) = Serve(SampleMatch);
            var match = JObject.Parse(File.ReadAllText(SampleMatch));
            match["pingSeconds"] = 0;
            match["script"] = new JArray();
            string quietUrl;
            (quiet, quietUrl) = Serve(WriteMatch("quiet", match));
            QuietWs = quietUrl + "/ws/game/v1";
            // Both addresses point at the main server, and the file is written before
            // GameManager.Init runs.
            File.WriteAllText(Path.Combine(DataPath, "StreamingAssets", "ipconfig.config"), new JObject { ["WSIP"] = Url, ["httpIP"] = Url }.ToString());
            GameHost.Scenes.Register(null);
            GameManager.Instance.Init();
            GameManager.Instance.networkClient.Connet(QuietWs);
            Engine.StepUntil(() => GameManager.Instance.networkClient.Open, 10);
        }

        public static (WebApplication, string) Serve(string matchFile)
        {
            int port = FreePort();
            // Starts the match server app for matchFile on a free port and waits until it has
            // started.
            var app = MatchServer.Program.Create(new[] { "--port", port.ToString(), "--match", matchFile });
            app.StartAsync().Wait();
            return (app, $"http://127.0.0.1:{port}");
        }

        public static string WriteMatch(string name, JObject match)
        {
            // Match files go into DataPath, so Dispose deletes them along with it.
            var file = Path.Combine(DataPath, name + ".json");
            File.WriteAllText(file, match.ToString());
            return file;
        }

        public void Dispose()
        {
            Application.Quit();
            server.StopAsync().Wait();
            quiet.StopAsync().Wait();
            // A directory that cannot be deleted is left behind rather than failing the run.
            try { Directory.Delete(DataPath, true); } catch (IOException) { }
        }

        static string FindRepo()
        {
            var d = new DirectoryInfo(AppContext.BaseDirectory);
            while (d != null && !File.Exists(Path.Combine(d.FullName, "Game.slnx"))) d = d.Parent;
            return d?.FullName ?? throw new InvalidOperationException("repository not found");
        }

        public static int FreePort()
        {
            // Port 0 lets the system pick an unused port. The listener is stopped at once so the
            // caller can bind that port itself.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>The texts of the toasts shown now.</summary>
        public static string[] Toasts() =>
            Engine.Roots.SelectMany(r => r.GetComponentsInChildren<Toast>()).Select(t => t.Text.text).ToArray();

        public static GameObject Find(string path) => GameHost.Host.Resolve(path);
        /// <summary>
        /// Text expects a TMP_Text component on the object at path.
        /// </summary>
        public static string Text(string path) => Find(path).GetComponent<TMPro.TMP_Text>().text;
    }

    /// <summary>
    /// Binds the collection name to World, so xUnit builds one World for all classes marked with
    /// that name and runs their tests one after another.
    /// </summary>
    [CollectionDefinition("World")]
    public class WorldCollection : ICollectionFixture<World> { }
}
