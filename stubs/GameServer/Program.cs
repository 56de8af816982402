// Stand-in for the game's server: the console host. URL from args[0], else from Resources/ServerSettings.json.
using System;
using System.IO;
using System.Threading;
using PRIDALIN.DQ2;
using UnityEngine;

namespace GameServer;

static class Program
{
    static void Main(string[] args)
    {
        string url = args.Length > 0 ? args[0] : null;
        if (string.IsNullOrEmpty(url))
        {
            string path = Path.Combine(AppContext.BaseDirectory, "Resources", "ServerSettings.json");
            ServerSettings settings = JsonUtility.FromJson<ServerSettings>(File.ReadAllText(path));
            url = settings.address + ":" + settings.port + "/";
        }
        Server server = new Server { Log = Console.WriteLine };
        server.Start(url);
        Console.WriteLine("Game server listening on " + url);

        ManualResetEventSlim done = new ManualResetEventSlim();
        Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
        new Thread(() => { Console.ReadLine(); done.Set(); }) { IsBackground = true }.Start();
        done.Wait();
        server.Stop();
    }
}
