/*
 * Lets Lua schedule and clear local notifications through XGPush. Each entry point forwards to the
 * XGPush method of the same name and pushes its integer result, and Register lists both under the
 * name XGPush.
 */
using System;
using System.Collections.Generic;
using LuaInterface;

/// <summary>
/// Lua接口
/// </summary>
public class LuaXGPush {
    internal static LuaInterface.LuaL_Reg[] Lua_funcs;

    public static readonly Dictionary<long, Object> objs = LuaStatic.objs;

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int LocalNotification(IntPtr L) {
        // The notification's arguments arrive as one string and are passed to XGPush unchanged.
        string args = LuaDLL.lua_tostring(L, 1);
        int ret = XGPush.LocalNotification(args);

        LuaDLL.lua_pushinteger(L, ret);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int ClearLocalNotification(IntPtr L) {
        int ret = XGPush.ClearLocalNotification();

        LuaDLL.lua_pushinteger(L, ret);
        return 1;
    }

    public static void Register(IntPtr L) {
        Lua_funcs = new LuaInterface.LuaL_Reg[]{
			new LuaInterface.LuaL_Reg("LocalNotification", new LuaInterface.LuaCSFunction(LocalNotification)), 
			new LuaInterface.LuaL_Reg("ClearLocalNotification", new LuaInterface.LuaCSFunction(ClearLocalNotification))
        };

        LuaInterface.LuaL_Reg.LuaL_SetFuncs(L, "XGPush", Lua_funcs);
    }
}
