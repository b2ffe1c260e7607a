// Stand-in for the ulua-style Lua bridge (LuaInterface): LuaDLL, the Lua 5.1 C API over the
// system's liblua5.1. lua_error throws a LuaException instead of long-jumping, and every C#
// function pushed to Lua runs behind a trampoline that turns exceptions into Lua errors.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace LuaInterface
{
    public enum LuaTypes
    {
        LUA_TNONE = -1,
        LUA_TNIL = 0,
        LUA_TBOOLEAN = 1,
        LUA_TLIGHTUSERDATA = 2,
        LUA_TNUMBER = 3,
        LUA_TSTRING = 4,
        LUA_TTABLE = 5,
        LUA_TFUNCTION = 6,
        LUA_TUSERDATA = 7,
        LUA_TTHREAD = 8,
    }

    public static class LuaDLL
    {
        const string LIB = "liblua5.1.so.0";
        const string HelpersKey = "LuaInterface.helpers";

        // wrap(f): Lua function that calls the C trampoline f and raises its error message from
        // Lua; traceback(msg): msg plus the stack traceback; info(f): "source:line" of f.
        const string HelpersChunk = @"
local error, traceback, getinfo, type = error, debug.traceback, debug.getinfo, type
local function check(ok, ...)
    if ok then return ... end
    error((...), 0)
end
return {
    wrap = function(f) return function(...) return check(f(...)) end end,
    traceback = function(msg) return traceback(msg, 2) end,
    info = function(f)
        if type(f) ~= 'function' then return '?' end
        local i = getinfo(f, 'S')
        return i.short_src .. ':' .. i.linedefined
    end,
}";

        // Every delegate handed to Lua, with its trampoline, stays reachable for the process.
        static readonly List<LuaCSFunction> alive = new List<LuaCSFunction>();

        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr luaL_newstate();
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void luaL_openlibs(IntPtr L);
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void lua_close(IntPtr L);
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern int luaL_loadbuffer(IntPtr L, byte[] buff, nuint size, string name);
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern int luaL_loadfile(IntPtr L, string filename);
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern int lua_pcall(IntPtr L, int nArgs, int nResults, int errfunc);

        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern int lua_gettop(IntPtr L);
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void lua_settop(IntPtr L, int idx);
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void lua_pushvalue(IntPtr L, int idx);
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void lua_remove(IntPtr L, int idx);
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void lua_insert(IntPtr L, int idx);
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void lua_replace(IntPtr L, int idx);
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern int lua_checkstack(IntPtr L, int extra);

        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern LuaTypes lua_type(IntPtr L, int idx);
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "lua_isnumber")]
        static extern int lua_isnumber_(IntPtr L, int idx);
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "lua_isstring")]
        static extern int lua_isstring_(IntPtr L, int idx);
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "lua_isuserdata")]
        static extern int lua_isuserdata_(IntPtr L, int idx);
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern int lua_rawequal(IntPtr L, int idx1, int idx2);
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern double lua_tonumber(IntPtr L, int idx);
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "lua_toboolean")]
        static extern int lua_toboolean_(IntPtr L, int idx);
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr lua_tolstring(IntPtr L, int idx, out nuint len);
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern nuint lua_objlen(IntPtr L, int idx);
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr lua_touserdata(IntPtr L, int idx);

        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void lua_pushnil(IntPtr L);
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void lua_pushnumber(IntPtr L, double n);
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void lua_pushlstring(IntPtr L, byte[] s, nuint len);
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void lua_pushcclosure(IntPtr L, IntPtr fn, int n);
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "lua_pushboolean")]
        static extern void lua_pushboolean_(IntPtr L, int b);
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void lua_pushlightuserdata(IntPtr L, IntPtr p);

        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void lua_gettable(IntPtr L, int idx);
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void lua_getfield(IntPtr L, int idx, string k);
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void lua_rawget(IntPtr L, int idx);
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void lua_rawgeti(IntPtr L, int idx, int n);
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void lua_createtable(IntPtr L, int narr, int nrec);
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr lua_newuserdata(IntPtr L, nuint size);
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern int lua_getmetatable(IntPtr L, int idx);
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void lua_settable(IntPtr L, int idx);
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void lua_setfield(IntPtr L, int idx, string k);
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void lua_rawset(IntPtr L, int idx);
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void lua_rawseti(IntPtr L, int idx, int n);
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern int lua_setmetatable(IntPtr L, int idx);
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern int lua_next(IntPtr L, int idx);

        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern int luaL_ref(IntPtr L, int t);
        [DllImport(LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void luaL_unref(IntPtr L, int t, int reference);

        // Macros and ulua conveniences.
        public static void lua_unref(IntPtr L, int reference) { luaL_unref(L, LuaIndexes.LUA_REGISTRYINDEX, reference); }
        public static void lua_pop(IntPtr L, int n) { lua_settop(L, -n - 1); }
        public static void lua_newtable(IntPtr L) { lua_createtable(L, 0, 0); }
        public static void lua_getglobal(IntPtr L, string name) { lua_getfield(L, LuaIndexes.LUA_GLOBALSINDEX, name); }
        public static void lua_setglobal(IntPtr L, string name) { lua_setfield(L, LuaIndexes.LUA_GLOBALSINDEX, name); }
        // An absent argument reads as nil too, as the bindings' optional arguments expect.
        public static bool lua_isnil(IntPtr L, int idx) { return lua_type(L, idx) <= LuaTypes.LUA_TNIL; }
        public static bool lua_istable(IntPtr L, int idx) { return lua_type(L, idx) == LuaTypes.LUA_TTABLE; }
        public static bool lua_isfunction(IntPtr L, int idx) { return lua_type(L, idx) == LuaTypes.LUA_TFUNCTION; }
        public static bool lua_isboolean(IntPtr L, int idx) { return lua_type(L, idx) == LuaTypes.LUA_TBOOLEAN; }
        public static bool lua_isnumber(IntPtr L, int idx) { return lua_isnumber_(L, idx) != 0; }
        public static bool lua_isstring(IntPtr L, int idx) { return lua_isstring_(L, idx) != 0; }
        public static bool lua_isuserdata(IntPtr L, int idx) { return lua_isuserdata_(L, idx) != 0; }
        public static bool lua_toboolean(IntPtr L, int idx) { return lua_toboolean_(L, idx) != 0; }
        public static void lua_pushboolean(IntPtr L, bool b) { lua_pushboolean_(L, b ? 1 : 0); }
        public static void lua_pushinteger(IntPtr L, int n) { lua_pushnumber(L, n); }
        // Truncates toward zero (Lua 5.1's own lua_tointeger rounds).
        public static int lua_tointeger(IntPtr L, int idx) { return (int)lua_tonumber(L, idx); }
        public static float lua_tofloat(IntPtr L, int idx) { return (float)lua_tonumber(L, idx); }

        public static string lua_tostring(IntPtr L, int idx)
        {
            nuint len;
            IntPtr p = lua_tolstring(L, idx, out len);
            return p == IntPtr.Zero ? null : Marshal.PtrToStringUTF8(p, (int)len);
        }

        public static void lua_pushstring(IntPtr L, string s)
        {
            if (s == null)
            {
                lua_pushnil(L);
                return;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(s);
            lua_pushlstring(L, bytes, (nuint)bytes.Length);
        }

        // Never returns: raises the value on top of the stack as a LuaException (popped).
        public static int lua_error(IntPtr L)
        {
            // A non-string error value is replaced by a message naming its type. Lua's lua_error
            // differs: it raises the value itself, whatever its type.
            string msg = lua_tostring(L, -1) ?? "(error object is a " + lua_type(L, -1) + " value)";
            lua_pop(L, 1);
            throw new LuaException(msg);
        }

        public static void lua_pushstdcallcfunction(IntPtr L, LuaCSFunction fn)
        {
            LuaCSFunction trampoline = l => Invoke(fn, l);
            alive.Add(fn);
            alive.Add(trampoline);
            PushHelper(L, "wrap");
            // Lua receives the closure returned by wrap, not a C function, so lua_iscfunction and
            // debug.getinfo see a Lua function. A plain lua_pushcclosure in Lua would give a C
            // function.
            lua_pushcclosure(L, Marshal.GetFunctionPointerForDelegate(trampoline), 0);
            lua_pcall(L, 1, 1, 0);
        }

        // Runs fn; returns true and its results, or false and the error message.
        static int Invoke(LuaCSFunction fn, IntPtr L)
        {
            int top = lua_gettop(L);
            try
            {
                int n = fn(L);
                lua_checkstack(L, 1);
                lua_pushboolean(L, true);
                lua_insert(L, -(n + 1));
                return n + 1;
            }
            catch (Exception e)
            {
                lua_settop(L, top);
                lua_checkstack(L, 2);
                lua_pushboolean(L, false);
                lua_pushstring(L, e is LuaException ? e.Message : e.ToString());
                return 2;
            }
        }

        // Pushes one of the helper functions of HelpersChunk, loading them once per state.
        internal static void PushHelper(IntPtr L, string name)
        {
            lua_getfield(L, LuaIndexes.LUA_REGISTRYINDEX, HelpersKey);
            if (lua_isnil(L, -1))
            {
                lua_pop(L, 1);
                byte[] chunk = Encoding.UTF8.GetBytes(HelpersChunk);
                luaL_loadbuffer(L, chunk, (nuint)chunk.Length, "=LuaInterface");
                lua_pcall(L, 0, 1, 0);
                lua_pushvalue(L, -1);
                lua_setfield(L, LuaIndexes.LUA_REGISTRYINDEX, HelpersKey);
            }
            lua_getfield(L, -1, name);
            lua_remove(L, -2);
        }
    }
}
