/*
 * Runs Lua scripts through a Client that call GameLuaInterface's resource loader, then reads
 * results back as text through client.Eval or as C# objects through Obj. Each script starts with
 * Reset so settings and cache from an earlier test do not leak in. Asynchronous callbacks arrive
 * on later frames, so tests run a set number of frames or poll with RunUntil. Going by the
 * asserted results, a false third argument to LuaAsyncLoadResource keeps the asset cached, a true
 * fourth loads on the main thread instead of the file loader's thread, and a true fifth creates it
 * without waiting its turn.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using AssetUtility;
using LuaInterface;
using UnityEngine;
using Xunit;

public class ResourceTests
{
    // Line 1 of every test's main.lua: the loader settings back to their defaults, cache empty.
    const string Reset = "G = GameLuaInterface G.ClearResourceCache() G.SetResDelay(0) G.SetCreateImmidiateThreshold(10240) G.SetLoadTimeLimit(0.01)\n";

    static void Lua(string chunk)
    {
        // Runs in wLua.L, the state the client's script ran in, so globals such as G are already
        // there.
        wLua.L.DoString(chunk);
    }

    // The C# object a Lua expression gives.
    static object Obj(string expr)
    {
        Lua("__obj = " + expr);
        // Pushes the global, converts the stack top to its C# object and pops it again, leaving
        // the Lua stack as it was.
        LuaDLL.lua_getglobal(wLua.L.L, "__obj");
        object obj = Funcs.GetObj(wLua.L.L, -1);
        LuaDLL.lua_pop(wLua.L.L, 1);
        return obj;
    }

    // Runs frames until the Lua expression is true; the file loader works on its own thread.
    static void RunUntil(Client client, string expr)
    {
        Stopwatch watch = Stopwatch.StartNew();
        // Eval returns the value as text, so the loop waits for exactly "true" and gives up after
        // 20 seconds; the assertion after it reports a timeout.
        while (client.Eval(expr) != "true" && watch.ElapsedMilliseconds < 20000)
        {
            client.Run(1);
            Thread.Sleep(2);
        }
        Assert.Equal("true", client.Eval(expr));
    }

    [Fact]
    public void SyncLoadGivesTheAssetOfItsTypeAndNilForAMissingName()
    {
        using (Client client = new Client(Reset + @"
            tex = G.LuaSyncLoadResource('ui/icon.png')
            text = G.LuaSyncLoadResource('data/config')
            prefab = G.LuaSyncLoadResource('ui/panel.prefab')
            missing = G.LuaSyncLoadResource('data/missing.txt')
            ok, err = pcall(G.LuaSyncLoadResource, {})"))
        {
            client.Run(1);
            Assert.Equal("icon", Assert.IsType<Texture2D>(Obj("tex")).name);
            Assert.Equal("greeting=hello\n", Assert.IsType<TextAsset>(Obj("text")).text);
            Assert.Equal("panel", Assert.IsType<GameObject>(Obj("prefab")).name);
            // A missing name yields nil and a warning rather than an error.
            Assert.Equal("nil", client.Eval("missing"));
            Assert.Contains("[Warning] LuaSyncLoadResource failed to load: data/missing.txt", client.Output);
            // A non-string name raises a Lua error, which pcall turns into this message.
            Assert.Equal("LuaSyncLoadResource: first param must be string", client.Eval("err"));
        }
    }

    [Fact]
    public void AsyncLoadCallsBackOnALaterFrameAtOnceOnACacheHitAndWithNilForAMissingName()
    {
        using (Client client = new Client(Reset + @"
            got = {}
            local function keep(k) return function(a) got[k] = a end end
            G.LuaAsyncLoadResource('data/config.txt', keep('async'), true, false, false)
            G.LuaAsyncLoadResource('data/config.txt', keep('sync'), true, true, false)
            G.LuaAsyncLoadResource('ui/icon.png', keep('syncNow'), true, true, true)
            G.LuaAsyncLoadResource('ui/panel.prefab', keep('asyncNow'), true, false, true)
            G.LuaAsyncLoadResource('ui/none.png', function(a) got.missing = tostring(a) end)
            G.LuaSyncLoadResource('data/story.txt', false)
            G.LuaAsyncLoadResource('data/story.txt', keep('hit'), false)
            hitAtOnce = got.hit ~= nil
            ok, err = pcall(G.LuaAsyncLoadResource, 'data/story.txt', 5)"))
        {
            client.Run(1);
            // A cache hit calls back inside the call itself, before the script goes on.
            Assert.Equal("true", client.Eval("hitAtOnce"));
            // Main-thread loads are not finished within the frame that asked for them; they arrive
            // on the next one.
            Assert.Equal("nil nil", client.Eval("tostring(got.sync) .. ' ' .. tostring(got.syncNow)"));
            client.Run(1);
            Assert.IsType<TextAsset>(Obj("got.sync"));
            Assert.IsType<Texture2D>(Obj("got.syncNow"));
            RunUntil(client, "got.async ~= nil and got.asyncNow ~= nil and got.missing ~= nil");
            Assert.IsType<TextAsset>(Obj("got.async"));
            Assert.IsType<GameObject>(Obj("got.asyncNow"));
            Assert.Equal("nil", client.Eval("got.missing"));
            // Lua shortens a long source name from the left.
            Assert.Matches(@"\[Warning\] LuaAsyncLoadResource failed to load: ui/none.png, cb: \S*/lua/main\.lua:9\n", client.Output);
            Assert.Equal("LuaAsyncLoadResource: second param must be function", client.Eval("err"));
        }
    }

    [Fact]
    public void ResDelayPostponesTheCallbackAndACacheHitOnlyWhenAsked()
    {
        using (Client client = new Client(Reset + @"
            G.LuaSyncLoadResource('data/config.txt', false)
            G.SetResDelay(0.4)
            function delay() local d, c = G.GetResDelay() return string.format('%.3f ', d) .. tostring(c) end
            plain = delay()
            G.LuaAsyncLoadResource('data/config.txt', function(a) hit = a end, false)
            hitAtOnce = hit ~= nil
            G.LuaAsyncLoadResource('data/story.txt', function(a) late = a end, true, true)
            G.SetResDelay(0.4, true)
            onCache = delay()
            G.LuaAsyncLoadResource('data/config.txt', function(a) lateHit = a end, false)
            lateHitAtOnce = lateHit ~= nil"))
        {
            int lateFrame = 0, lateHitFrame = 0;
            for (int frame = 1; frame <= 20; ++frame)
            {
                client.Run(1);
                // Stores the first frame on which each callback has run, leaving it unchanged
                // after that.
                lateFrame = lateFrame == 0 && client.Eval("late ~= nil") == "true" ? frame : lateFrame;
                lateHitFrame = lateHitFrame == 0 && client.Eval("lateHit ~= nil") == "true" ? frame : lateHitFrame;
            }
            // Delay back to 0 so later Lua calls in this state are not postponed.
            Lua("G.SetResDelay(0)");
            // SetResDelay's second argument decides whether cache hits are delayed too, and
            // GetResDelay returns both settings.
            Assert.Equal("0.400 false", client.Eval("plain"));
            Assert.Equal("0.400 true", client.Eval("onCache"));
            Assert.Equal("true", client.Eval("hitAtOnce"));
            // Once cache hits are delayed, even a hit no longer calls back inside the call.
            Assert.Equal("false", client.Eval("lateHitAtOnce"));
            // The story arrives on frame 2, the cache hit on frame 1; then 0.2 to 0.4 s (6 to 12 frames).
            Assert.InRange(lateFrame - 2, 6, 12);
            Assert.InRange(lateHitFrame - 1, 6, 12);
            Assert.IsType<TextAsset>(Obj("late"));
        }
    }

    [Fact]
    public void FilesOverTheThresholdWaitForTheFrameTimeLimitAndTheLoaderPriorityChanges()
    {
        using (Client client = new Client(Reset + @"
            G.SetCreateImmidiateThreshold(100)
            G.SetLoadTimeLimit(0)
            order = ''
            function note(k) return function(a) order = order .. k .. ' ' end end
            G.LuaAsyncLoadResource('data/story.txt', note('big1'), true, true, false)
            G.LuaAsyncLoadResource('data/story.txt', note('big2'), true, true, false)
            G.LuaAsyncLoadResource('data/story.txt', note('bigNow'), true, true, true)
            G.LuaAsyncLoadResource('data/config.txt', note('small'), true, true, false)
            G.SetFileLoaderLowPriority(true)
            G.LuaAsyncLoadResource('data/config.txt', function(a) threaded = true end, true, false)"))
        {
            client.Run(2);
            // With a 100 byte threshold and no frame time limit, the story with the fifth argument
            // and the small config come first, and the other two stories are created one frame
            // apart.
            Assert.Equal("bigNow small big1 ", client.Eval("order"));
            client.Run(1);
            Assert.Equal("bigNow small big1 big2 ", client.Eval("order"));

            Lua("order = '' G.SetLoadTimeLimit(1) "
                + "G.LuaAsyncLoadResource('data/story.txt', note('big1'), true, true, false) "
                + "G.LuaAsyncLoadResource('data/story.txt', note('big2'), true, true, false)");
            client.Run(1);
            // A one second limit lets both stories be created in the same frame.
            Assert.Equal("big1 big2 ", client.Eval("order"));

            RunUntil(client, "threaded");
            // The loader thread sits in FileLoader's private static m_thread, read by reflection
            // once a threaded load has finished.
            Thread loader = (Thread)typeof(FileLoader).GetField("m_thread", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Assert.Equal(ThreadPriority.BelowNormal, loader.Priority);
            Lua("G.SetFileLoaderLowPriority(false)");
            Assert.Equal(ThreadPriority.Normal, loader.Priority);
            // Restores the defaults Reset sets, for any further calls in this state.
            Lua("G.SetCreateImmidiateThreshold(10240) G.SetLoadTimeLimit(0.01)");
        }
    }

    [Fact]
    public void TheCacheKeepsOnlyWhatIsAskedAndClearingItRereadsTheFile()
    {
        string file = Path.Combine(Client.Assets, "data", "cached.txt");
        // Written before the client starts, so the first loads read "one".
        File.WriteAllText(file, "one");
        using (Client client = new Client(Reset + @"
            a = G.LuaSyncLoadResource('data/cached.txt', false)
            b = G.LuaSyncLoadResource('data/cached.txt')
            G.LuaSyncLoadResource('data/story.txt')
            G.LuaAsyncLoadResource('data/config.txt', function(x) d = x end, false, true)
            G.LuaAsyncLoadResource('ui/icon.png', function(x) e = x end, true, true)"))
        {
            client.Run(2);
            // The second sync load of cached.txt returns the same object the first one kept in the
            // cache.
            Assert.Equal("true", client.Eval("d ~= nil and e ~= nil and G.Equals(a, b)"));
            File.WriteAllText(file, "two");
            Lua("G.PrintResourceCache() G.ClearResourceCache() G.PrintResourceCache() "
                + "c = G.LuaSyncLoadResource('data/cached.txt', false)");
            // Only the two loads asked to keep their asset are listed; clearing empties the cache,
            // so the next load reads the file's new text and gives a new object.
            Assert.EndsWith("[Log] Resource cache: 2 assets\n[Log] data/cached.txt\n[Log] data/config.txt\n[Log] Resource cache: 0 assets\n", client.Output);
            Assert.Equal("two", ((TextAsset)Obj("c")).text);
            Assert.Equal("false", client.Eval("G.Equals(a, c)"));
            Lua("G.ClearResourceCache()");
        }
        File.Delete(file);
    }
}
