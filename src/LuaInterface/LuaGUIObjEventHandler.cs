/*
 * Each binding resolves Lua argument 1 through GetHandler and reads the event name from argument 2
 * with lua_tostring. It raises a Lua error with a traceback when argument 1 is not a GameObject.
 * AddHandler and RemoveHandler copy argument 3 to the top of the stack before calling into
 * GUIObjEventHandler; HasEvent uses only the name.
 */
using System;
using UnityEngine;

namespace LuaInterface
{
    /// <summary>
    /// Lua binding for GUIObjEventHandler: the table GUIObjEventHandler with AddHandler(go, name, fn),
    /// RemoveHandler(go, name, fn) and HasEvent(go, name). The handler component is added to the
    /// GameObject on first use.
    /// </summary>
    public class LuaGUIObjEventHandler
    {
        internal static LuaL_Reg[] Lua_funcs;

        private static GUIObjEventHandler GetHandler(IntPtr L)
        {
            GameObject go = Funcs.GetObj(L, 1) as GameObject;
            // The as cast gives null for any other object, and Unity's == overload also treats a
            // destroyed GameObject as null.
            if (go == null)
            {
                return null;
            }
            // Because of this lookup, even HasEvent adds a GUIObjEventHandler to a GameObject that
            // had none.
            GUIObjEventHandler handler = go.GetComponent<GUIObjEventHandler>();
            if (handler == null)
            {
                handler = go.AddComponent<GUIObjEventHandler>();
            }
            return handler;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int AddHandler(IntPtr L)
        {
            GUIObjEventHandler handler = GetHandler(L);
            if (handler == null)
            {
                LuaStatic.traceback(L, "AddHandler: param 1 must be gameobject");
                LuaDLL.lua_error(L);
                return 1;
            }
            // The handler takes the function from the top of the stack.
            LuaDLL.lua_pushvalue(L, 3);
            // A name argument that is neither a string nor a number reaches AddHandler as null.
            handler.AddHandler(LuaDLL.lua_tostring(L, 2));
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int RemoveHandler(IntPtr L)
        {
            GUIObjEventHandler handler = GetHandler(L);
            if (handler == null)
            {
                LuaStatic.traceback(L, "RemoveHandler: param 1 must be gameobject");
                LuaDLL.lua_error(L);
                return 1;
            }
            // As in AddHandler, the function must be on top when RemoveHandler runs; its boolean
            // result is returned to Lua.
            LuaDLL.lua_pushvalue(L, 3);
            bool found = handler.RemoveHandler(LuaDLL.lua_tostring(L, 2));
            LuaDLL.lua_pushboolean(L, found);
            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int HasEvent(IntPtr L)
        {
            GUIObjEventHandler handler = GetHandler(L);
            if (handler == null)
            {
                LuaStatic.traceback(L, "HasEvent: param 1 must be gameobject");
                LuaDLL.lua_error(L);
                return 1;
            }
            LuaDLL.lua_pushboolean(L, handler.HasEvent(LuaDLL.lua_tostring(L, 2)));
            return 1;
        }

        public static void Register(IntPtr L)
        {
            Lua_funcs = new LuaL_Reg[]{
                new LuaL_Reg("AddHandler", new LuaCSFunction(AddHandler)),
                new LuaL_Reg("RemoveHandler", new LuaCSFunction(RemoveHandler)),
                new LuaL_Reg("HasEvent", new LuaCSFunction(HasEvent))
            };

            // Lua sees these functions in the GUIObjEventHandler table.
            LuaL_Reg.LuaL_SetFuncs(L, "GUIObjEventHandler", Lua_funcs);
        }
    }
}
