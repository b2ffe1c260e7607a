/*
 * Lets Lua scripts read and write the panel and simpleControl members of a UIWrapAdjust, call its
 * static IsPosInView and IsInView tests, and register a visibility callback. The accessors and
 * SetCBWhenVisible take the object as argument 1 and raise a Lua error when it is missing or of
 * another type; the static tests take no instance. Register gathers the functions into
 * mtUIWrapAdjust and builds mtpUIWrapAdjust around it. SetMtLink must come after Register: it
 * chains that table to mtpMonoBehaviour and publishes the UIWrapAdjust global.
 */
using LuaInterface;
using System;
using System.Collections.Generic;
using UnityEngine;
namespace LuaInterface
{
    public class LuaUIWrapAdjust
    {
        public static readonly Dictionary<long, object> objs = LuaStatic.objs;
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int get_panel(IntPtr L)
        {
            UIWrapAdjust obj = Funcs.GetObj(L, 1) as UIWrapAdjust;
            // Funcs.GetObj with "as" yields null both for a missing object and for one of another
            // type. Both cases are reported through LuaStatic.traceback and raised as a Lua error.
            if (obj == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            // A null panel is still pushed through addGameObject2Lua, with an empty type name, so
            // the getter returns exactly one value either way.
            if (obj.panel == null)
            {
                LuaStatic.addGameObject2Lua(L, null, string.Empty);
            }
            else
            {
                LuaStatic.addGameObject2Lua(L, obj.panel, "UIPanel");
            }
            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int set_panel(IntPtr L)
        {
            UIWrapAdjust obj = Funcs.GetObj(L, 1) as UIWrapAdjust;
            if (obj == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            UIPanel panel = null;
            if (LuaDLL.lua_isnil(L, 2))
            {
                panel = null;
            }
            else
            {
                panel = (UIPanel)Funcs.GetObj(L, 2);
            }
            obj.panel = panel;
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int get_simpleControl(IntPtr L)
        {
            UIWrapAdjust obj = Funcs.GetObj(L, 1) as UIWrapAdjust;
            if (obj == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            LuaDLL.lua_pushboolean(L, obj.simpleControl);
            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int set_simpleControl(IntPtr L)
        {
            UIWrapAdjust obj = Funcs.GetObj(L, 1) as UIWrapAdjust;
            if (obj == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            // Lua truthiness applies here: only nil and false give false, so passing 0 from Lua
            // turns simpleControl on.
            obj.simpleControl = LuaDLL.lua_toboolean(L, 2);
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int IsPosInView(IntPtr L)
        {
            // This static test takes no instance. Argument 1 is the panel (nil allowed) and
            // argument 2 the position, so from Lua it must be called with a dot, not a colon.
            UIPanel panel = null;
            if (LuaDLL.lua_isnil(L, 1))
            {
                panel = null;
            }
            else
            {
                panel = (UIPanel)Funcs.GetObj(L, 1);
            }
            Vector3 position = LuaStatic.ReadVector3FromLua(L, 2);
            LuaDLL.lua_pushboolean(L, UIWrapAdjust.IsPosInView(panel, position));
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
            // Either argument may be nil and is then passed on as null; how a null panel or object
            // is judged is left to UIWrapAdjust.IsInView.
            GameObject go = null;
            if (LuaDLL.lua_isnil(L, 2))
            {
                go = null;
            }
            else
            {
                go = (GameObject)Funcs.GetObj(L, 2);
            }
            LuaDLL.lua_pushboolean(L, UIWrapAdjust.IsInView(panel, go));
            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int get_isnil(IntPtr L)
        {
            IntPtr ptr = LuaDLL.lua_touserdata(L, 1);
            UIWrapAdjust obj = null;
            object o = null;
            if (objs.TryGetValue(ptr.ToInt64(), out o))
            {
                obj = (UIWrapAdjust)o;
                LuaDLL.lua_pushboolean(L, obj == null);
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
            // This new table gets the method table as __index and is stored as mtpUIWrapAdjust, so
            // values given it as metatable find these functions. The final pop leaves the stack as
            // it was on entry.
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
            // Gives mtUIWrapAdjust the metatable mtpMonoBehaviour, so keys missing here are looked
            // up through that table's __index. If that global is nil, no chain is made.
            LuaDLL.lua_setmetatable(L, -2);
            LuaDLL.lua_newtable(L);
            LuaDLL.lua_pushstring(L, "UIWrapAdjust");
            LuaDLL.lua_setfield(L, -2, "name");
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(LuaStatic.GameObjectGC));
            LuaDLL.lua_setfield(L, -2, "__gc");
            // The stack is now [methods, class, meta]. Each pushvalue(-4) below copies the next of
            // these three as the stack grows, so createcstable receives them in that order. On
            // success, pcall with 0 results leaves the three in place.
            LuaDLL.lua_newtable(L);
            LuaDLL.lua_getglobal(L, "createcstable");
            LuaDLL.lua_pushvalue(L, -4);
            LuaDLL.lua_pushvalue(L, -4);
            LuaDLL.lua_pushvalue(L, -4);
            LuaDLL.lua_pcall(L, 3, 0, 0);
            // Sets meta as the class table's metatable, publishes the class table as the global
            // UIWrapAdjust and pops the method table.
            LuaDLL.lua_setmetatable(L, -2);
            LuaDLL.lua_setglobal(L, "UIWrapAdjust");
            LuaDLL.lua_pop(L, 1);
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int SetCBWhenVisible(IntPtr L)
        {
            UIWrapAdjust obj = Funcs.GetObj(L, 1) as UIWrapAdjust;
            if (obj == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            // luaL_ref pops the copied argument, stores it in the registry and returns an integer
            // reference, while argument 2 itself stays on the stack. A nil argument yields
            // LUA_REFNIL and stores nothing. The stored value stays reachable until luaL_unref is
            // called, and obj receives the only copy of that integer.
            LuaDLL.lua_pushvalue(L, 2);
            int luaRef = LuaDLL.luaL_ref(L, LuaIndexes.LUA_REGISTRYINDEX);
            obj.SetCBWhenVisible(luaRef);
            return 0;
        }
    }
}
