/*
 * Exposes UIWidgetContainer objects to Lua with only a nil check and an unbind entry, using the
 * same two-step setup as the other wrappers here. Register builds the method table, publishes it
 * as the global mtUIWidgetContainer and builds mtpUIWidgetContainer, whose __index is that table.
 * SetMtLink reads mtUIWidgetContainer, so Register must have run first; it then chains that table
 * to mtpMonoBehaviour and creates the global UIWidgetContainer table.
 */
using LuaInterface;
using System;
using System.Collections.Generic;
using UnityEngine;
namespace LuaInterface
{
    public class LuaUIWidgetContainer
    {
        /// <summary>
        /// This is the same dictionary instance as LuaStatic.objs, keyed by userdata address, so
        /// lookups here see whatever LuaStatic stores in it.
        /// </summary>
        public static readonly Dictionary<long, object> objs = LuaStatic.objs;
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int get_isnil(IntPtr L)
        {
            IntPtr ptr = LuaDLL.lua_touserdata(L, 1);
            UIWidgetContainer container = null;
            object o = null;
            // An address missing from objs reports nil, including the zero address read when
            // argument 1 is not userdata. A present entry reports nil only if it compares equal to
            // null.
            if (objs.TryGetValue(ptr.ToInt64(), out o))
            {
                container = (UIWidgetContainer)o;
                LuaDLL.lua_pushboolean(L, container == null);
            }
            else
            {
                LuaDLL.lua_pushboolean(L, true);
            }
            return 1;
        }

        public static void Register(IntPtr L)
        {
            LuaDLL.lua_newtable(L);
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(LuaUIWidgetContainer.get_isnil));
            LuaDLL.lua_setfield(L, -2, "get_isnil");
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(LuaStatic.removeGameObjectFrameCache));
            LuaDLL.lua_setfield(L, -2, "unbind");
            LuaDLL.lua_pushvalue(L, -1);
            LuaDLL.lua_setglobal(L, "mtUIWidgetContainer");
            LuaDLL.lua_newtable(L);
            LuaDLL.lua_pushvalue(L, -2);
            LuaDLL.lua_setfield(L, -2, "__index");
            LuaDLL.lua_setglobal(L, "mtpUIWidgetContainer");
            LuaDLL.lua_pop(L, 1);
        }

        public static void SetMtLink(IntPtr L)
        {
            LuaDLL.lua_getglobal(L, "mtUIWidgetContainer");
            LuaDLL.lua_getglobal(L, "mtpMonoBehaviour");
            LuaDLL.lua_setmetatable(L, -2);
            LuaDLL.lua_newtable(L);
            LuaDLL.lua_pushstring(L, "UIWidgetContainer");
            LuaDLL.lua_setfield(L, -2, "name");
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(LuaStatic.GameObjectGC));
            LuaDLL.lua_setfield(L, -2, "__gc");
            LuaDLL.lua_newtable(L);
            LuaDLL.lua_getglobal(L, "createcstable");
            LuaDLL.lua_pushvalue(L, -4);
            LuaDLL.lua_pushvalue(L, -4);
            LuaDLL.lua_pushvalue(L, -4);
            LuaDLL.lua_pcall(L, 3, 0, 0);
            LuaDLL.lua_setmetatable(L, -2);
            LuaDLL.lua_setglobal(L, "UIWidgetContainer");
            LuaDLL.lua_pop(L, 1);
        }
    }
}
