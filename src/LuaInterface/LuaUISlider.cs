/*
 * Exposes a UISlider to Lua: getters and setters for sliderValue and inverted, plus get_isnil,
 * each taking its target from stack slot 1 through Funcs.GetObj. Register publishes the method
 * table mtUISlider and the proxy mtpUISlider. SetMtLink, run afterwards, chains lookups to
 * mtpUIProgressBar and publishes the global UISlider.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace LuaInterface
{
    public class LuaUISlider
    {


        /// <summary>
        /// Same dictionary instance as LuaStatic.objs, keyed by userdata address; get_isnil is its
        /// only reader in this class.
        /// </summary>
        public static readonly System.Collections.Generic.Dictionary<long, object> objs = LuaStatic.objs;

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int get_sliderValue(IntPtr L)
        {
            UISlider obj = Funcs.GetObj(L, 1) as UISlider;
            // Anything GetObj returns that isn't a UISlider becomes null through the as-cast.
            // lua_error then raises the value on top of the stack, and the return only completes
            // the C# path.
            if (obj == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            LuaDLL.lua_pushnumber(L, obj.sliderValue);
            return 1;
        }
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int set_sliderValue(IntPtr L)
        {
            UISlider obj = Funcs.GetObj(L, 1) as UISlider;
            if (obj == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            // lua_tonumber yields 0 for a non-numeric argument, so nil sets sliderValue to 0,
            // while "0.25" is converted to 0.25f.
            obj.sliderValue = (Single)LuaDLL.lua_tonumber(L, 2);
            return 0;
        }
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int get_inverted(IntPtr L)
        {
            UISlider obj = Funcs.GetObj(L, 1) as UISlider;
            if (obj == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            LuaDLL.lua_pushboolean(L, obj.inverted);
            return 1;
        }
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int set_inverted(IntPtr L)
        {
            UISlider obj = Funcs.GetObj(L, 1) as UISlider;
            if (obj == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            // lua_toboolean is false only for nil and false, so passing 0 sets inverted to true
            // and omitting the value sets it to false.
            obj.inverted = LuaDLL.lua_toboolean(L, 2);
            return 0;
        }
        /// <summary>
        /// Pushes true when the slot-1 userdata address has no entry in objs or the entry is null.
        /// It reports this rather than raising the nullobj error.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int get_isnil(IntPtr L)
        {
            IntPtr p = LuaDLL.lua_touserdata(L, 1);
            UISlider obj = null;
            object o = null;
            if (objs.TryGetValue(p.ToInt64(), out o))
            {
                obj = (UISlider)o;
                LuaDLL.lua_pushboolean(L, obj == null);
            }
            else
            {
                LuaDLL.lua_pushboolean(L, true);
            }
            return 1;
        }
        /// <summary>
        /// Stack-neutral: the method table is duplicated into global mtUISlider, set as __index of
        /// a new table published as mtpUISlider, then popped.
        /// </summary>
        public static void Register(IntPtr L)
        {
            LuaDLL.lua_newtable(L);
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(get_sliderValue));
            LuaDLL.lua_setfield(L, -2, "get_sliderValue");

            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(set_sliderValue));
            LuaDLL.lua_setfield(L, -2, "set_sliderValue");

            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(get_inverted));
            LuaDLL.lua_setfield(L, -2, "get_inverted");

            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(set_inverted));
            LuaDLL.lua_setfield(L, -2, "set_inverted");
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(get_isnil));
            LuaDLL.lua_setfield(L, -2, "get_isnil");

            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(LuaStatic.removeGameObjectFrameCache));
            LuaDLL.lua_setfield(L, -2, "unbind");
            LuaDLL.lua_pushvalue(L, -1);
            LuaDLL.lua_setglobal(L, "mtUISlider");

            LuaDLL.lua_newtable(L);
            LuaDLL.lua_pushvalue(L, -2);
            LuaDLL.lua_setfield(L, -2, "__index");
            LuaDLL.lua_setglobal(L, "mtpUISlider");
            LuaDLL.lua_pop(L, 1);
        }

        /// <summary>
        /// mtpUIProgressBar must already be a global, so whatever creates it has to run before
        /// this; otherwise the method table gets no metatable. createcstable receives (method
        /// table, class table, empty table), and the empty table then becomes the metatable of the
        /// class table stored as global UISlider.
        /// </summary>
        public static void SetMtLink(IntPtr L)
        {
            LuaDLL.lua_getglobal(L, "mtUISlider");
            LuaDLL.lua_getglobal(L, "mtpUIProgressBar");
            LuaDLL.lua_setmetatable(L, -2);
            LuaDLL.lua_newtable(L);

            LuaDLL.lua_pushstring(L, "UISlider");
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
            LuaDLL.lua_setglobal(L, "UISlider");
            LuaDLL.lua_pop(L, 1);

        }
    }
}
