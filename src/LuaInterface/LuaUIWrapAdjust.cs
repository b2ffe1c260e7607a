using LuaInterface;
using System;
using System.Collections.Generic;
using UnityEngine;
namespace LuaInterface
{
    using System;
    /// <summary>
    /// Lua binding for UIWrapAdjust. It follows the same Register, then SetMtLink, order as the
    /// other bindings.
    /// </summary>
    public class LuaUIWrapAdjust
    {
        public static readonly Dictionary<long, object> objs = LuaStatic.objs;
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int get_panel(IntPtr L)
        {
            UIWrapAdjust user = Funcs.GetObj(L, 1) as UIWrapAdjust;
            // A missing object or a destroyed component raises a Lua error with a traceback.
            // lua_error does not return normally, so the return after it is never reached.
            if (!(user != null))
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            if (user.panel == null)
            {
                // A null panel is still handed to addGameObject2Lua with an empty type name, so
                // Lua always receives one result.
                LuaStatic.addGameObject2Lua(L, null, string.Empty);
            }
            else
            {
                LuaStatic.addGameObject2Lua(L, user.panel, "UIPanel");
            }
            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int set_panel(IntPtr L)
        {
            UIWrapAdjust user = Funcs.GetObj(L, 1) as UIWrapAdjust;
            if (!(user != null))
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            UIPanel panel = null;
            // An explicit nil clears the panel. Any other value is cast to UIPanel, and a wrong
            // type throws InvalidCastException.
            if (LuaDLL.lua_isnil(L, 2))
            {
                panel = null;
            }
            else
            {
                panel = (UIPanel)Funcs.GetObj(L, 2);
            }
            user.panel = panel;
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int get_simpleControl(IntPtr L)
        {
            UIWrapAdjust user = Funcs.GetObj(L, 1) as UIWrapAdjust;
            if (!(user != null))
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            LuaDLL.lua_pushboolean(L, user.simpleControl);
            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int set_simpleControl(IntPtr L)
        {
            UIWrapAdjust user = Funcs.GetObj(L, 1) as UIWrapAdjust;
            if (!(user != null))
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            // lua_toboolean follows Lua truthiness, so only nil and false give false, while 0
            // gives true.
            user.simpleControl = LuaDLL.lua_toboolean(L, 2);
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int IsPosInView(IntPtr L)
        {
            UIPanel panel = null;
            if (LuaDLL.lua_isnil(L, 1))
            {
                panel = null;
            }
            else
            {
                panel = (UIPanel)Funcs.GetObj(L, 1);
            }
            Vector3 position = new Vector3();
            Vector3 vector2 = new Vector3();
            vector2 = LuaStatic.ReadVector3FromLua(L, 2);
            position = vector2;
            bool flag = UIWrapAdjust.IsPosInView(panel, position);
            LuaDLL.lua_pushboolean(L, flag);
            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int IsInView(IntPtr L)
        {
            UIPanel panel = null;
            if (LuaDLL.lua_isnil(L, 1))
            {
                panel = null;
            }
            else
            {
                panel = (UIPanel)Funcs.GetObj(L, 1);
            }
            GameObject obj2 = null;
            if (LuaDLL.lua_isnil(L, 2))
            {
                obj2 = null;
            }
            else
            {
                obj2 = (GameObject)Funcs.GetObj(L, 2);
            }
            bool flag = UIWrapAdjust.IsInView(panel, obj2);
            LuaDLL.lua_pushboolean(L, flag);
            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int get_isnil(IntPtr L)
        {
            IntPtr ptr = LuaDLL.lua_touserdata(L, 1);
            UIWrapAdjust user = null;
            object obj2 = null;
            if (objs.TryGetValue(ptr.ToInt64(), out obj2))
            {
                user = (UIWrapAdjust)obj2;
                LuaDLL.lua_pushboolean(L, user == null);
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
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(LuaUIWrapAdjust.get_panel));
            LuaDLL.lua_setfield(L, -2, "get_panel");
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(LuaUIWrapAdjust.set_panel));
            LuaDLL.lua_setfield(L, -2, "set_panel");
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(LuaUIWrapAdjust.get_simpleControl));
            LuaDLL.lua_setfield(L, -2, "get_simpleControl");
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(LuaUIWrapAdjust.set_simpleControl));
            LuaDLL.lua_setfield(L, -2, "set_simpleControl");
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(LuaUIWrapAdjust.IsPosInView));
            LuaDLL.lua_setfield(L, -2, "IsPosInView");
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(LuaUIWrapAdjust.IsInView));
            LuaDLL.lua_setfield(L, -2, "IsInView");
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(LuaUIWrapAdjust.get_isnil));
            LuaDLL.lua_setfield(L, -2, "get_isnil");
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(LuaStatic.removeGameObjectFrameCache));
            LuaDLL.lua_setfield(L, -2, "unbind");
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(LuaUIWrapAdjust.SetCBWhenVisible));
            LuaDLL.lua_setfield(L, -2, "SetCBWhenVisible");
            LuaDLL.lua_pushvalue(L, -1);
            LuaDLL.lua_setglobal(L, "mtUIWrapAdjust");
            LuaDLL.lua_newtable(L);
            LuaDLL.lua_pushvalue(L, -2);
            LuaDLL.lua_setfield(L, -2, "__index");
            LuaDLL.lua_setglobal(L, "mtpUIWrapAdjust");
            LuaDLL.lua_pop(L, 1);
        }

        public static void SetMtLink(IntPtr L)
        {
            LuaDLL.lua_getglobal(L, "mtUIWrapAdjust");
            LuaDLL.lua_getglobal(L, "mtpMonoBehaviour");
            LuaDLL.lua_setmetatable(L, -2);
            LuaDLL.lua_newtable(L);
            LuaDLL.lua_pushstring(L, "UIWrapAdjust");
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
            LuaDLL.lua_setglobal(L, "UIWrapAdjust");
            LuaDLL.lua_pop(L, 1);
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int SetCBWhenVisible(IntPtr L)
        {
            UIWrapAdjust user = Funcs.GetObj(L, 1) as UIWrapAdjust;
            if (!(user != null))
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            // The copy of argument 2 is stored in the registry, and its integer ref is handed to
            // the component. The ref stays alive until someone calls luaL_unref, so a repeated
            // call creates a new ref each time.
            LuaDLL.lua_pushvalue(L, 2);
            // If argument 2 is nil, luaL_ref returns LUA_REFNIL rather than a fresh ref.
            int item = LuaDLL.luaL_ref(L, LuaIndexes.LUA_REGISTRYINDEX);
            user.SetCBWhenVisible(item);
            return 0;
        }
    }
}
