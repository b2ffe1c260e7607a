/*
 * Exposes a UISnapshotPoint to Lua with getters and setters for isOrthographic, nearClip, farClip,
 * fieldOfView and orthoSize, plus get_isnil. Every accessor resolves its target from stack slot 1
 * through Funcs.GetObj and raises a Lua error if it is not a UISnapshotPoint; setters read the new
 * value from slot 2. Register publishes the method table mtUISnapshotPoint and the proxy
 * mtpUISnapshotPoint. SetMtLink, called after it and after mtpMonoBehaviour exists, chains lookups
 * to that table and publishes the global UISnapshotPoint.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace LuaInterface
{
    public class LuaUISnapshotPoint
    {


        /// <summary>
        /// Same dictionary instance as LuaStatic.objs, captured at class initialization and keyed
        /// by userdata address; only get_isnil reads it.
        /// </summary>
        public static readonly System.Collections.Generic.Dictionary<long, object> objs = LuaStatic.objs;

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int get_isOrthographic(IntPtr L)
        {
            UISnapshotPoint obj = Funcs.GetObj(L, 1) as UISnapshotPoint;
            // The as-cast turns any other type, and null, into null. lua_error raises the value on
            // top of the Lua stack, and the return after it only completes the C# path.
            if (obj == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            LuaDLL.lua_pushboolean(L, obj.isOrthographic);
            return 1;
        }
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int set_isOrthographic(IntPtr L)
        {
            UISnapshotPoint obj = Funcs.GetObj(L, 1) as UISnapshotPoint;
            if (obj == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            // lua_toboolean treats every value except nil and false as true, so passing 0 turns
            // isOrthographic on and omitting the value turns it off.
            obj.isOrthographic = LuaDLL.lua_toboolean(L, 2);
            return 0;
        }
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int get_nearClip(IntPtr L)
        {
            UISnapshotPoint obj = Funcs.GetObj(L, 1) as UISnapshotPoint;
            if (obj == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            // The float is widened to a double, so 0.3f reads in Lua as 0.300000011920929.
            LuaDLL.lua_pushnumber(L, obj.nearClip);
            return 1;
        }
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int set_nearClip(IntPtr L)
        {
            UISnapshotPoint obj = Funcs.GetObj(L, 1) as UISnapshotPoint;
            if (obj == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            // A non-numeric argument gives 0 from lua_tonumber, so nil stores a near clip of 0,
            // while numeric strings such as "0.5" are converted.
            obj.nearClip = (Single)LuaDLL.lua_tonumber(L, 2);
            return 0;
        }
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int get_farClip(IntPtr L)
        {
            UISnapshotPoint obj = Funcs.GetObj(L, 1) as UISnapshotPoint;
            if (obj == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            LuaDLL.lua_pushnumber(L, obj.farClip);
            return 1;
        }
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int set_farClip(IntPtr L)
        {
            UISnapshotPoint obj = Funcs.GetObj(L, 1) as UISnapshotPoint;
            if (obj == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            // Stored as given after the Single conversion, e.g. 1000 becomes 1000f and nil becomes
            // 0; nearClip is not consulted.
            obj.farClip = (Single)LuaDLL.lua_tonumber(L, 2);
            return 0;
        }
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int get_fieldOfView(IntPtr L)
        {
            UISnapshotPoint obj = Funcs.GetObj(L, 1) as UISnapshotPoint;
            if (obj == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            // Unlike the float fields, fieldOfView is pushed with lua_pushinteger, matching the
            // integer read in set_fieldOfView.
            LuaDLL.lua_pushinteger(L, obj.fieldOfView);
            return 1;
        }
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int set_fieldOfView(IntPtr L)
        {
            UISnapshotPoint obj = Funcs.GetObj(L, 1) as UISnapshotPoint;
            if (obj == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            // lua_tointeger truncates the fraction, so 45.9 is stored as 45; non-numbers give 0.
            obj.fieldOfView = LuaDLL.lua_tointeger(L, 2);
            return 0;
        }
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int get_orthoSize(IntPtr L)
        {
            UISnapshotPoint obj = Funcs.GetObj(L, 1) as UISnapshotPoint;
            if (obj == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            LuaDLL.lua_pushnumber(L, obj.orthoSize);
            return 1;
        }
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int set_orthoSize(IntPtr L)
        {
            UISnapshotPoint obj = Funcs.GetObj(L, 1) as UISnapshotPoint;
            if (obj == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            // nil or a non-numeric argument stores 0; 5.5 stores exactly 5.5f because it is
            // representable in binary.
            obj.orthoSize = (Single)LuaDLL.lua_tonumber(L, 2);
            return 0;
        }
        /// <summary>
        /// Pushes true when the slot-1 userdata address is absent from objs or maps to null, and
        /// false otherwise. It reports a missing object instead of raising the nullobj error.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int get_isnil(IntPtr L)
        {
            IntPtr p = LuaDLL.lua_touserdata(L, 1);
            UISnapshotPoint obj = null;
            object o = null;
            if (objs.TryGetValue(p.ToInt64(), out o))
            {
                obj = (UISnapshotPoint)o;
                LuaDLL.lua_pushboolean(L, obj == null);
            }
            else
            {
                LuaDLL.lua_pushboolean(L, true);
            }
            return 1;
        }
        /// <summary>
        /// Stack-neutral: the method table built at -1 is copied into global mtUISnapshotPoint,
        /// becomes __index of a new table published as mtpUISnapshotPoint, and is popped at the
        /// end.
        /// </summary>
        public static void Register(IntPtr L)
        {
            LuaDLL.lua_newtable(L);
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(get_isOrthographic));
            LuaDLL.lua_setfield(L, -2, "get_isOrthographic");

            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(set_isOrthographic));
            LuaDLL.lua_setfield(L, -2, "set_isOrthographic");

            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(get_nearClip));
            LuaDLL.lua_setfield(L, -2, "get_nearClip");

            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(set_nearClip));
            LuaDLL.lua_setfield(L, -2, "set_nearClip");

            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(get_farClip));
            LuaDLL.lua_setfield(L, -2, "get_farClip");

            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(set_farClip));
            LuaDLL.lua_setfield(L, -2, "set_farClip");

            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(get_fieldOfView));
            LuaDLL.lua_setfield(L, -2, "get_fieldOfView");

            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(set_fieldOfView));
            LuaDLL.lua_setfield(L, -2, "set_fieldOfView");

            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(get_orthoSize));
            LuaDLL.lua_setfield(L, -2, "get_orthoSize");

            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(set_orthoSize));
            LuaDLL.lua_setfield(L, -2, "set_orthoSize");
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(get_isnil));
            LuaDLL.lua_setfield(L, -2, "get_isnil");

            // unbind is served by the shared LuaStatic.removeGameObjectFrameCache, not by a
            // callback of this class.
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(LuaStatic.removeGameObjectFrameCache));
            LuaDLL.lua_setfield(L, -2, "unbind");
            LuaDLL.lua_pushvalue(L, -1);
            LuaDLL.lua_setglobal(L, "mtUISnapshotPoint");

            LuaDLL.lua_newtable(L);
            LuaDLL.lua_pushvalue(L, -2);
            LuaDLL.lua_setfield(L, -2, "__index");
            LuaDLL.lua_setglobal(L, "mtpUISnapshotPoint");
            LuaDLL.lua_pop(L, 1);
        }

        /// <summary>
        /// Needs Register to have run and mtpMonoBehaviour to be a global; a nil parent leaves the
        /// method table without a metatable. createcstable is called with (method table, class
        /// table, empty table). The empty table then becomes the class table's metatable, the class
        /// table is published as UISnapshotPoint, and the last pop restores the starting stack.
        /// </summary>
        public static void SetMtLink(IntPtr L)
        {
            LuaDLL.lua_getglobal(L, "mtUISnapshotPoint");
            LuaDLL.lua_getglobal(L, "mtpMonoBehaviour");
            LuaDLL.lua_setmetatable(L, -2);
            LuaDLL.lua_newtable(L);

            LuaDLL.lua_pushstring(L, "UISnapshotPoint");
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
            LuaDLL.lua_setglobal(L, "UISnapshotPoint");
            LuaDLL.lua_pop(L, 1);

        }
    }
}
