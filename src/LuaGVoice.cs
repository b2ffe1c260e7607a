/*
 * Binds the GVoice voice-chat calls to Lua. Most entry points read string arguments, call the
 * matching GVoice method and push its integer result. SetOpenId XORs two of its arguments before
 * passing them on. The two handler setters pin a Lua function in the registry and wrap it in a C#
 * delegate that GVoice calls later, which pushes the function and three arguments back onto the
 * Lua stack. Register lists every entry point under the name GVoice.
 */
using System;
using System.Collections.Generic;
using System.Text;

using LuaInterface;

/// <summary>
/// Lua接口
/// </summary>
public class LuaGVoice {
    /// <summary>
    /// Static so the delegates stay reachable while Lua can call them.
    /// </summary>
    internal static LuaInterface.LuaL_Reg[] Lua_funcs;
    public static readonly Dictionary<long, System.Object> objs = LuaStatic.objs;
    // The registry references of the current room handlers' functions and the state that holds them.
    static int s_joinRoomRef = LUAREF.LUA_NOREF;
    /// <summary>
    /// Stays LUA_NOREF until a handler is set. luaL_unref ignores LUA_NOREF, so the first
    /// replacement releases nothing.
    /// </summary>
    static int s_quitRoomRef = LUAREF.LUA_NOREF;
    /// <summary>
    /// Records which wLua.L was current when each reference was taken, because a reference is
    /// released only in that same state.
    /// </summary>
    static LuaState s_joinRoomState;
    static LuaState s_quitRoomState;

    // 组队聊天
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int SetOpenId(IntPtr L)
    {
        string room = LuaDLL.lua_tostring(L, 1);
        string key = LuaDLL.lua_tostring(L, 2);
        // Lua passes room, key, openId in that order, but GVoice.SetOpenId takes key, openId,
        // room.
        string openId = LuaDLL.lua_tostring(L, 3);

        // 这两个参数在C#里和Lua层传过来的不一致，需要处理一下，加盐。
        byte[] bkey = System.Text.Encoding.UTF8.GetBytes(key);
        // Each UTF-8 byte is XORed with 3, which flips its two lowest bits and is undone by
        // applying it again. For example 'a' (0x61) becomes 'b' (0x62), and 'b' becomes 'a'.
        for (int i = 0; i < bkey.Length; ++i) {
            bkey[i] = (byte)(bkey[i] ^ 3);
        }
        key = System.Text.Encoding.UTF8.GetString(bkey);

        // The same byte transform is applied to openId.
        byte[] bopenId = System.Text.Encoding.UTF8.GetBytes(openId);
        for (int i = 0; i < bopenId.Length; ++i) {
            bopenId[i] = (byte)(bopenId[i] ^ 3);
        }
        openId = System.Text.Encoding.UTF8.GetString(bopenId);

        // The GVoice result code goes back to Lua as an integer.
        int ret = GVoice.SetOpenId(key, openId, room);
        LuaDLL.lua_pushinteger(L, ret);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int JoinTeamRoom(IntPtr L)
    {
        string room = LuaDLL.lua_tostring(L, 1);
        int ret = GVoice.JoinTeamRoom(room);
        LuaDLL.lua_pushinteger(L, ret);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int AnchorJoinRoom(IntPtr L)
    {
        // Anchor and audience joins differ only in the GVoice call; both take the room name as
        // argument 1.
        string room = LuaDLL.lua_tostring(L, 1);
        int ret = GVoice.AnchorJoinRoom(room);
        LuaDLL.lua_pushinteger(L, ret);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int AudienceJoinRoom(IntPtr L)
    {
        string room = LuaDLL.lua_tostring(L, 1);
        int ret = GVoice.AudienceJoinRoom(room);
        LuaDLL.lua_pushinteger(L, ret);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int QuitRoom(IntPtr L)
    {
        int ret = GVoice.QuitRoom();
        LuaDLL.lua_pushinteger(L, ret);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int CloseMic(IntPtr L)
    {
        int ret = GVoice.CloseMic();
        LuaDLL.lua_pushinteger(L, ret);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int OpenMic(IntPtr L)
    {
        int ret = GVoice.OpenMic();
        LuaDLL.lua_pushinteger(L, ret);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int CloseSpeaker(IntPtr L)
    {
        int ret = GVoice.CloseSpeaker();
        LuaDLL.lua_pushinteger(L, ret);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int OpenSpeaker(IntPtr L)
    {
        int ret = GVoice.OpenSpeaker();
        LuaDLL.lua_pushinteger(L, ret);
        return 1;
    }
    
    // 进行GVoice状态的更新
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int Update(IntPtr L)
    {
        GVoice.Update();
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int SetJoinRoomHandler(IntPtr L)
    {
        // Pins the function at argument 1 in the registry, and releases the one it replaces.
        LuaDLL.lua_pushvalue(L, 1);
        int callbackRef = LuaDLL.luaL_ref(L, LuaIndexes.LUA_REGISTRYINDEX);
        // The old reference is released only when it was taken in the current state. A reference
        // from an earlier state is just dropped, since its number means nothing in another
        // registry.
        if (s_joinRoomState == wLua.L) {
            LuaDLL.luaL_unref(L, LuaIndexes.LUA_REGISTRYINDEX, s_joinRoomRef);
        }
        s_joinRoomRef = callbackRef;
        s_joinRoomState = wLua.L;

        // The delegate captures callbackRef, so each handler calls the function that was pinned
        // when it was set.
        GVoice.JoinRoomHandler handler = (code, room, id) => {
            // Lua为空就不再回调
            if (wLua.L == null) {
                return;
            }

            // Pushes the pinned function, then code, room and id, so the Lua function receives
            // them as its three arguments.
            LuaDLL.lua_rawgeti(L, LuaIndexes.LUA_REGISTRYINDEX, callbackRef);
            LuaDLL.lua_pushinteger(L, code);
            LuaDLL.lua_pushstring(L, room);
            LuaDLL.lua_pushinteger(L, id);
            wLua.L.Call(3);
        };
        GVoice.SetJoinRoomHandler(handler);
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int SetQuitRoomHandler(IntPtr L)
    {
        LuaDLL.lua_pushvalue(L, 1);
        int callbackRef = LuaDLL.luaL_ref(L, LuaIndexes.LUA_REGISTRYINDEX);
        // Same registry bookkeeping as SetJoinRoomHandler, using the quit-room reference and
        // state.
        if (s_quitRoomState == wLua.L) {
            LuaDLL.luaL_unref(L, LuaIndexes.LUA_REGISTRYINDEX, s_quitRoomRef);
        }
        s_quitRoomRef = callbackRef;
        s_quitRoomState = wLua.L;

        GVoice.QuitRoomHandler handler = (code, room, id) => {
            // Lua为空就不再回调
            if (wLua.L == null) {
                return;
            }

            // The Lua function is called back with the same three arguments as the join handler:
            // code, room and id.
            LuaDLL.lua_rawgeti(L, LuaIndexes.LUA_REGISTRYINDEX, callbackRef);
            LuaDLL.lua_pushinteger(L, code);
            LuaDLL.lua_pushstring(L, room);
            LuaDLL.lua_pushinteger(L, id);
            wLua.L.Call(3);
        };
        GVoice.SetQuitRoomHandler(handler);
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int ImproveMic(IntPtr L)
    {
        GVoice.SetImproveMic();
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int SetForeignNode(IntPtr L)
    {
        string foreignNode = LuaDLL.lua_tostring(L, 1);
        int ret = GVoice.SetForeignNode(foreignNode);
        LuaDLL.lua_pushinteger(L, ret);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int SetForeignNodeAddress(IntPtr L)
    {
        string address = LuaDLL.lua_tostring(L, 1);
        int ret = GVoice.SetForeignNodeAddress(address);
        LuaDLL.lua_pushinteger(L, ret);
        return 1;
    }


    public static void Register(IntPtr L)
    {
        // There are fifteen functions, each Lua name matching its C# method.
        Lua_funcs = new LuaInterface.LuaL_Reg[]{
            new LuaInterface.LuaL_Reg("SetOpenId", new LuaInterface.LuaCSFunction(SetOpenId)),
            new LuaInterface.LuaL_Reg("JoinTeamRoom", new LuaInterface.LuaCSFunction(JoinTeamRoom)),
            new LuaInterface.LuaL_Reg("AnchorJoinRoom", new LuaInterface.LuaCSFunction(AnchorJoinRoom)),
            new LuaInterface.LuaL_Reg("AudienceJoinRoom", new LuaInterface.LuaCSFunction(AudienceJoinRoom)),
            new LuaInterface.LuaL_Reg("QuitRoom", new LuaInterface.LuaCSFunction(QuitRoom)),
            new LuaInterface.LuaL_Reg("CloseMic", new LuaInterface.LuaCSFunction(CloseMic)),
            new LuaInterface.LuaL_Reg("OpenMic", new LuaInterface.LuaCSFunction(OpenMic)),
            new LuaInterface.LuaL_Reg("CloseSpeaker", new LuaInterface.LuaCSFunction(CloseSpeaker)),
            new LuaInterface.LuaL_Reg("OpenSpeaker", new LuaInterface.LuaCSFunction(OpenSpeaker)),
            new LuaInterface.LuaL_Reg("Update", new LuaInterface.LuaCSFunction(Update)),
            new LuaInterface.LuaL_Reg("SetJoinRoomHandler", new LuaInterface.LuaCSFunction(SetJoinRoomHandler)),
            new LuaInterface.LuaL_Reg("SetQuitRoomHandler", new LuaInterface.LuaCSFunction(SetQuitRoomHandler)),
            new LuaInterface.LuaL_Reg("ImproveMic", new LuaInterface.LuaCSFunction(ImproveMic)),
            new LuaInterface.LuaL_Reg("SetForeignNode", new LuaInterface.LuaCSFunction(SetForeignNode)),
            new LuaInterface.LuaL_Reg("SetForeignNodeAddress", new LuaInterface.LuaCSFunction(SetForeignNodeAddress)),
        };

        LuaInterface.LuaL_Reg.LuaL_SetFuncs(L, "GVoice", Lua_funcs);
    }
}
