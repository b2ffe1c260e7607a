using System;
using System.Collections.Generic;
using System.Globalization;
using LuaInterface;

/// <summary>
/// Timers that call Lua functions held by registry reference. Tickets come from one counter
/// shared by every list, so a ticket names one timer across all lists.
/// </summary>
public class ECTimerList
{
    class Timer
    {
        public int ticket;
        public float interval;
        public bool looping;
        public int callbackRef;
        public int finishRef;
        public float timeLeft;
        public bool removed;
    }

    // Lets a timer fire on the frame where float rounding leaves a hair of its interval, e.g.
    // 0.3 s after three 0.1 s frames.
    const float Epsilon = 0.0001f;

    static int s_lastTicket = 0;
    // Lists that hold at least one timer, for GetAllDebugInfo.
    static readonly List<ECTimerList> s_liveLists = new List<ECTimerList>();

    readonly List<Timer> m_timers = new List<Timer>();

    /// <summary>
    /// The first call comes after interval seconds; a looping timer then calls every interval, a
    /// one-shot calls its finish function (unless finishRef is LUA_NOREF) and is gone.
    /// </summary>
    public int AddTimer(float interval, bool looping, int callbackRef, int finishRef)
    {
        Timer t = new Timer();
        t.ticket = ++s_lastTicket;
        t.interval = interval;
        t.looping = looping;
        t.callbackRef = callbackRef;
        t.finishRef = finishRef;
        t.timeLeft = interval;
        if (m_timers.Count == 0)
        {
            s_liveLists.Add(this);
        }
        m_timers.Add(t);
        return t.ticket;
    }

    /// <summary>
    /// Drops the timer and releases its references without calling anything.
    /// </summary>
    public bool RemoveTimer(int ticket)
    {
        Timer t = Find(ticket);
        if (t == null)
        {
            return false;
        }
        Drop(t);
        Release(t);
        return true;
    }

    /// <summary>
    /// The next call comes a full interval from now.
    /// </summary>
    public bool ResetTimer(int ticket)
    {
        Timer t = Find(ticket);
        if (t == null)
        {
            return false;
        }
        t.timeLeft = t.interval;
        return true;
    }

    public void Tick(float dt)
    {
        if (m_timers.Count == 0)
        {
            return;
        }
        // A callback may add or remove timers: work on a copy and skip the ones removed meanwhile;
        // timers added meanwhile start counting next tick.
        Timer[] timers = m_timers.ToArray();
        foreach (Timer t in timers)
        {
            if (t.removed)
            {
                continue;
            }
            t.timeLeft -= dt;
            if (t.timeLeft > Epsilon)
            {
                continue;
            }
            if (t.looping)
            {
                t.timeLeft += t.interval;
                Call(t.callbackRef);
            }
            else
            {
                Drop(t);
                Call(t.callbackRef);
                if (t.finishRef != LUAREF.LUA_NOREF)
                {
                    Call(t.finishRef);
                }
                Release(t);
            }
        }
    }

    /// <summary>
    /// Drops every timer, releasing references without calling anything.
    /// </summary>
    public void Clear()
    {
        Timer[] timers = m_timers.ToArray();
        foreach (Timer t in timers)
        {
            Drop(t);
            Release(t);
        }
    }

    /// <summary>
    /// One line per live timer of every list: ticket, interval, looping and seconds left.
    /// </summary>
    public static string GetAllDebugInfo()
    {
        List<string> lines = new List<string>();
        foreach (ECTimerList list in s_liveLists)
        {
            foreach (Timer t in list.m_timers)
            {
                lines.Add(string.Format(CultureInfo.InvariantCulture, "ticket {0} interval {1} looping {2} left {3:0.###}",
                    t.ticket, t.interval, t.looping, t.timeLeft));
            }
        }
        return string.Join("\n", lines);
    }

    Timer Find(int ticket)
    {
        foreach (Timer t in m_timers)
        {
            if (t.ticket == ticket)
            {
                return t;
            }
        }
        return null;
    }

    void Drop(Timer t)
    {
        t.removed = true;
        m_timers.Remove(t);
        if (m_timers.Count == 0)
        {
            s_liveLists.Remove(this);
        }
    }

    static void Call(int luaRef)
    {
        IntPtr L = wLua.L.L;
        LuaDLL.lua_rawgeti(L, LuaIndexes.LUA_REGISTRYINDEX, luaRef);
        // A failing function is logged; throwing would cost every later timer its turn.
        if (!wLua.L.PCall(0, 0))
        {
            UnityEngine.Debug.LogError(LuaDLL.lua_tostring(L, -1));
            LuaDLL.lua_pop(L, 1);
        }
    }

    static void Release(Timer t)
    {
        // Lua may already be closed when objects are torn down.
        if (wLua.L == null)
        {
            return;
        }
        LuaDLL.luaL_unref(wLua.L.L, LuaIndexes.LUA_REGISTRYINDEX, t.callbackRef);
        LuaDLL.luaL_unref(wLua.L.L, LuaIndexes.LUA_REGISTRYINDEX, t.finishRef);
    }
}
