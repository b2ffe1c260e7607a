using System;
using System.IO;

/// <summary>
/// Starts the client on the example scene: dotnet run --project example [-- assetsFolder [frames]]
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        string assets = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "assets");
        int frames = args.Length > 1 ? int.Parse(args[1]) : 480;

        // The game-server stand-in, on this machine only.
        GameServerStandIn server = new GameServerStandIn();
        int port = server.Start();

        ExampleScene scene = ExampleScene.Build(Path.GetFullPath(assets), "127.0.0.1", port);
        for (int i = 0; i < frames; ++i)
        {
            scene.Step();
            if (scene.Frame % 30 == 0)
            {
                Console.WriteLine("[host] frame {0}: player at {1}, npc at {2}", scene.Frame, scene.Player.transform.position, scene.Npc.transform.position);
            }
        }
        scene.Destroy();

        // Lets the server print the last frames it received.
        System.Threading.Thread.Sleep(200);
        server.Stop();
        return 0;
    }
}
