using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using LuaInterface;
using Xunit;

// The engine stand-in is one process-wide world: tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the client on the example's scene, as the example does, with a test's own main.lua, in a
/// copy of the example's assets that also configures expansion packs served on 127.0.0.1.
/// </summary>
public sealed class Client : IDisposable
{
    public static readonly string Assets;
    public static readonly GameServerStandIn Server = new GameServerStandIn();
    public static readonly Dictionary<string, byte[]> Served = new Dictionary<string, byte[]>();
    // Milliseconds the HTTP server waits between 1 KiB chunks.
    public static int ServeDelay;
    static readonly StringWriter s_out = new StringWriter();

    public readonly ExampleScene Scene;

    static Client()
    {
        Assets = Path.Combine(Path.GetTempPath(), "gameclient-tests-" + Guid.NewGuid().ToString("N"));
        foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "assets"), "*", SearchOption.AllDirectories))
        {
            string dest = Path.Combine(Assets, Path.GetRelativePath(Path.Combine(AppContext.BaseDirectory, "assets"), file));
            Directory.CreateDirectory(Path.GetDirectoryName(dest));
            File.Copy(file, dest);
        }
        Server.Start();
        Console.SetOut(TextWriter.Synchronized(s_out));

        // Three packs: a good one, one whose md5 is wrong and a large one for pausing.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        HttpListener http = new HttpListener();
        http.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
        http.Start();
        Served["/good.zip"] = Zip("data/pack.txt", "from the pack");
        Served["/bad.zip"] = Zip("data/bad.txt", "never installed");
        Served["/big.zip"] = new byte[512 * 1024];
        string config = "{ \"expansion_packs\": [ "
            + Pack("good", Md5(Served["/good.zip"]), port, "/good.zip") + ", "
            + Pack("bad", "0123456789abcdef0123456789abcdef", port, "/bad.zip") + ", "
            + Pack("big", Md5(Served["/big.zip"]), port, "/big.zip") + " ] }";
        File.WriteAllText(Path.Combine(Assets, "PlatformConfig.json"), config);
        new Thread(() => Serve(http)) { IsBackground = true }.Start();
    }

    public Client(string lua)
    {
        File.WriteAllText(Path.Combine(Assets, "lua", "main.lua"), lua);
        s_out.GetStringBuilder().Clear();
        Scene = ExampleScene.Build(Assets, "127.0.0.1", Server.Port);
    }

    /// <summary>
    /// What the client and its Lua printed since it was built.
    /// </summary>
    public string Output
    {
        get { lock (s_out) { return s_out.ToString(); } }
    }

    public void Run(int frames)
    {
        for (int i = 0; i < frames; ++i)
        {
            Scene.Step();
        }
    }

    /// <summary>
    /// A Lua expression's value as Lua's tostring gives it.
    /// </summary>
    public string Eval(string expr)
    {
        wLua.L.DoString("__result = tostring(" + expr + ")");
        IntPtr L = wLua.L.L;
        LuaDLL.lua_getglobal(L, "__result");
        string value = LuaDLL.lua_tostring(L, -1);
        LuaDLL.lua_pop(L, 1);
        return value;
    }

    public void Dispose()
    {
        Scene.Destroy();
    }

    static string Pack(string id, string md5, int port, string path)
    {
        return string.Format("{{ \"id\": \"{0}\", \"md5\": \"{1}\", \"url\": \"http://127.0.0.1:{2}{3}\" }}", id, md5, port, path);
    }

    static string Md5(byte[] data)
    {
        return Convert.ToHexString(MD5.HashData(data)).ToLowerInvariant();
    }

    static byte[] Zip(string name, string text)
    {
        MemoryStream ms = new MemoryStream();
        using (ZipArchive zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
        {
            using (StreamWriter w = new StreamWriter(zip.CreateEntry(name).Open()))
            {
                w.Write(text);
            }
        }
        return ms.ToArray();
    }

    static void Serve(HttpListener http)
    {
        while (true)
        {
            HttpListenerContext ctx = http.GetContext();
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    byte[] data;
                    if (!Served.TryGetValue(ctx.Request.Url.AbsolutePath, out data))
                    {
                        ctx.Response.StatusCode = 404;
                        ctx.Response.Close();
                        return;
                    }
                    ctx.Response.ContentLength64 = data.Length;
                    for (int i = 0; i < data.Length; i += 1024)
                    {
                        ctx.Response.OutputStream.Write(data, i, Math.Min(1024, data.Length - i));
                        if (ServeDelay > 0)
                        {
                            Thread.Sleep(ServeDelay);
                        }
                    }
                    ctx.Response.Close();
                }
                catch (Exception)
                {
                    // The client went away, as a paused download does.
                }
            });
        }
    }
}
