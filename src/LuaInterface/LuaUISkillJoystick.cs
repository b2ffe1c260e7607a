/*
 * Exposes a UISkillJoystick component to Lua as C callbacks: getters and setters for
 * JoyStickValue, movePercent, handle, dir and radius, plus SwitchJoyStickMode. Each callback takes
 * its target from Lua stack slot 1 through Funcs.GetObj, and the setters and the mode switch read
 * their value from slot 2. Register collects the callbacks in the global method table
 * mtUISkillJoystick and in a proxy global mtpUISkillJoystick whose __index points to it. SetMtLink
 * must run after Register and after mtpMonoBehaviour exists. It chains lookups to that table and
 * publishes the global UISkillJoystick table.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace LuaInterface
{
    public class LuaUISkillJoystick
    {


        /// <summary>
        /// Holds the same dictionary instance as LuaStatic.objs, captured when this class is
        /// initialized. It is keyed by a userdata block's address as a long, and only get_isnil
        /// reads it here.
        /// </summary>
        public static readonly System.Collections.Generic.Dictionary<long, object> objs = LuaStatic.objs;

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int get_JoyStickValue(IntPtr L)
        {
            UISkillJoystick obj = Funcs.GetObj(L, 1) as UISkillJoystick;
            // Anything GetObj yields that isn't a UISkillJoystick, null included, becomes null
            // through the as-cast and ends here. lua_error raises the value on top of the Lua
            // stack as an error, and in standard Lua it does not return, so the return 1 only
            // gives C# a value on this path.
            if (obj == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            LuaStatic.WriteVector3ToLua(L, obj.JoyStickValue);
            return 1;
        }
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int set_JoyStickValue(IntPtr L)
        {
            UISkillJoystick obj = Funcs.GetObj(L, 1) as UISkillJoystick;
            if (obj == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }

            // Whatever ReadVector3FromLua returns for a bad argument becomes the value.
            UnityEngine.Vector3 v = LuaStatic.ReadVector3FromLua(L, 2);
            obj.JoyStickValue = v;
            return 0;
        }
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int get_movePercent(IntPtr L)
        {
            UISkillJoystick obj = Funcs.GetObj(L, 1) as UISkillJoystick;
            if (obj == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            // lua_pushnumber widens the float to a double, so 0.1f reads in Lua as
            // 0.100000001490116.
            LuaDLL.lua_pushnumber(L, obj.movePercent);
            return 1;
        }
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int set_movePercent(IntPtr L)
        {
            UISkillJoystick obj = Funcs.GetObj(L, 1) as UISkillJoystick;
            if (obj == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            // lua_tonumber gives 0 for anything that is neither a number nor a numeric string, so
            // nil sets movePercent to 0 while "0.5" sets 0.5f. The double is then narrowed to
            // Single.
            obj.movePercent = (Single)LuaDLL.lua_tonumber(L, 2);
            return 0;
        }
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int get_handle(IntPtr L)
        {
            UISkillJoystick obj = Funcs.GetObj(L, 1) as UISkillJoystick;
            if (obj == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            // Both branches push through addGameObject2Lua; only a non-null handle is tagged with
            // the type name "Transform".
            if (obj.handle == null)
            {
                LuaStatic.addGameObject2Lua(L, null, System.String.Empty);
            }
            else
            {
                LuaStatic.addGameObject2Lua(L, obj.handle, "Transform");
            }
            return 1;
        }
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int set_handle(IntPtr L)
        {
            UISkillJoystick obj = Funcs.GetObj(L, 1) as UISkillJoystick;
            if (obj == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            // Only an explicit nil clears handle. Any other value goes through GetObj and a direct
            // cast, so a resolved object that isn't a Transform throws InvalidCastException
            // instead of turning into null as the as-cast on slot 1 does.
            if (!LuaDLL.lua_isnil(L, 2))
            {
                obj.handle = (UnityEngine.Transform)Funcs.GetObj(L, 2);
            }
            else
            {
                obj.handle = null;
            }
            return 0;
        }
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int get_dir(IntPtr L)
        {
            UISkillJoystick obj = Funcs.GetObj(L, 1) as UISkillJoystick;
            if (obj == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            if (obj.dir == null)
            {
                LuaStatic.addGameObject2Lua(L, null, System.String.Empty);
            }
            else
            {
                LuaStatic.addGameObject2Lua(L, obj.dir, "Transform");
            }
            return 1;
        }
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int set_dir(IntPtr L)
        {
            UISkillJoystick obj = Funcs.GetObj(L, 1) as UISkillJoystick;
            if (obj == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            // Same rules as set_handle: nil clears dir, and any other value must resolve to a
            // Transform or the cast throws.
            if (!LuaDLL.lua_isnil(L, 2))
            {
                obj.dir = (UnityEngine.Transform)Funcs.GetObj(L, 2);
            }
            else
            {
                obj.dir = null;
            }
            return 0;
        }
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int get_radius(IntPtr L)
        {
            UISkillJoystick obj = Funcs.GetObj(L, 1) as UISkillJoystick;
            if (obj == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            LuaDLL.lua_pushnumber(L, obj.radius);
            return 1;
        }
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int set_radius(IntPtr L)
        {
            UISkillJoystick obj = Funcs.GetObj(L, 1) as UISkillJoystick;
            if (obj == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }
            // Converted like movePercent: 3 stores 3f, and a non-numeric argument stores 0.
            obj.radius = (Single)LuaDLL.lua_tonumber(L, 2);
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int SwitchJoyStickMode(IntPtr L)
        {
            UISkillJoystick obj = Funcs.GetObj(L, 1) as UISkillJoystick;
            if (obj == null)
            {
                LuaStatic.traceback(L, "nullobj call");
                LuaDLL.lua_error(L);
                return 1;
            }

            // lua_toboolean is false only for nil and false, so passing 0 selects true and
            // omitting the argument selects false.
            bool fixedJoyStick = LuaDLL.lua_toboolean(L, 2);
            obj.SwitchJoyStickMode(fixedJoyStick);
            return 0;
        }
        /// <summary>
        /// Pushes true when the address of the userdata in slot 1 is not a key in objs or its entry
        /// is null, and false otherwise. Unlike the other callbacks it reports a missing object
        /// instead of raising the nullobj error.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int get_isnil(IntPtr L)
        {
            IntPtr p = LuaDLL.lua_touserdata(L, 1);
            UISkillJoystick obj = null;
            object o = null;
            if (objs.TryGetValue(p.ToInt64(), out o))
            {
                obj = (UISkillJoystick)o;
                LuaDLL.lua_pushboolean(L, obj == null);
            }
            else
            {
                LuaDLL.lua_pushboolean(L, true);
            }
            return 1;
        }
        /// <summary>
        /// Leaves the stack as it found it. The method table is built at -1 and a copy becomes
        /// global mtUISkillJoystick. A second table gets the method table as __index and becomes
        /// global mtpUISkillJoystick, and the final pop removes the method table.
        /// </summary>
        public static void Register(IntPtr L)
        {
            LuaDLL.lua_newtable(L);
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(get_JoyStickValue));
            LuaDLL.lua_setfield(L, -2, "get_JoyStickValue");

            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(set_JoyStickValue));
            LuaDLL.lua_setfield(L, -2, "set_JoyStickValue");

            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(get_movePercent));
            LuaDLL.lua_setfield(L, -2, "get_movePercent");

            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(set_movePercent));
            LuaDLL.lua_setfield(L, -2, "set_movePercent");

            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(get_handle));
            LuaDLL.lua_setfield(L, -2, "get_handle");

            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(set_handle));
            LuaDLL.lua_setfield(L, -2, "set_handle");

            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(get_dir));
            LuaDLL.lua_setfield(L, -2, "get_dir");

            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(set_dir));
            LuaDLL.lua_setfield(L, -2, "set_dir");

            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(get_radius));
            LuaDLL.lua_setfield(L, -2, "get_radius");

            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(set_radius));
            LuaDLL.lua_setfield(L, -2, "set_radius");

            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(SwitchJoyStickMode));
            LuaDLL.lua_setfield(L, -2, "SwitchJoyStickMode");
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(get_isnil));
            LuaDLL.lua_setfield(L, -2, "get_isnil");

            // unbind maps to the shared LuaStatic.removeGameObjectFrameCache, not to a callback of
            // this class.
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(LuaStatic.removeGameObjectFrameCache));
            LuaDLL.lua_setfield(L, -2, "unbind");
            LuaDLL.lua_pushvalue(L, -1);
            LuaDLL.lua_setglobal(L, "mtUISkillJoystick");

            LuaDLL.lua_newtable(L);
            LuaDLL.lua_pushvalue(L, -2);
            LuaDLL.lua_setfield(L, -2, "__index");
            LuaDLL.lua_setglobal(L, "mtpUISkillJoystick");
            LuaDLL.lua_pop(L, 1);
        }

        /// <summary>
        /// Needs Register to have run for this class and mtpMonoBehaviour to exist. A missing
        /// global reads as nil, and lua_setmetatable with nil leaves the method table without a
        /// metatable, so unknown names would not be looked up through mtpMonoBehaviour.
        /// </summary>
        public static void SetMtLink(IntPtr L)
        {
            LuaDLL.lua_getglobal(L, "mtUISkillJoystick");
            LuaDLL.lua_getglobal(L, "mtpMonoBehaviour");
            LuaDLL.lua_setmetatable(L, -2);
            LuaDLL.lua_newtable(L);

            LuaDLL.lua_pushstring(L, "UISkillJoystick");
            LuaDLL.lua_setfield(L, -2, "name");

            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(LuaStatic.GameObjectGC));
            LuaDLL.lua_setfield(L, -2, "__gc");

            LuaDLL.lua_newtable(L);

            // The stack here holds the method table, class table, empty table and createcstable.
            // Each pushvalue(L, -4) copies the next of the first three, so createcstable is called
            // with (method table, class table, empty table) and no results are kept.
            LuaDLL.lua_getglobal(L, "createcstable");
            LuaDLL.lua_pushvalue(L, -4);
            LuaDLL.lua_pushvalue(L, -4);
            LuaDLL.lua_pushvalue(L, -4);
            LuaDLL.lua_pcall(L, 3, 0, 0);
      
            // After lua_pcall pops the function and its arguments, the empty table at -1 becomes
            // the class table's metatable. This leaves the class table at -1 for setglobal, and
            // the pop that follows removes the method table.
            LuaDLL.lua_setmetatable(L, -2);
            LuaDLL.lua_setglobal(L, "UISkillJoystick");
            LuaDLL.lua_pop(L, 1);

        }
    }
}
