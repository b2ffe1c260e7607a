/*
 * Drives move, turn, charge, region and pooling behaviours through GameLuaInterface from Lua and
 * checks where objects end up, which finish state each callback gets and which frames reach the
 * server. Each test builds a Client from Pre plus its own script, advances it with Run(n) frames
 * and reads Lua globals back as strings with Eval, while c.Scene gives the C# transforms. Server
 * traffic is read by polling Client.Server.Frames through Sent and Decode, windowed by stamps
 * taken with Stamp() just before the action. The pooling test works on the shared ECBehaviorCache
 * instance, so it clears it first and Pooled drains it.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

public class MoveTests
{
    /// <summary>
    /// Every script starts with this: v3 builds the plain x/y/z tables the API takes, f(n) makes a
    /// finish callback that stores its state in fin[n], and npc and player get an object component
    /// while crate gets none, which is why a move on crate fails in WrongArgumentsRaiseLuaErrors.
    /// </summary>
    const string Pre = @"
        G = GameLuaInterface
        function v3(x, y, z) return {x = x, y = y, z = z} end
        fin = {}
        function f(n) return function(s) fin[n] = s end end
        G.AddECObjectComponent({}, npc)
        G.AddECObjectComponent({}, player)
        ";

    [Fact]
    public void MoveAndTurnReachTheirTargetsAndEndWithTheirFinishState()
    {
        using (Client c = new Client(Pre + @"
            G.AddMoveBehavior(npc, v3(5, 0, -5), 2, f('m1'))
            G.AddMoveBehavior(npc, v3(5, 0, 1), 4, f('m2'))"))
        {
            Transform npc = c.Scene.Npc.transform;
            c.Run(29);
            // Adding m2 right away ends m1 with state 1, while m2 runs on and finishes with 0
            // between frames 29 and 32.
            Assert.Equal("1", c.Eval("fin.m1"));
            Assert.Equal("nil", c.Eval("fin.m2"));
            c.Run(3);
            Assert.Equal("0", c.Eval("fin.m2"));
            Assert.Equal("(5.0, 0.0, 1.0)", npc.position.ToString());
            // From facing -z to +x: 90 degrees at 180 a second, the shorter way round.
            c.Eval("(G.AddTurnBehavior(npc, v3(1, 0, 0), 180, f('t')))");
            // After 7 frames, x above 0.5 and z below -0.5 place the forward between 30 and 60
            // degrees round from -z; the 0.5 s turn is still going at 13 frames and over by 16.
            c.Run(7);
            Assert.True(npc.forward.x > 0.5f && npc.forward.z < -0.5f);
            c.Run(6);
            Assert.Equal("nil", c.Eval("fin.t"));
            c.Run(3);
            Assert.Equal("0", c.Eval("fin.t"));
            Assert.Equal("(1.0, 0.0, 0.0)", npc.forward.ToString());
            c.Eval("(G.AddMoveBehavior(npc, v3(0, 0, 1), 1, f('m3')))");
            c.Run(5);
            // Each removal and the finish state are read in one Eval through or: the call with 5
            // leaves the move running, the call with 0 ends it with state 2.
            Assert.Equal("nil", c.Eval("G.RemoveBehavior(npc, 5) or fin.m3"));
            Assert.Equal("2", c.Eval("G.RemoveBehavior(npc, 0) or fin.m3"));
            Vector3 stopped = npc.position;
            c.Run(5);
            // The move heads from x = 5 toward x = 0, so x below 4.9 shows it had set off before
            // removal, and an unchanged position 5 frames later shows it stopped there.
            Assert.True(stopped.x < 4.9f && npc.position == stopped);
        }
    }

    [Fact]
    public void ChargeArrivesAfterDistanceOverSpeedAtItsChangedTarget()
    {
        using (Client c = new Client(Pre + "G.AddChargeBehavior(npc, v3(5, 0, 1), 8, f('c'))"))
        {
            c.Run(8);
            // The remaining time stays: the block's top is reached 0.5 s after the start.
            Assert.Equal("6", c.Eval("G.ChangeChargeTargetPos(npc, v3(20, 0, 20))"));
            c.Run(6);
            Assert.Equal("nil", c.Eval("fin.c"));
            c.Run(3);
            Assert.Equal("0", c.Eval("fin.c"));
            Assert.Equal("(20.0, 2.0, 20.0)", c.Scene.Npc.transform.position.ToString());
            // Once the charge has ended there is none to retarget and the call gives -1.
            Assert.Equal("-1", c.Eval("G.ChangeChargeTargetPos(npc, v3(0, 0, 0))"));
        }
    }

    // Regression: a charge with no time ended at the new behaviour's (0, 0, 0).
    [Fact]
    public void AChargeWithNoTimeEndsWhereTheObjectStands()
    {
        using (Client c = new Client(Pre + @"
            ends = ''
            G.AddChargeBehavior(npc, v3(5, 3, 5), 8, function(s) ends = ends .. s end)"))
        {
            c.Run(3);
            Assert.Equal("0", c.Eval("ends"));
            Assert.Equal("(5.0, 0.0, 5.0)", c.Scene.Npc.transform.position.ToString());
            Assert.Contains("Move time can not be 0", c.Output);
            c.Eval("(G.AddChargeBehavior(npc, v3(-5, 0, 5), 0, function(s) ends = ends .. s end))");
            c.Run(3);
            // ends is concatenated, so 00 shows each charge called its callback exactly once, with
            // state 0, and the zero-time one left the npc where it stood.
            Assert.Equal("00", c.Eval("ends"));
            Assert.Equal("(5.0, 0.0, 5.0)", c.Scene.Npc.transform.position.ToString());
        }
    }

    // Regression: a second call added a second component, and the regions kept calling the first
    // Lua object.
    [Fact]
    public void AddingTheComponentAgainHandsTheRegionsToTheNewLuaObject()
    {
        using (Client c = new Client(Pre + @"
            s = ''
            a, b = {}, {}
            function a:OnEnterRegion(i) s = s .. 'a' .. i end
            function b:OnEnterRegion(i) s = s .. 'b' .. i end
            weak = setmetatable({[a] = true}, {__mode = 'k'})
            G.AddECObjectComponent(a, npc)
            G.AddECObjectComponent(b, npc)
            a = nil
            G.AddRegion(npc, 7, -1, -1, 1, 1)
            G.AddMoveBehavior(npc, v3(0, 0, 0), 10)"))
        {
            c.Run(30);
            // The move to (0, 0, 0) triggers region 7 once and only b's handler sees it; a
            // survives only as a weak key, so an empty weak table after collectgarbage shows
            // nothing still holds the first Lua object.
            Assert.Equal("b7", c.Eval("s"));
            Assert.Equal("nil", c.Eval("collectgarbage() and next(weak)"));
        }
    }

    [Fact]
    public void HostMovesFollowTheGroundAndReportWalkAndStopToTheServer()
    {
        using (Client c = new Client(Pre + "G.AddHPMoveBehavior(player, v3(20, 0, 20), 10, false, f('h'))"))
        {
            Transform player = c.Scene.Player.transform;
            int since = Stamp() + 1;
            c.Run(90);
            Assert.Equal("0", c.Eval("fin.h"));
            Assert.Equal("(20.0, 2.0, 20.0)", player.position.ToString());
            // Frames are polled rather than read once, so the stop frame may arrive after the
            // frames have run; everything before it in the window counts as a walk.
            List<float[]> sent = Sent(since, l => l.Count > 0 && l.Last()[4] == 2);
            float[] stop = sent.Last();
            Assert.Equal(new float[] { 1, 20, 2, 20, 2 }, stop.Take(5));
            List<float[]> walks = sent.Take(sent.Count - 1).ToList();
            Assert.True(walks.Count >= 5 && walks.All(w => w[0] == 1 && w[4] == 1 && w[6] == 2560 && w[7] == 8192));
            for (int i = 1; i < walks.Count; i++)
            {
                Assert.InRange(walks[i][5] - walks[i - 1][5], 500, 600);
            }
            // A quarter arc of radius 4 off the block, sped up from 2 to 4 after 1 s.
            since = Stamp();
            // The quarter arc is 2π·4/4 ≈ 6.28 long: 30 frames at 2 cover 2, the next 30 at 4
            // reach 6, still short, and 4 more add about 0.53, past the end.
            c.Eval("(G.AddHPArcMoveBehavior(player, v3(20, 0, 16), v3(16, 0, 16), 2, f('a')))");
            c.Run(30);
            c.Eval("(G.ChangeHPArcMoveSpeed(player, 4))");
            c.Run(30);
            Assert.Equal("nil", c.Eval("fin.a"));
            c.Run(4);
            Assert.Equal("0", c.Eval("fin.a"));
            Vector3 p = player.position;
            Assert.True((p - new Vector3(16, 0, 16)).magnitude < 0.2f && p.y == 0f);
            Assert.Equal(4f, (p - new Vector3(20, 0, 16)).magnitude, 2);
            stop = Sent(since, l => l.Count > 0 && l.Last()[4] == 2).Last();
            Assert.Equal(new float[] { p.x, 0, p.z, 2, 1024 }, new[] { stop[1], stop[2], stop[3], stop[4], stop[6] });
            // Removing an auto move half way stops it there and tells the server.
            c.Eval("(G.AddHPAutoMoveBehavior(player, v3(16, 0, 12), 4, f('u')))");
            // At 4 a second, 16 frames cover about 2.13 of the 4 from z = 16 toward z = 12,
            // leaving z near 13.87.
            c.Run(16);
            since = Stamp();
            Assert.Equal("2", c.Eval("G.RemoveBehavior(player, 3) or fin.u"));
            Assert.InRange(player.position.z, 13.8f, 14.2f);
            stop = Sent(since, l => l.Count > 0 && l.Last()[4] == 2).Last();
            Assert.Equal(new[] { player.position.x, player.position.z }, new[] { stop[1], stop[3] });
        }
    }

    [Fact]
    public void ControlMoveWalksCameraRelativeStopsAtWallsAndUnwalkableCellsAndTicksInFrameSync()
    {
        using (Client c = new Client(Pre + @"
            n = 0
            function tick(d) n = n + 1; dx = d.x end
            G.AddHPControlMoveBehavior(player, 6, v3(0, 1, 0), true, false, f('c1'))"))
        {
            Transform player = c.Scene.Player.transform;
            Transform cam = Camera.main.transform;
            // The camera looks along +x: stick forward walks +x until the cells end at x = 10.
            cam.forward = Vector3.right;
            int since = Stamp() + 1;
            c.Run(60);
            // 60 frames at 6 a second would cover 12, but the walk ends short of x = 10 where the
            // walkable cells stop, without drifting in z.
            Assert.True(player.position.x > 9.79f && player.position.x < 10f);
            Assert.Equal(0f, player.position.z, 3);
            // Turned to +z: a send reports the travel since the one before, so the last is along +z.
            cam.forward = Vector3.forward;
            c.Run(30);
            Assert.True(player.position.z > 4f);
            int second = Stamp();
            // The new control move replaces c1, which ends with 1; with its fourth argument now
            // false, later frames are type 1 instead of type 2, as the checks on sent below show.
            Assert.Equal("1", c.Eval("G.AddHPControlMoveBehavior(player, 6, v3(0, 1, 0), false, false, f('c2')) or fin.c1"));
            // The wall's face is at z = 14.5; the move stops within 1.5 of it.
            c.Run(90);
            Assert.InRange(player.position.z, 12.99f, 13.2f);
            Vector3 stopped = player.position;
            int sync = Stamp();
            // This frame-sync move calls tick with the stick direction while the player stays put:
            // 7 to 10 calls in 30 frames, dx of -1, and no frames sent.
            Assert.Equal("1", c.Eval("G.AddHPControlMoveBehavior(player, 6, v3(-1, 0, 0), false, true, nil, tick, 100) or fin.c2"));
            c.Run(30);
            Assert.InRange(int.Parse(c.Eval("n")), 7, 10);
            Assert.Equal("-1", c.Eval("dx"));
            Assert.True(player.position == stopped);
            int after = Stamp();
            // Sent waits for a frame stamped at or after after, which this last move is expected
            // to send, so the window before it can be checked whole.
            c.Eval("(G.AddHPControlMoveBehavior(player, 6, v3(0, 1, 0), false, false))");
            List<float[]> sent = Sent(since, l => l.Count > 0 && l.Last()[5] >= after);
            Assert.True(sent.Count(s => s[5] < second) >= 2);
            Assert.True(sent.Where(s => s[5] < second).All(s => s[0] == 2 && s[4] == 1));
            Assert.Equal(0, sent.Last(s => s[0] == 2)[7]);
            Assert.True(sent.Where(s => s[5] >= second && s[5] <= sync).All(s => s[0] == 1 && s[4] == 1));
            Assert.DoesNotContain(sent, s => s[5] > sync && s[5] < after);
        }
    }

    [Fact]
    public void JoystickMovesCommitEachFrameAndFSMoveFollowsItsTarget()
    {
        using (Client c = new Client(Pre + @"
            n = 0
            function CommitProcToLogic(...) n = n + 1; last = string.format(string.rep('%.2f ', 7), ...) end
            joystick.JoyStickValue = v3(0, 1, 0)
            G.AddHPJoystickMoveBehavior(player, 3, false, f('j'))
            G.AddFSMoveBehavior(npc, 2, v3(0, 0, -1), v3(5, 0, 1), f('fs'))
            function fs()
                joystick.JoyStickValue = v3(1, 0, 0)
                G.AddHPFSJoystickMoveBehavior(player, 3, false, f('fj'), 40)
                return fin.j
            end"))
        {
            // One step on from here is on the block's top.
            c.Scene.Player.transform.position = new Vector3(20, 0, 17.95f);
            c.Run(11);
            Assert.Equal("10", c.Eval("n"));
            // CommitProcToLogic counts its calls and keeps the first seven numbers of the last one
            // at two decimals; string.format raises an error if fewer than seven come.
            Assert.Equal("0.00 0.00 1.00 20.00 2.00 18.05 0.03 ", c.Eval("last"));
            // fs() turns the stick to +x and starts an FS joystick move, which ends j with state
            // 1, the value fs returns.
            Assert.Equal("1", c.Eval("fs()"));
            c.Run(5);
            Assert.Equal("15", c.Eval("n"));
            Assert.Equal("1.00 0.00 0.00 20.10 0.00 17.95 0.03 ", c.Eval("last"));
            Assert.Equal("(5.0, 0.0, 4.0)", c.Scene.Npc.transform.position.ToString());
            c.Eval("(G.UpdateFSMoveTarget(npc, v3(1, 0, 0), v3(7, 0, 4)))");
            c.Run(35);
            Assert.Equal("(7.0, 0.0, 4.0)", c.Scene.Npc.transform.position.ToString());
            // Reaching (7, 0, 4) does not end the FS move; the removal with 7 ends it with state
            // 2, as the removal with 2 does for fj.
            Assert.Equal("nil", c.Eval("fin.fs"));
            Assert.Equal("2", c.Eval("G.RemoveBehavior(npc, 7) or fin.fs"));
            Assert.Equal("2", c.Eval("G.RemoveBehavior(player, 2) or fin.fj"));
        }
    }

    [Fact]
    public void WrongArgumentsRaiseLuaErrors()
    {
        using (Client c = new Client(Pre + @"
            ok1, e1 = pcall(G.AddTurnBehavior, npc, v3(1, 0, 0), 'fast')
            ok2, e2 = pcall(G.AddMoveBehavior, crate, v3(1, 0, 0), 1)"))
        {
            c.Run(1);
            // pcall keeps each error as a value: a string where a float is wanted names the
            // function and parameter, and crate, which has no object component, gets a message
            // starting with a Lua traceback.
            Assert.Equal("false AddTurnBehavior: param 3 must be float", c.Eval("tostring(ok1) .. ' ' .. e1"));
            Assert.Equal("false", c.Eval("ok2"));
            Assert.StartsWith("Lua traceback:", c.Eval("e2"));
        }
    }

    [Fact]
    public void EndedBehaviorsArePooledUpToTheirTypesLimit()
    {
        // ECBehaviorCache is one shared instance, so it is emptied first to keep behaviours pooled
        // by other tests out of the counts.
        ECBehaviorCache.Instance.Clear();
        // Three of each run at once on three objects: controls end replaced, turns too, moves finish.
        using (Client c = new Client(Pre + @"
            G.AddECObjectComponent({}, crate)
            objs = {npc, player, crate}
            for i, o in ipairs(objs) do G.AddHPControlMoveBehavior(o, 1, v3(0, 1, 0), false, false, f('c' .. i)) end
            for i, o in ipairs(objs) do G.AddTurnBehavior(o, v3(1, 0, 0), 90, f('t' .. i)) end
            for i, o in ipairs(objs) do G.AddMoveBehavior(o, v3(i, 0, 0), 60, f('m' .. i)) end"))
        {
            c.Run(16);
            Assert.Equal("111111000", c.Eval("fin.c1..fin.c2..fin.c3..fin.t1..fin.t2..fin.t3..fin.m1..fin.m2..fin.m3"));
            // Six behaviours ended as replaced, yet the pool holds the three moves, two of the
            // three controls and no turn.
            Assert.Equal(3, Pooled(BehaviorType.Move));
            Assert.Equal(0, Pooled(BehaviorType.Turn));
            Assert.Equal(2, Pooled(BehaviorType.HPControlMove));
        }
    }

    [Fact]
    public void DestroyingTheObjectReleasesTheFinishFunctionWithoutCallingIt()
    {
        using (Client c = new Client(Pre + @"
            weak = setmetatable({}, {__mode = 'k'})
            local fn = function(s) called = s end
            weak[fn] = true
            G.AddMoveBehavior(npc, v3(-5, 0, 5), 1, fn)"))
        {
            c.Run(3);
            // fn is local, so only the move holds it; still being a weak key after 3 frames means
            // the move has kept it.
            Assert.Equal("true", c.Eval("collectgarbage() and next(weak) ~= nil"));
            UnityEngine.Object.Destroy(c.Scene.Npc);
            // Destroy takes effect at the end of a frame, so one frame runs before checking that
            // the callback was never called and was released.
            c.Run(1);
            Assert.Equal("nil", c.Eval("collectgarbage() and called"));
            Assert.Equal("nil", c.Eval("next(weak)"));
        }
    }

    /// <summary>
    /// Counts by draining: each GetBehavior takes one pooled behaviour out, so the pool of that
    /// type is empty afterwards and a second call gives 0.
    /// </summary>
    static int Pooled(BehaviorType type)
    {
        int n = 0;
        while (ECBehaviorCache.Instance.GetBehavior(type) != null)
        {
            n++;
        }
        return n;
    }

    static int Stamp()
    {
        return ECGame.Instance.TimeMgr.GetSeverTimeStampDelta();
    }

    // Frames stamped from `since` on, each { type, x, y, z, flags, stamp, speed, move_dir }, once `until`
    // holds or 5 s have passed.
    static List<float[]> Sent(int since, Func<List<float[]>, bool> until)
    {
        List<float[]> got = null;
        // Polls up to 100 times 50 ms apart; when until never holds, the last snapshot is returned
        // anyway.
        for (int i = 0; i < 100; i++)
        {
            got = Client.Server.Frames.Select(Decode).Where(f => f[5] >= since).ToList();
            if (until(got))
            {
                break;
            }
            Thread.Sleep(50);
        }
        return got;
    }

    static float[] Decode(GameServerStandIn.Frame f)
    {
        // The payload is big-endian: floats x, y and z at bytes 0, 4 and 8, a 16-bit flags field
        // at 12, a 32-bit stamp at 14 and 16-bit fields at 18 and 24; the result puts offset 24
        // (speed) before offset 18 (move_dir).
        Span<byte> p = f.payload;
        return new float[] { f.type, BinaryPrimitives.ReadSingleBigEndian(p), BinaryPrimitives.ReadSingleBigEndian(p.Slice(4)),
            BinaryPrimitives.ReadSingleBigEndian(p.Slice(8)), BinaryPrimitives.ReadUInt16BigEndian(p.Slice(12)),
            BinaryPrimitives.ReadInt32BigEndian(p.Slice(14)), BinaryPrimitives.ReadUInt16BigEndian(p.Slice(24)),
            BinaryPrimitives.ReadUInt16BigEndian(p.Slice(18)) };
    }
}
