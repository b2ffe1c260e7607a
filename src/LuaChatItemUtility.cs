/*
 * Exposes chat text conversions to Lua. Each entry point reads its string arguments from the Lua
 * stack, calls the matching ECChatUtility method, pushes the results back and returns how many it
 * pushed. Register lists all eight entry points under the name ECChatUtility, and SetMsgTable
 * passes two Lua tables to the C# side as registry references.
 */
using System;
using System.Collections.Generic;

using GNET.Common;
using LuaInterface;


/// <summary>
/// 聊天道具显示处理的 Lua 接口
/// </summary>
public class LuaChatItemUtility
{
    /// <summary>
    /// Kept in a static field so the delegates handed to the Lua side stay reachable after Register
    /// returns.
    /// </summary>
    internal static LuaInterface.LuaL_Reg[] Lua_funcs;

    /// <summary>
    /// Refers to the same dictionary instance as LuaStatic.objs, not a copy.
    /// </summary>
    public static readonly Dictionary<long, System.Object> objs = LuaStatic.objs;

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int PreProcessChatInput(IntPtr L)
    {
        string text = LuaDLL.lua_tostring(L, 1);
        string resultText = ECChatUtility.PreProcessChatInput(text);

        LuaDLL.lua_pushstring(L, resultText);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int InputToClient(IntPtr L)
    {
        string text = LuaDLL.lua_tostring(L, 1);
        Octets octets = null;
        // octets stays null unless ECChatUtility fills it through the ref parameter.
        string resultText = ECChatUtility.InputToClient(text, ref octets);

        LuaDLL.lua_pushstring(L, resultText);
        // There are always two results, the text and then either the Octets userdata or nil, so
        // Lua can always unpack two values.
        if (octets != null) {
            LuaStatic.addGameObject2Lua(L, octets, "Octets");
        } else {
            LuaDLL.lua_pushnil(L);
        }
        return 2;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int ServerToText(IntPtr L)
    {
        string text = LuaDLL.lua_tostring(L, 1);
        // Argument 2 is expected to be Octets userdata of the kind InputToClient pushes. If
        // LuaStatic.GetObj finds no object for it, null is passed on; an object of another type
        // makes the cast throw InvalidCastException.
        IntPtr lObjArg = LuaDLL.lua_touserdata(L, 2);

        Octets octets = null;
        System.Object obj = null;
        if (LuaStatic.GetObj(lObjArg, out obj)) {
            octets = (Octets)obj;
        }
        string converted = ECChatUtility.ServerToText(text, octets);

        LuaDLL.lua_pushstring(L, converted);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int GenerateRichText(IntPtr L)
    {
        string text = LuaDLL.lua_tostring(L, 1);
        string converted = ECChatUtility.GenerateRichText(text);

        LuaDLL.lua_pushstring(L, converted);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int GeneratePlainText(IntPtr L)
    {
        string text = LuaDLL.lua_tostring(L, 1);
        string converted = ECChatUtility.GeneratePlainText(text);

        LuaDLL.lua_pushstring(L, converted);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int ClearItem(IntPtr L) {
        string text = LuaDLL.lua_tostring(L, 1);
        string converted = ECChatUtility.ClearItem(text);

        LuaDLL.lua_pushstring(L, converted);
        return 1;
    }

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	public static int ClearItemByType(IntPtr L) {
		string text = LuaDLL.lua_tostring(L, 1);
        // Both arguments are strings and are passed on in the same order: the text first, then the
        // type.
        string type = LuaDLL.lua_tostring(L, 2);
		string converted = ECChatUtility.ClearItemByType(text, type);

		LuaDLL.lua_pushstring(L, converted);
		return 1;
	}

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int SetMsgTable(IntPtr L)
    {
        // Both arguments are checked before any registry reference is taken, so bad input leaves
        // the registry untouched. lua_error raises the error on the Lua side.
        if (!LuaDLL.lua_istable(L, 1)) {
            LuaStatic.traceback(L, "SetMsgTable #2 must be a table");
            LuaDLL.lua_error(L);
            return 1;
        }

        if (!LuaDLL.lua_istable(L, 2)) {
            LuaStatic.traceback(L, "SetMsgTable #3 must be a table");
            LuaDLL.lua_error(L);
            return 1;
        }

        // luaL_ref pops the value it references, so each table is pushed again first and the
        // arguments themselves stay on the stack.
        LuaDLL.lua_pushvalue(L, 1);
        int keyRef = LuaDLL.luaL_ref(L, LuaIndexes.LUA_REGISTRYINDEX);

        LuaDLL.lua_pushvalue(L, 2);
        int valRef = LuaDLL.luaL_ref(L, LuaIndexes.LUA_REGISTRYINDEX);

        // Both tables stay pinned in the registry until the next call replaces them. ECChatUtility
        // receives only the two reference numbers.
        ECChatUtility.SetMsgTable(keyRef, valRef);

        return 0;
    }

    public static void Register(IntPtr L) {
        // There are eight functions, and each Lua name matches its C# method.
        Lua_funcs = new LuaInterface.LuaL_Reg[]{
			new LuaInterface.LuaL_Reg("PreProcessChatInput", new LuaInterface.LuaCSFunction(PreProcessChatInput)), 
			new LuaInterface.LuaL_Reg("InputToClient", new LuaInterface.LuaCSFunction(InputToClient)), 
			new LuaInterface.LuaL_Reg("ServerToText", new LuaInterface.LuaCSFunction(ServerToText)), 
			new LuaInterface.LuaL_Reg("GenerateRichText", new LuaInterface.LuaCSFunction(GenerateRichText)), 
            new LuaInterface.LuaL_Reg("GeneratePlainText", new LuaInterface.LuaCSFunction(GeneratePlainText)), 
            new LuaInterface.LuaL_Reg("ClearItem", new LuaInterface.LuaCSFunction(ClearItem)), 
			new LuaInterface.LuaL_Reg("ClearItemByType", new LuaInterface.LuaCSFunction(ClearItemByType)), 
            new LuaInterface.LuaL_Reg("SetMsgTable", new LuaInterface.LuaCSFunction(SetMsgTable))
        };

        // The Lua-side name given is ECChatUtility, the same as the C# class these functions
        // forward to.
        LuaInterface.LuaL_Reg.LuaL_SetFuncs(L, "ECChatUtility", Lua_funcs);
    }
}
