/*
 * Exposes a WDE.WDrama component to Lua with an identity string property, a ReleaseResource call
 * and a nil check. The accessors and ReleaseResource take the object as argument 1 and raise a Lua
 * error when it is missing or not a WDrama. Register builds the global mtWDrama and mtpWDrama
 * tables. SetMtLink relies on them: it chains mtWDrama to mtpMonoBehaviour and publishes the
 * global WDrama table.
 */
using LuaInterface;
using System;
using System.Collections.Generic;
using UnityEngine;
namespace LuaInterface
{
    public class LuaWDrama
    {
        public static readonly Dictionary<long, object> objs = LuaStatic.objs;
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int get_identity(IntPtr L)
        {
            WDE.WDrama obj = Funcs.GetObj(L, 1) as WDE.WDrama;
            // Because of the "as" lookup, a missing object and one of another type fail the same
            // way, through traceback and lua_error.
            if (obj == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            LuaDLL.lua_pushstring(L, obj.identity);
            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int set_identity(IntPtr L)
        {
            WDE.WDrama obj = Funcs.GetObj(L, 1) as WDE.WDrama;
            if (obj == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            obj.identity = LuaDLL.lua_tostring(L, 2);
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int ReleaseResource(IntPtr L)
        {
            WDE.WDrama obj = Funcs.GetObj(L, 1) as WDE.WDrama;
            if (obj == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            // A pure pass-through: WDrama.ReleaseResource decides what is released, and Lua gets
            // no result.
            obj.ReleaseResource();
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int get_isnil(IntPtr L)
        {
            IntPtr ptr = LuaDLL.lua_touserdata(L, 1);
            WDE.WDrama drama = null;
            object o = null;
            // An unknown userdata address, or a stored entry that compares equal to null, reports
            // nil to Lua.
            if (objs.TryGetValue(ptr.ToInt64(), out o))
            {
                drama = (WDE.WDrama)o;
                LuaDLL.lua_pushboolean(L, drama == null);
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
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(LuaWDrama.get_identity));
            LuaDLL.lua_setfield(L, -2, "get_identity");
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(LuaWDrama.set_identity));
            LuaDLL.lua_setfield(L, -2, "set_identity");
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(LuaWDrama.ReleaseResource));
            LuaDLL.lua_setfield(L, -2, "ReleaseResource");
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(LuaWDrama.get_isnil));
            LuaDLL.lua_setfield(L, -2, "get_isnil");
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(LuaStatic.removeGameObjectFrameCache));
            LuaDLL.lua_setfield(L, -2, "unbind");
            // Keeps the method table on the stack after storing it as mtWDrama, so it can be set
            // as __index of mtpWDrama; the final pop restores the stack.
            LuaDLL.lua_pushvalue(L, -1);
            LuaDLL.lua_setglobal(L, "mtWDrama");
            LuaDLL.lua_newtable(L);
            LuaDLL.lua_pushvalue(L, -2);
            LuaDLL.lua_setfield(L, -2, "__index");
            LuaDLL.lua_setglobal(L, "mtpWDrama");
            LuaDLL.lua_pop(L, 1);
        }

        public static void SetMtLink(IntPtr L)
        {
            LuaDLL.lua_getglobal(L, "mtWDrama");
            LuaDLL.lua_getglobal(L, "mtpMonoBehaviour");
            // mtpMonoBehaviour becomes the metatable of mtWDrama, so keys not found here are
            // looked up through it; a nil global leaves no link.
            LuaDLL.lua_setmetatable(L, -2);
            LuaDLL.lua_newtable(L);
            LuaDLL.lua_pushstring(L, "WDrama");
            LuaDLL.lua_setfield(L, -2, "name");
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(LuaStatic.GameObjectGC));
            LuaDLL.lua_setfield(L, -2, "__gc");
            // With [methods, class, meta] on the stack, each pushvalue(-4) copies the next table,
            // so createcstable gets all three in order. A successful pcall with 0 results leaves
            // them in place.
            LuaDLL.lua_newtable(L);
            LuaDLL.lua_getglobal(L, "createcstable");
            LuaDLL.lua_pushvalue(L, -4);
            LuaDLL.lua_pushvalue(L, -4);
            LuaDLL.lua_pushvalue(L, -4);
            LuaDLL.lua_pcall(L, 3, 0, 0);
            LuaDLL.lua_setmetatable(L, -2);
            LuaDLL.lua_setglobal(L, "WDrama");
            LuaDLL.lua_pop(L, 1);
        }
    }
}
