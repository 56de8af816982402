using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using GameServer;
using PRIDALIN.DQ2;
using UnityEngine;
using UnityPlayer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DQ2.Tests
{
    /// <summary>
    /// Each test starts fresh: the server stand-in in-process on a free loopback port, then the
    /// game through its start on the Unity stand-in, driven with the host's commands.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        protected readonly Server server;
        protected readonly StringWriter output = new StringWriter();
        protected readonly CommandRunner runner;
        /// <summary>
        /// What the server answered, a line each ("function -> success/refused").
        /// </summary>
        protected readonly ConcurrentQueue<string> requests = new ConcurrentQueue<string>();
        private readonly string _saveFolder;

        protected GameTest()
        {
            EngineLoop.Reset();
            _saveFolder = Path.Combine(Path.GetTempPath(), "DQ2Tests", Guid.NewGuid().ToString("N"));
            EngineLoop.PersistentDataPath = _saveFolder;
            server = new Server();
            server.Log = requests.Enqueue;
            string url = "http://127.0.0.1:" + FreePort() + "/";
            server.Start(url);
            ServerManager.serverUrl = url;
            runner = new CommandRunner(output) { RealPauseMs = 0 };
            new GameObject("Game").AddComponent<Game>();
            runner.RunFrames(runner.FrameTime);
        }

        public void Dispose()
        {
            server.Stop();
            EngineLoop.Reset();
            if (Directory.Exists(_saveFolder))
            {
                Directory.Delete(_saveFolder, true);
            }
        }

        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        protected string Show(string nameOrPathTail = null)
        {
            return runner.Show(nameOrPathTail);
        }

        protected void Click(string nameOrPathTail, int n = 1)
        {
            Assert.NotNull(runner.Find(nameOrPathTail, n));
            runner.Click(nameOrPathTail, n);
        }

        /// <summary>
        /// A double click: two clicks well inside the double-click time.
        /// </summary>
        protected void DoubleClick(string nameOrPathTail)
        {
            Click(nameOrPathTail);
            Click(nameOrPathTail);
        }

        protected void Wait(float seconds)
        {
            runner.RunFrames(seconds);
        }

        /// <summary>
        /// Runs frames until the condition holds, e.g. a server reply has been handled; fails after
        /// some seconds of real time.
        /// </summary>
        protected void WaitUntil(Func<bool> condition, string what)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10), "timed out waiting for " + what);
                runner.RunFrames(runner.FrameTime);
                System.Threading.Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Whether an active object of that name or path tail is shown.
        /// </summary>
        protected bool IsShown(string nameOrPathTail)
        {
            return runner.Find(nameOrPathTail) != null;
        }

        protected string Text(string nameOrPathTail)
        {
            GameObject go = runner.Find(nameOrPathTail);
            Assert.True(go != null, nameOrPathTail + " is not shown");
            return go.GetComponent<UILabel>().text;
        }

        protected string Sprite(string nameOrPathTail)
        {
            GameObject go = runner.Find(nameOrPathTail);
            Assert.True(go != null, nameOrPathTail + " is not shown");
            return go.GetComponent<UISprite>().spriteName;
        }
    }
}
