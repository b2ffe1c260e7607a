// Stand-in for the ulua-style Lua bridge (LuaInterface): LuaStatic (managed objects behind Lua
// userdata, keyed by the userdata's address), Funcs, LuaL_Reg, LuaCSFunction and the constants.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

namespace LuaInterface
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int LuaCSFunction(IntPtr L);

    [AttributeUsage(AttributeTargets.Method)]
    public class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type t)
        {
        }
    }

    public static class LuaIndexes
    {
        public const int LUA_REGISTRYINDEX = -10000;
        public const int LUA_GLOBALSINDEX = -10002;
    }

    public static class LUAREF
    {
        public const int LUA_NOREF = -2;
        public const int LUA_REFNIL = -1;
    }

    public class LuaL_Reg
    {
        public string name;
        public LuaCSFunction func;

        public LuaL_Reg(string name, LuaCSFunction func)
        {
            this.name = name;
            this.func = func;
        }

        // Sets each function into the global table tableName, creating the table when missing.
        public static void LuaL_SetFuncs(IntPtr L, string tableName, LuaL_Reg[] regs)
        {
            LuaDLL.lua_getglobal(L, tableName);
            if (!LuaDLL.lua_istable(L, -1))
            {
                LuaDLL.lua_pop(L, 1);
                LuaDLL.lua_newtable(L);
                LuaDLL.lua_pushvalue(L, -1);
                LuaDLL.lua_setglobal(L, tableName);
            }
            foreach (LuaL_Reg reg in regs)
            {
                LuaDLL.lua_pushstdcallcfunction(L, reg.func);
                LuaDLL.lua_setfield(L, -2, reg.name);
            }
            LuaDLL.lua_pop(L, 1);
        }
    }

    public static class Funcs
    {
        // userdata -> its managed object (null if unknown), number -> double, string, boolean;
        // anything else -> null.
        public static object GetObj(IntPtr L, int idx)
        {
            switch (LuaDLL.lua_type(L, idx))
            {
                case LuaTypes.LUA_TUSERDATA:
                case LuaTypes.LUA_TLIGHTUSERDATA:
                    object obj;
                    LuaStatic.GetObj(LuaDLL.lua_touserdata(L, idx), out obj);
                    return obj;
                case LuaTypes.LUA_TNUMBER:
                    return LuaDLL.lua_tonumber(L, idx);
                case LuaTypes.LUA_TSTRING:
                    return LuaDLL.lua_tostring(L, idx);
                case LuaTypes.LUA_TBOOLEAN:
                    return LuaDLL.lua_toboolean(L, idx);
                default:
                    return null;
            }
        }
    }

    public static class LuaStatic
    {
        public static readonly Dictionary<long, object> objs = new Dictionary<long, object>();

        // Pushes a new userdata standing for obj (nil for null) whose metatable is the global
        // table named typeName, when there is one.
        public static void addGameObject2Lua(IntPtr L, object obj, string typeName)
        {
            if (obj == null)
            {
                LuaDLL.lua_pushnil(L);
                return;
            }
            IntPtr ud = LuaDLL.lua_newuserdata(L, (nuint)IntPtr.Size);
            objs[ud.ToInt64()] = obj;
            LuaDLL.lua_getglobal(L, typeName);
            if (LuaDLL.lua_istable(L, -1))
            {
                LuaDLL.lua_setmetatable(L, -2);
            }
            else
            {
                LuaDLL.lua_pop(L, 1);
            }
        }

        public static bool GetObj(IntPtr ud, out object obj)
        {
            return objs.TryGetValue(ud.ToInt64(), out obj);
        }

        // Pushes one string: msg, a newline and the Lua stack traceback.
        public static void traceback(IntPtr L, string msg)
        {
            LuaDLL.PushHelper(L, "traceback");
            LuaDLL.lua_pushstring(L, msg ?? "");
            LuaDLL.lua_pcall(L, 1, 1, 0);
        }

        // Reads a table {x =, y =, z =}; anything else gives the zero vector.
        public static Vector3 ReadVector3FromLua(IntPtr L, int idx)
        {
            if (!LuaDLL.lua_istable(L, idx))
            {
                return default(Vector3);
            }
            if (idx < 0)
            {
                idx = LuaDLL.lua_gettop(L) + idx + 1;
            }
            LuaDLL.lua_getfield(L, idx, "x");
            LuaDLL.lua_getfield(L, idx, "y");
            LuaDLL.lua_getfield(L, idx, "z");
            Vector3 v = new Vector3(LuaDLL.lua_tofloat(L, -3), LuaDLL.lua_tofloat(L, -2), LuaDLL.lua_tofloat(L, -1));
            LuaDLL.lua_pop(L, 3);
            return v;
        }

        public static void WriteVector3ToLua(IntPtr L, Vector3 v)
        {
            LuaDLL.lua_createtable(L, 0, 3);
            LuaDLL.lua_pushnumber(L, v.x);
            LuaDLL.lua_setfield(L, -2, "x");
            LuaDLL.lua_pushnumber(L, v.y);
            LuaDLL.lua_setfield(L, -2, "y");
            LuaDLL.lua_pushnumber(L, v.z);
            LuaDLL.lua_setfield(L, -2, "z");
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int removeGameObjectFrameCache(IntPtr L)
        {
            objs.Remove(LuaDLL.lua_touserdata(L, 1).ToInt64());
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int GameObjectGC(IntPtr L)
        {
            objs.Remove(LuaDLL.lua_touserdata(L, 1).ToInt64());
            return 0;
        }
    }
}
