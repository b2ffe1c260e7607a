/*
 * Checks GameLuaInterface's timers, regions, movement and ground placement by running Lua against
 * a Client frame by frame. Pre gives each script G, v3 for building vectors, and add, which
 * returns a function appending its text to the global s, so s records which callbacks ran and in
 * what order. Changes turns a Lua expression into the frame numbers on which its value changed.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class TimerTests
{
    const string Pre = @"
        G = GameLuaInterface
        function v3(x, y, z) return {x = x, y = y, z = z} end
        s = ''
        function add(t) return function() s = s .. t end end
        ";

    [Fact]
    public void ObjectAndGlobalTimersCallLuaOnTime()
    {
        using (Client c = new Client(Pre + @"
            G.AddECObjectComponent({}, npc)
            calls = 0
            loop = G.AddTimer(npc, 0.5, true, function()
                calls = calls + 1
                if calls == 3 then G.RemoveTimer(npc, loop) end
            end)
            G.AddGlobalLateTimer(0.1, false, add('late '))
            G.AddGlobalTimer(0.1, false, add('once '), add('finish '))
            G.RemoveGlobalTimer(G.AddGlobalTimer(0.1, true, add('removed ')))"))
        {
            c.Run(1);
            // A 0.5 s looping timer fires every 15 frames, and its third call removes it, so 70
            // frames see exactly three changes.
            List<int> frames = Changes(c, "calls", 70);
            // The one-shot global timer runs its second function right after its first, and the
            // timer removed as soon as it was added never runs.
            Assert.Equal(3, frames.Count);
            Assert.Equal(new[] { 15, 15 }, new[] { frames[1] - frames[0], frames[2] - frames[1] });
            // The late timer, added first, fires after the other in the same frame.
            Assert.Equal("once finish late ", c.Eval("s"));
        }
    }

    [Fact]
    public void ResetPutsTheNextCallAFullIntervalOff()
    {
        using (Client c = new Client(Pre + @"
            G.AddECObjectComponent({}, npc)
            o = G.AddTimer(npc, 1, false, add('o'))
            g = G.AddGlobalTimer(1, false, add('g'))
            l = G.AddGlobalLateTimer(1, false, add('l'))
            function reset() G.ResetTimer(npc, o) G.ResetGlobalTimer(g) G.ResetGlobalTimer(l) return s end"))
        {
            // Twenty frames into a one second wait all three timers are reset, so nothing fires
            // for 29 more frames and all fire on the 30th, in the order global, object, late.
            c.Run(20);
            Assert.Equal("", c.Eval("reset()"));
            c.Run(29);
            Assert.Equal("", c.Eval("s"));
            c.Run(1);
            Assert.Equal("gol", c.Eval("s"));
        }
    }

    [Fact]
    public void OneShotFiresOnceLoopingUntilRemovedAndAFailingTimerStopsNoOther()
    {
        using (Client c = new Client(Pre + @"
            G.AddGlobalTimer(0, true, function() error('boom') end)
            G.AddGlobalTimer(0.1, false, add('a'))
            loop = G.AddGlobalTimer(0.1, true, add('b'), add('X'))
            G.RemoveGlobalTimer(G.AddGlobalTimer(0.1, false, add('Y'), add('Z')))"))
        {
            // Over 9 frames the 0.1 s one-shot fires once and the loop three times, X never
            // appears even after the loop is removed, and the timer that throws every frame stops
            // neither.
            c.Run(9);
            Assert.Equal("abbb", c.Eval("s"));
            c.Eval("(G.RemoveGlobalTimer(loop))");
            c.Run(9);
            Assert.Equal("abbb", c.Eval("s"));
            Assert.Contains("boom", c.Output);
        }
    }

    [Fact]
    public void DebugInfoListsLiveTimersAndATimerNeedsTheComponent()
    {
        using (Client c = new Client(Pre + @"
            G.AddECObjectComponent({}, npc)
            a = G.AddTimer(npc, 0.5, true, add(''))
            b = G.AddGlobalTimer(1, false, add(''))
            G.RemoveGlobalTimer(G.AddGlobalTimer(2, true, add('')))
            l = G.AddGlobalLateTimer(0.25, false, add(''))
            info = G.GetAllTimerDebugInfo()
            ok, err = pcall(G.AddTimer, crate, 1, false, add(''))"))
        {
            c.Run(1);
            // Only live timers are listed, each with its own ticket and its full interval still
            // left; the timer removed at once is absent.
            Assert.Equal(string.Format("ticket {0} interval 0.5 looping True left 0.5\nticket {1} interval 1 looping False left 1\n"
                + "ticket {2} interval 0.25 looping False left 0.25", c.Eval("a"), c.Eval("b"), c.Eval("l")), c.Eval("info"));
            Assert.Equal("false", c.Eval("ok"));
            // A timer on an object without the component is refused with this message.
            Assert.StartsWith("cratehas no ECObjectComponent", c.Eval("err"));
        }
    }

    [Fact]
    public void TheObjectsLuaTableHearsItEnterAndLeaveRegionsUntilCleared()
    {
        using (Client c = new Client(Pre + @"
            obj = {}
            function obj:OnEnterRegion(i) s = s .. (self == obj and '+' or '?') .. i end
            function obj:OnLeaveRegion(i) s = s .. (self == obj and '-' or '?') .. i end
            G.AddECObjectComponent(obj, npc)
            G.AddRegion(npc, 1, -1, -1, 2, 2)
            G.AddRegion(npc, 2, 0, -1, 10, 2)
            G.AddMoveBehavior(npc, v3(-5, 0, 0), 10)
            G.AddECObjectComponent({}, player)
            G.AddRegion(player, 1, -1, -1, 2, 2)"))
        {
            // The npc starts at x 5 and moves toward x -5; the expected string is entering region
            // 2, then 1, then leaving 2, then 1, each call seeing obj as self, while the player's
            // table, which has no handlers, must log no error.
            c.Scene.Npc.transform.position = new Vector3(5, 0, 0);
            c.Run(35);
            Assert.Equal("+2+1-2-1", c.Eval("s"));
            Assert.DoesNotContain("[Error]", c.Output);
            // ClearRegions gives no true value, so the or goes on to send the npc back to the
            // origin, crossing both regions without any new event.
            c.Eval("(G.ClearRegions(npc) or G.AddMoveBehavior(npc, v3(0, 0, 0), 10))");
            c.Run(20);
            Assert.Equal("(0.0, 0.0, 0.0)", c.Scene.Npc.transform.position.ToString());
            Assert.Equal("+2+1-2-1", c.Eval("s"));
        }
    }

    [Fact]
    public void NotifyObjectPosPutsTheObjectOnTheColliderBelowOrAtZero()
    {
        using (Client c = new Client(Pre))
        {
            c.Run(1);
            Transform crate = GameObject.Find("crate").transform;
            c.Eval("(G.NotifyObjectPos(crate, v3(19, -1, 21)))");
            // A collider found at the point decides the height, 2 here although -1 was given;
            // where none is found the height becomes 0.
            Assert.Equal("(19.0, 2.0, 21.0)", crate.position.ToString());
            c.Eval("(G.NotifyObjectPos(crate, v3(500, 3, 500)))");
            Assert.Equal("(500.0, 0.0, 500.0)", crate.position.ToString());
        }
    }

    // Frames, of the next n, after which expr's value changed.
    static List<int> Changes(Client c, string expr, int n)
    {
        List<int> frames = new List<int>();
        string last = c.Eval(expr);
        for (int i = 0; i < n; i++)
        {
            c.Run(1);
            string now = c.Eval(expr);
            if (now != last)
            {
                // Stores the scene's frame counter, so callers compare differences between
                // entries.
                frames.Add(c.Scene.Frame);
            }
            last = now;
        }
        return frames;
    }
}
