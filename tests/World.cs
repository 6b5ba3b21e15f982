using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// One world a test run, as one process is one Unity player: a temporary dataPath, the project's
    /// Resources, the host's scene builders and GameManager initialised once; Application.Quit at the
    /// end so the network threads stop.
    /// </summary>
    public sealed class World : IDisposable
    {
        public static readonly string Repo = FindRepo();
        public readonly string DataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

        public World()
        {
            Resources.Root = Path.Combine(Repo, "Assets", "Resources");
            Directory.CreateDirectory(Path.Combine(DataPath, "StreamingAssets", "Maps"));
            Application.dataPath = DataPath;
            GameHost.Scenes.Register(null);
            GameManager.Instance.Init();
        }

        public void Dispose()
        {
            Application.Quit();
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
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>The texts of the toasts shown now.</summary>
        public static string[] Toasts() => UnityEngine.Object.FindFirstObjectByType<ToastManager>() == null ? new string[0] :
            Engine.Roots.SelectMany(r => r.GetComponentsInChildren<Toast>()).Select(t => t.Text.text).ToArray();
    }

    [CollectionDefinition("World")]
    public class WorldCollection : ICollectionFixture<World> { }
}
