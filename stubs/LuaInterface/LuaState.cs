// Stand-in for the ulua-style Lua bridge (LuaInterface): LuaState, one Lua 5.1 state with the
// standard libraries and the global createcstable, plus protected calls that never long-jump.
using System;
using System.Text;

namespace LuaInterface
{
    public class LuaException : Exception
    {
        public LuaException(string message) : base(message)
        {
        }
    }

    public class LuaState
    {
        // createcstable(methods, meta, class): meta becomes the metatable of the type's userdata
        // (obj.prop -> methods.get_prop(obj), obj.prop = v -> methods.set_prop(obj, v), obj.Fn ->
        // methods.Fn); class, the metatable of meta, lets Type.Fn reach methods.Fn.
        const string Prelude = @"
function createcstable(methods, meta, class)
    local type, tostring, error = type, tostring, error
    meta.__index = function(obj, k)
        local m = methods[k]
        if m ~= nil then return m end
        if type(k) == 'string' then
            local get = methods['get_' .. k]
            if get ~= nil then return get(obj) end
        end
        return nil
    end
    meta.__newindex = function(obj, k, v)
        local set = type(k) == 'string' and methods['set_' .. k]
        if not set then
            error('cannot set field ' .. tostring(k) .. ' of ' .. tostring(meta.name), 2)
        end
        set(obj, v)
    end
    class.__index = methods
end
-- print goes to the host's console, in order with the C# side's output.
function print(...)
    local parts = {}
    for i = 1, select('#', ...) do parts[i] = tostring((select(i, ...))) end
    __print(table.concat(parts, '\t'))
end";

        public IntPtr L;

        public LuaState()
        {
            L = LuaDLL.luaL_newstate();
            LuaDLL.luaL_openlibs(L);
            LuaDLL.lua_pushstdcallcfunction(L, new LuaCSFunction(Print));
            LuaDLL.lua_setglobal(L, "__print");
            DoString(Prelude);
        }

        static int Print(IntPtr L)
        {
            Console.WriteLine(LuaDLL.lua_tostring(L, 1));
            return 0;
        }

        public void Close()
        {
            if (L != IntPtr.Zero)
            {
                LuaDLL.lua_close(L);
                L = IntPtr.Zero;
            }
        }

        // Calls the function below the nArgs arguments, keeping no results.
        public void Call(int nArgs)
        {
            if (!PCall(nArgs, 0))
            {
                throw PopError();
            }
        }

        // On failure the error message (with a traceback) is left on the stack.
        public bool PCall(int nArgs, int nResults)
        {
            int func = LuaDLL.lua_gettop(L) - nArgs;
            LuaDLL.PushHelper(L, "traceback");
            LuaDLL.lua_insert(L, func);
            int status = LuaDLL.lua_pcall(L, nArgs, nResults, func);
            LuaDLL.lua_remove(L, func);
            return status == 0;
        }

        // Like PCall; the error message also names the function's "source:line".
        public bool PCallWithFunctionInfo(int nArgs, int nResults)
        {
            int func = LuaDLL.lua_gettop(L) - nArgs;
            LuaDLL.lua_pushvalue(L, func);
            LuaDLL.lua_insert(L, func);
            if (PCall(nArgs, nResults))
            {
                LuaDLL.lua_remove(L, func);
                return true;
            }
            LuaDLL.lua_pushvalue(L, func);
            string info = GetFunctionInfo();
            string msg = LuaDLL.lua_tostring(L, -1);
            LuaDLL.lua_pop(L, 1);
            LuaDLL.lua_remove(L, func);
            LuaDLL.lua_pushstring(L, "[" + info + "] " + msg);
            return false;
        }

        // Pops the function on top of the stack and returns "source:line" of its definition.
        public string GetFunctionInfo()
        {
            LuaDLL.PushHelper(L, "info");
            LuaDLL.lua_insert(L, -2);
            LuaDLL.lua_pcall(L, 1, 1, 0);
            string info = LuaDLL.lua_tostring(L, -1);
            LuaDLL.lua_pop(L, 1);
            return info;
        }

        public void DoFile(string path)
        {
            if (LuaDLL.luaL_loadfile(L, path) != 0)
            {
                throw PopError();
            }
            Call(0);
        }

        public void DoString(string chunk)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(chunk);
            if (LuaDLL.luaL_loadbuffer(L, bytes, (nuint)bytes.Length, chunk) != 0)
            {
                throw PopError();
            }
            Call(0);
        }

        LuaException PopError()
        {
            string msg = LuaDLL.lua_tostring(L, -1);
            LuaDLL.lua_pop(L, 1);
            return new LuaException(msg);
        }
    }
}
