/*
 * Lets Lua scripts read and write itemSize and cullContent on a UIWrapContent and trigger its
 * SortBasedOnScrollMovement, SortAlphabetically and WrapContent methods. Every function except
 * get_isnil takes the object as argument 1 and raises a Lua error if it is missing or of another
 * type; the action methods return nothing to Lua. Register collects the functions into the global
 * mtUIWrapContent and builds mtpUIWrapContent with that table as __index. SetMtLink must follow
 * Register: it chains to mtpMonoBehaviour and publishes the global UIWrapContent table with its
 * name and __gc fields.
 */
using LuaInterface;
using System;
using System.Collections.Generic;
using UnityEngine;
namespace LuaInterface
{
    public class LuaUIWrapContent
    {
        public static readonly Dictionary<long, object> objs = LuaStatic.objs;
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int get_itemSize(IntPtr L)
        {
            UIWrapContent obj = Funcs.GetObj(L, 1) as UIWrapContent;
            // The null check covers both an unknown object and one that is not a UIWrapContent,
            // since the lookup uses "as".
            if (obj == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            // Getters push one value and return 1, the count of Lua results; setters and the
            // action wrappers return 0.
            LuaDLL.lua_pushinteger(L, obj.itemSize);
            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int set_itemSize(IntPtr L)
        {
            UIWrapContent obj = Funcs.GetObj(L, 1) as UIWrapContent;
            if (obj == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            // lua_tointeger converts a numeric string such as "40" to 40 and gives 0 for a value
            // that is not a number. A wrong argument therefore sets itemSize to 0 rather than
            // failing.
            obj.itemSize = LuaDLL.lua_tointeger(L, 2);
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int get_cullContent(IntPtr L)
        {
            UIWrapContent obj = Funcs.GetObj(L, 1) as UIWrapContent;
            if (obj == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            LuaDLL.lua_pushboolean(L, obj.cullContent);
            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int set_cullContent(IntPtr L)
        {
            UIWrapContent obj = Funcs.GetObj(L, 1) as UIWrapContent;
            if (obj == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            // Only nil and false clear cullContent; any other Lua value, 0 included, sets it.
            obj.cullContent = LuaDLL.lua_toboolean(L, 2);
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int SortBasedOnScrollMovement(IntPtr L)
        {
            UIWrapContent obj = Funcs.GetObj(L, 1) as UIWrapContent;
            if (obj == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            // Calls straight through with no arguments beyond the object; anything extra passed
            // from Lua is ignored.
            obj.SortBasedOnScrollMovement();
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int SortAlphabetically(IntPtr L)
        {
            UIWrapContent obj = Funcs.GetObj(L, 1) as UIWrapContent;
            if (obj == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            obj.SortAlphabetically();
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int WrapContent(IntPtr L)
        {
            UIWrapContent obj = Funcs.GetObj(L, 1) as UIWrapContent;
            if (obj == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            // Like the sort wrappers, this is a pass-through: the wrapping itself runs in
            // UIWrapContent.WrapContent, and nothing is pushed back.
            obj.WrapContent();
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int get_isnil(IntPtr L)
        {
            IntPtr ptr = LuaDLL.lua_touserdata(L, 1);
            UIWrapContent content = null;
            object o = null;
            // An address not found in objs reports nil, as does an entry that compares equal to
            // null.
            if (objs.TryGetValue(ptr.ToInt64(), out o))
            {
                content = (UIWrapContent)o;
                LuaDLL.lua_pushboolean(L, content == null);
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
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(LuaUIWrapContent.get_itemSize));
            LuaDLL.lua_setfield(L, -2, "get_itemSize");
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(LuaUIWrapContent.set_itemSize));
            LuaDLL.lua_setfield(L, -2, "set_itemSize");
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(LuaUIWrapContent.get_cullContent));
            LuaDLL.lua_setfield(L, -2, "get_cullContent");
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(LuaUIWrapContent.set_cullContent));
            LuaDLL.lua_setfield(L, -2, "set_cullContent");
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(LuaUIWrapContent.SortBasedOnScrollMovement));
            LuaDLL.lua_setfield(L, -2, "SortBasedOnScrollMovement");
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(LuaUIWrapContent.SortAlphabetically));
            LuaDLL.lua_setfield(L, -2, "SortAlphabetically");
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(LuaUIWrapContent.WrapContent));
            LuaDLL.lua_setfield(L, -2, "WrapContent");
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(LuaUIWrapContent.get_isnil));
            LuaDLL.lua_setfield(L, -2, "get_isnil");
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(LuaStatic.removeGameObjectFrameCache));
            LuaDLL.lua_setfield(L, -2, "unbind");
            // Publishes the method table as mtUIWrapContent while keeping it on the stack for the
            // __index table built next. The pop afterwards restores the stack.
            LuaDLL.lua_pushvalue(L, -1);
            LuaDLL.lua_setglobal(L, "mtUIWrapContent");
            LuaDLL.lua_newtable(L);
            LuaDLL.lua_pushvalue(L, -2);
            LuaDLL.lua_setfield(L, -2, "__index");
            LuaDLL.lua_setglobal(L, "mtpUIWrapContent");
            LuaDLL.lua_pop(L, 1);
        }

        public static void SetMtLink(IntPtr L)
        {
            LuaDLL.lua_getglobal(L, "mtUIWrapContent");
            LuaDLL.lua_getglobal(L, "mtpMonoBehaviour");
            // Links mtUIWrapContent to mtpMonoBehaviour as its metatable, so keys missing here are
            // looked up there; a nil global leaves no link.
            LuaDLL.lua_setmetatable(L, -2);
            LuaDLL.lua_newtable(L);
            LuaDLL.lua_pushstring(L, "UIWrapContent");
            LuaDLL.lua_setfield(L, -2, "name");
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(LuaStatic.GameObjectGC));
            LuaDLL.lua_setfield(L, -2, "__gc");
            // The stack is [methods, class, meta] here. Each pushvalue(-4) copies the next of
            // these, so createcstable gets them in that order, and after a successful pcall the
            // three remain.
            LuaDLL.lua_newtable(L);
            LuaDLL.lua_getglobal(L, "createcstable");
            LuaDLL.lua_pushvalue(L, -4);
            LuaDLL.lua_pushvalue(L, -4);
            LuaDLL.lua_pushvalue(L, -4);
            LuaDLL.lua_pcall(L, 3, 0, 0);
            // meta becomes the class table's metatable, the class table is stored as the global
            // UIWrapContent, and the method table is popped.
            LuaDLL.lua_setmetatable(L, -2);
            LuaDLL.lua_setglobal(L, "UIWrapContent");
            LuaDLL.lua_pop(L, 1);
        }
    }
}
