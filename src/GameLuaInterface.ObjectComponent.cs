/*
 * Exposes ECObjectComponent operations, timers, regions, screenshots and object placement to Lua
 * as static C functions that read their arguments from the Lua stack by index. The per-object
 * entries turn the userdata in slot 1 into a GameObject with LuaStatic.GetObj, fetch its
 * ECObjectComponent, convert Lua tables to Vector3 with LuaStatic.ReadVector3FromLua, and forward
 * the call to the component. Failed checks push a message or a traceback and raise a Lua error.
 * Lua functions are pinned in the registry with luaL_ref and passed on as integer references,
 * which the receiving component, timer owner or screenshot callback then holds. Global timers go
 * to EntryPoint.Instance instead of a component.
 */
using System;
using UnityEngine;
using LuaInterface;
using Object = System.Object;
using EatAll;

public partial class GameLuaInterface
{
#region add,remove behavior
    /// <summary>
    /// 添加游戏FS移动行为
    /// </summary>
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int AddFSMoveBehavior(IntPtr L)
    {
        // Expected call: (gameObject, speed, directionTable, targetTable[, onFinish]). Every type
        // check runs before the object is resolved, so a bad argument is reported with its own
        // message before any component is touched.
        if (!LuaDLL.lua_isuserdata(L, 1))
        {
            LuaDLL.lua_pushstring(L, "AddFSMoveBehavior: param 1 must be gameobject");
            LuaDLL.lua_error(L);
            return 1;
        }

        if(!LuaDLL.lua_isnumber(L, 2))
        {
            LuaDLL.lua_pushstring(L, "AddFSMoveBehavior: param 2 must be float");
            LuaDLL.lua_error(L);
            return 1;
        }

        if (!LuaDLL.lua_istable(L, 3))
        {
            LuaDLL.lua_pushstring(L, "AddFSMoveBehavior: param 3 must be Vector3");
            LuaDLL.lua_error(L);
            return 1;
        }

        if (!LuaDLL.lua_istable(L, 4))
        {
            LuaDLL.lua_pushstring(L, "AddFSMoveBehavior: param 4 must be Vectro3");
            LuaDLL.lua_error(L);
            return 1;
        }

        // lua_gettop gives the argument count, so the callback slot counts as present only when a
        // fifth argument exists; e.g. five arguments give top 5 > 4. Here an explicit nil in slot
        // 5 passes the check and is treated below as no callback.
        bool bOnFinsh = LuaDLL.lua_gettop(L) > 4;
        if (bOnFinsh && !LuaDLL.lua_isfunction(L, 5) && !LuaDLL.lua_isnil(L, 5))
        {
            LuaDLL.lua_pushstring(L, "AddFSMoveBehavior: param 4 must be function");
            LuaDLL.lua_error(L);
            return 1;
        }

        IntPtr objPtr = LuaDLL.lua_touserdata(L, 1);
        GameObject go = null;
        Object objectRet;
        // GetObj maps the userdata pointer back to the managed object; when it finds none, the
        // call ends with a traceback and a Lua error rather than going on with a null GameObject.
        if (LuaStatic.GetObj(objPtr, out objectRet))
        {
            go = (GameObject)objectRet;
        }
        else
        {
            LuaStatic.traceback(L, "Lua traceback:");
            LuaDLL.lua_error(L);
            return 1;
        }

        // All behavior changes go through the object's ECObjectComponent, so an object without one
        // is an error, not a silent no-op.
        ECObjectComponent com = go.GetComponent<ECObjectComponent>();
        if(com == null)
        {
            LuaStatic.traceback(L, "Lua traceback:");
            LuaDLL.lua_error(L);
            return 1;
        }
              
        float speed = LuaDLL.lua_tofloat(L, 2);

        Vector3 dir = LuaStatic.ReadVector3FromLua(L, 3);

        Vector3 target = LuaStatic.ReadVector3FromLua(L, 4);

        // OnFinsh stays null unless a non-nil value was supplied; SetBehaviorOnFinishCallback
        // turns the Lua function at slot 5 into the OnBehaviorFinsh delegate.
        OnBehaviorFinsh OnFinsh = null;
        if (bOnFinsh && !LuaDLL.lua_isnil(L, 5))
        {
            OnFinsh = SetBehaviorOnFinishCallback(L, 5);
        }

        // Nothing is pushed, so the function returns no values to Lua.
        com.AddFSJoystickMoveBehavior(speed, dir, target, OnFinsh);

        return 0;
    }

    /// <summary>
    /// 更新FS移动目标
    /// </summary>
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int UpdateFSMoveTarget(IntPtr L)
    {
        // Expected call: (gameObject, directionTable, targetTable); unlike AddFSMoveBehavior it
        // carries no speed or callback and only hands the two vectors to UpdateTargetPos.
        if (!LuaDLL.lua_isuserdata(L, 1))
        {
            LuaDLL.lua_pushstring(L, "ChangeHPArcMoveSpeed: param 1 must be gameobject");
            LuaDLL.lua_error(L);
            return 1;
        }      

        // Slots 2 and 3 must both be tables; each failure pushes the same generic message.
        if (!LuaDLL.lua_istable(L, 2))
        {
            LuaDLL.lua_pushstring(L, "error");
            LuaDLL.lua_error(L);
            return 1;
        }

        if (!LuaDLL.lua_istable(L, 3))
        {
            LuaDLL.lua_pushstring(L, "error");
            LuaDLL.lua_error(L);
            return 1;
        }

        IntPtr objPtr = LuaDLL.lua_touserdata(L, 1);
        GameObject go = null;
        Object objectRet;
        if (LuaStatic.GetObj(objPtr, out objectRet))
        {
            go = (GameObject)objectRet;
        }
        else
        {
            LuaStatic.traceback(L, "Lua traceback:");
            LuaDLL.lua_error(L);
            return 1;
        }

        ECObjectComponent com = go.GetComponent<ECObjectComponent>();
        if(com == null)
        {
            LuaStatic.traceback(L, "Lua traceback:");
            LuaDLL.lua_error(L);
            return 1;
       }

        Vector3 dir = LuaStatic.ReadVector3FromLua(L, 2);
        Vector3 target = LuaStatic.ReadVector3FromLua(L, 3);
        com.UpdateTargetPos(dir, target);
        
        return 0;
    }

    /// <summary>
    /// 改变生命值弧形移动速度
    /// </summary>
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int ChangeHPArcMoveSpeed(IntPtr L)
    {
        // Expected call: (gameObject, speed); speed must be a Lua number and is read as a float.
        if (!LuaDLL.lua_isuserdata(L, 1))
        {
            LuaDLL.lua_pushstring(L, "ChangeHPArcMoveSpeed: param 1 must be gameobject");
            LuaDLL.lua_error(L);
            return 1;
        }

        if (!LuaDLL.lua_isnumber(L, 2))
        {
            LuaDLL.lua_pushstring(L, "ChangeHPArcMoveSpeed: param 2 must be float");
            LuaDLL.lua_error(L);
            return 1;
        }

        IntPtr objPtr = LuaDLL.lua_touserdata(L, 1);
        GameObject go = null;
        Object objectRet;
        if (LuaStatic.GetObj(objPtr, out objectRet))
        {
            go = (GameObject)objectRet;
        }
        else
        {
            LuaStatic.traceback(L, "Lua traceback:");
            LuaDLL.lua_error(L);
            return 1;
        }

        ECObjectComponent com = go.GetComponent<ECObjectComponent>();
        if(com == null)
        {
            LuaStatic.traceback(L, "Lua traceback:");
            LuaDLL.lua_error(L);
            return 1;
        }
      
        float speed = LuaDLL.lua_tofloat(L, 2);
        com.ChangeHPArcMoveSpeed(speed);

        return 0;
    }

    /// <summary>
    /// 改变冲锋行为的目标
    /// </summary>
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int ChangeChargeTargetPos(IntPtr L)
    {
        // Expected call: (gameObject, positionTable). Unlike the other behavior entries, this one
        // returns a value to Lua.
        if (!LuaDLL.lua_isuserdata(L, 1))
        {
            LuaDLL.lua_pushstring(L, "ChangeChargeTargetPos: param 1 must be gameobject");
            LuaDLL.lua_error(L);
            return 1;
        }

        if(!LuaDLL.lua_istable(L, 2))
        {
            LuaDLL.lua_pushstring(L, "ChangeChargeTargetPos: param 2 must be vector3");
            LuaDLL.lua_error(L);
            return 1;
        }

        IntPtr objPtr = LuaDLL.lua_touserdata(L, 1);
        GameObject go = null;
        Object objectRet;
        if (LuaStatic.GetObj(objPtr, out objectRet))
        {
            go = (GameObject)objectRet;
        }
        else
        {
            LuaStatic.traceback(L, "Lua traceback:");
            LuaDLL.lua_error(L);
            return 1;
        }

        ECObjectComponent com = go.GetComponent<ECObjectComponent>();
        if (com == null)
        {
            LuaStatic.traceback(L, "Lua traceback:");
            LuaDLL.lua_error(L);
            return 1;
        }
       

        Vector3 pos = LuaStatic.ReadVector3FromLua(L, 2);

        int behaviorID = com.ChangeChargeTargetPos(pos);

        // The component's result is pushed as the single Lua return value, which is why this path
        // returns 1.
        LuaDLL.lua_pushinteger(L, behaviorID);

        return 1;
    }

    /// <summary>
    /// 添加生命值自动移动行为
    /// </summary>
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int AddHPAutoMoveBehavior(IntPtr L)
    {
        // Expected call: (gameObject, targetTable, speed[, onFinish]); the target comes before the
        // speed here, the reverse of AddFSMoveBehavior.
        if (!LuaDLL.lua_isuserdata(L, 1))
        {
            LuaDLL.lua_pushstring(L, "AddHPAutoMoveBehavior: param 1 must be gameobject");
            LuaDLL.lua_error(L);
            return 1;
        }

        if(!LuaDLL.lua_istable(L, 2))
        {
            LuaDLL.lua_pushstring(L, "AddHPAutoMoveBehavior: param 2 must be vector3");
            LuaDLL.lua_error(L);
            return 1;
        }

        if (!LuaDLL.lua_isnumber(L, 3))
        {
            LuaDLL.lua_pushstring(L, "AddHPAutoMoveBehavior: param 3 must be float");
            LuaDLL.lua_error(L);
            return 1;
        }

        // Any fourth argument must be a function. Unlike slot 5 of AddFSMoveBehavior, an explicit
        // nil is rejected here, so Lua callers must leave the argument out to have no callback.
        bool bOnFinsh = LuaDLL.lua_gettop(L) > 3;
        if (bOnFinsh && !LuaDLL.lua_isfunction(L, 4))
        {
            LuaDLL.lua_pushstring(L, "AddHPAutoMoveBehavior: param 4 must be function");
            LuaDLL.lua_error(L);
            return 1;
        }

        IntPtr objPtr = LuaDLL.lua_touserdata(L, 1);
        GameObject go = null;
        Object objectRet;
        if (LuaStatic.GetObj(objPtr, out objectRet))
        {
            go = (GameObject)objectRet;
        }
        else
        {
            LuaStatic.traceback(L, "Lua traceback:");
            LuaDLL.lua_error(L);
            return 1;
        }

        ECObjectComponent com = go.GetComponent<ECObjectComponent>();
        if(com == null)
        {
            LuaStatic.traceback(L, "Lua traceback:");
            LuaDLL.lua_error(L);
            return 1;
        }
        
        Vector3 target = LuaStatic.ReadVector3FromLua(L, 2);

        float speed = LuaDLL.lua_tofloat(L, 3);

        OnBehaviorFinsh OnFinsh = null;
        if (bOnFinsh)
        {
            OnFinsh = SetBehaviorOnFinishCallback(L, 4);
        }

        com.AddHPAutoMoveBehavior(target, speed, OnFinsh);

        return 0;
    }

    /// <summary>
    /// 添加掉头行为
    /// </summary>
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int AddTurnBehavior(IntPtr L)
    {
        // Expected call: (gameObject, directionTable, speed[, onFinish]); argument checks and
        // callback handling follow AddHPAutoMoveBehavior, including rejection of an explicit nil
        // callback.
        if (!LuaDLL.lua_isuserdata(L, 1))
        {
            LuaDLL.lua_pushstring(L, "AddTurnBehavior: param 1 must be gameobject");
            LuaDLL.lua_error(L);
            return 1;
        }

        if(!LuaDLL.lua_istable(L, 2))
        {
            LuaDLL.lua_pushstring(L, "AddTurnBehavior: param 2 must be vector3");
            LuaDLL.lua_error(L);
            return 1;
        }

        if(!LuaDLL.lua_isnumber(L, 3))
        {
            LuaDLL.lua_pushstring(L, "AddTurnBehavior: param 3 must be float");
            LuaDLL.lua_error(L);
            return 1;
        }

        bool bOnFinsh = LuaDLL.lua_gettop(L) > 3;
        if (bOnFinsh && !LuaDLL.lua_isfunction(L, 4))
        {
            LuaDLL.lua_pushstring(L, "AddMoveBehavior: param 4 must be function");
            LuaDLL.lua_error(L);
            return 1;
        }

        IntPtr objPtr = LuaDLL.lua_touserdata(L, 1);
        GameObject go = null;
        Object objectRet;
        if (LuaStatic.GetObj(objPtr, out objectRet))
        {
            go = (GameObject)objectRet;
        }
        else
        {
            LuaStatic.traceback(L, "Lua traceback:");
            LuaDLL.lua_error(L);
            return 1;
        }

        ECObjectComponent com = go.GetComponent<ECObjectComponent>();
        if (com == null)
        {
            LuaStatic.traceback(L, "Lua traceback:");
            LuaDLL.lua_error(L);
            return 1;
        }

        Vector3 dir = LuaStatic.ReadVector3FromLua(L, 2);
        float speed = LuaDLL.lua_tofloat(L, 3);
        OnBehaviorFinsh OnFinsh = null;
        if (bOnFinsh)
        {
            OnFinsh = SetBehaviorOnFinishCallback(L, 4);
        }
      
        com.AddTurnBehavior(dir, speed, OnFinsh);

        return 0;
    }

    /// <summary>
    /// 添加冲锋行为
    /// </summary>
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int AddChargeBehavior(IntPtr L)
    {
        // Expected call: (gameObject, positionTable, speed[, onFinish]); a fourth argument must be
        // a function, and nil there is rejected.
        if (!LuaDLL.lua_isuserdata(L, 1))
        {
            LuaDLL.lua_pushstring(L, "AddChargeBehavior: param 1 must be gameobject");
            LuaDLL.lua_error(L);
            return 1;
        }

        if(!LuaDLL.lua_istable(L, 2))
        {
            LuaDLL.lua_pushstring(L, "AddChargeBehavior: param 2 must be vector3");
            LuaDLL.lua_error(L);
            return 1;
        }

        if(!LuaDLL.lua_isnumber(L, 3))
        {
            LuaDLL.lua_pushstring(L, "AddChargeBehavior: param 3 must be float");
            LuaDLL.lua_error(L);
            return 1;
        }

        bool bOnFinsh = LuaDLL.lua_gettop(L) > 3;
        if (bOnFinsh && !LuaDLL.lua_isfunction(L, 4))
        {
            LuaDLL.lua_pushstring(L, "AddChargeBehavior: param 4 must be function");
            LuaDLL.lua_error(L);
            return 1;
        }

        IntPtr objPtr = LuaDLL.lua_touserdata(L, 1);
        GameObject go = null;
        Object objectRet;
        if (LuaStatic.GetObj(objPtr, out objectRet))
        {
            go = (GameObject)objectRet;
        }
        else
        {
            LuaStatic.traceback(L, "Lua traceback:");
            LuaDLL.lua_error(L);
            return 1;
        }

        ECObjectComponent com = go.GetComponent<ECObjectComponent>();
        if (com == null)
        {
            LuaStatic.traceback(L, "Lua traceback:");
            LuaDLL.lua_error(L);
            return 1;
        }

        Vector3 pos = LuaStatic.ReadVector3FromLua(L, 2);
        float speed = LuaDLL.lua_tofloat(L, 3);
        OnBehaviorFinsh OnFinsh = null;
        if (bOnFinsh)
        {
            OnFinsh = SetBehaviorOnFinishCallback(L, 4);
        }

        com.AddChargeBehavior(pos, speed, OnFinsh);

        return 0;
    }

    /// <summary>
    /// 移除行为
    /// </summary>
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int RemoveBehavior(IntPtr L)
    {
        // Expected call: (gameObject, behaviorType).
        if (!LuaDLL.lua_isuserdata(L, 1))
        {
            LuaDLL.lua_pushstring(L, "RemoveBehavior: param 1 must be gameobject");
            LuaDLL.lua_error(L);
            return 1;
        }

        if(!LuaDLL.lua_isnumber(L, 2))
        {
            LuaDLL.lua_pushstring(L, "RemoveBehavior: param 2 must be number");
            LuaDLL.lua_error(L);
            return 1;
        }

        IntPtr objPtr = LuaDLL.lua_touserdata(L, 1);
        GameObject go = null;
        Object objectRet;
        if (LuaStatic.GetObj(objPtr, out objectRet))
        {
            go = (GameObject)objectRet;
        }
        else
        {
            LuaStatic.traceback(L, "Lua traceback:");
            LuaDLL.lua_error(L);
            return 1;
        }

        ECObjectComponent com = go.GetComponent<ECObjectComponent>();
        if (com == null)
        {
            LuaStatic.traceback(L, "Lua traceback:");
            LuaDLL.lua_error(L);
            return 1;
        }      

        // The Lua integer is cast straight to BehaviorType with no range check, so Lua must pass
        // the enum's numeric value; e.g. passing 2 selects whichever member has the value 2.
        com.RemoveBehavior((BehaviorType)LuaDLL.lua_tointeger(L, 2));

        return 0;
    }
#endregion

#region timer
    /// <summary>
    /// Expected call: (gameObject, interval, looping, callback, onFinish). Unlike the behavior
    /// entries, no argument types are checked; interval comes from lua_tonumber narrowed to float,
    /// and looping comes from lua_toboolean, so nil reads as false.
    /// </summary>
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int AddTimer(IntPtr L)
    {
        //从第一个参数获取对象
        IntPtr objPtr = LuaDLL.lua_touserdata(L, 1);
        GameObject go = null;
        Object objectRet;
        if (LuaStatic.GetObj(objPtr, out objectRet))
        {
            go = (GameObject)objectRet;
        }
        else
        {
            // The traceback message here includes the pointer value that failed to resolve.
            LuaStatic.traceback(L, string.Format("objptr {0}", objPtr));
            LuaDLL.lua_error(L);
            return 1;
        }

        ECObjectComponent com = go.GetComponent<ECObjectComponent>();
        if (null == com)
        {
            LuaStatic.traceback(L, go.name + "has no ECObjectComponent");
            LuaDLL.lua_error(L);
            return 1;
        }

        float interval = (float)LuaDLL.lua_tonumber(L, 2);
        bool looping = LuaDLL.lua_toboolean(L, 3);
        // pushvalue copies the callback to the top of the stack so that luaL_ref can pop it into
        // the registry while the original argument stays in place. The returned integer keeps the
        // function alive until something calls luaL_unref with it.
        LuaDLL.lua_pushvalue(L, 4);
        int callbackRef = LuaDLL.luaL_ref(L, LuaIndexes.LUA_REGISTRYINDEX);
        int callbackFinishRef;
        // A nil finish callback becomes LUA_NOREF, so the timer side receives a sentinel instead
        // of a registry slot.
        if (!LuaDLL.lua_isnil(L, 5))
        {
            LuaDLL.lua_pushvalue(L, 5);
            callbackFinishRef = LuaDLL.luaL_ref(L, LuaIndexes.LUA_REGISTRYINDEX);
        }
        else
        {
            callbackFinishRef = LUAREF.LUA_NOREF;
        }
        // The ticket identifies this timer on this component; RemoveTimer and ResetTimer take it
        // together with the same object as argument 1.
        int ticket = com.AddTimer(interval, looping, callbackRef, callbackFinishRef);
        LuaDLL.lua_pushinteger(L, ticket);
        return 1;
    }

    /// <summary>
    /// Same argument layout as AddTimer, shifted down one slot because there is no object:
    /// (interval, looping, callback, onFinish). The timer is held by EntryPoint.Instance rather
    /// than by a component.
    /// </summary>
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int AddGlobalTimer(IntPtr L)
    {
        float interval = (float)LuaDLL.lua_tonumber(L, 1);
        bool looping = LuaDLL.lua_toboolean(L, 2);
        LuaDLL.lua_pushvalue(L, 3);
        int callbackRef = LuaDLL.luaL_ref(L, LuaIndexes.LUA_REGISTRYINDEX);
        int callbackFinishRef;
        if (!LuaDLL.lua_isnil(L, 4))
        {
            LuaDLL.lua_pushvalue(L, 4);
            callbackFinishRef = LuaDLL.luaL_ref(L, LuaIndexes.LUA_REGISTRYINDEX);
        }
        else
        {
            callbackFinishRef = LUAREF.LUA_NOREF;
        }
        int ticket = EntryPoint.Instance.AddTimer(interval, looping, callbackRef, callbackFinishRef, false);
        LuaDLL.lua_pushinteger(L, ticket);
        return 1;
    }

    /// <summary>
    /// Identical to AddGlobalTimer except for the final true passed to
    /// EntryPoint.Instance.AddTimer, which is the only difference between the two kinds of global
    /// timer here.
    /// </summary>
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int AddGlobalLateTimer(IntPtr L)
    {
        float interval = (float)LuaDLL.lua_tonumber(L, 1);
        bool looping = LuaDLL.lua_toboolean(L, 2);
        LuaDLL.lua_pushvalue(L, 3);
        int callbackRef = LuaDLL.luaL_ref(L, LuaIndexes.LUA_REGISTRYINDEX);
        int callbackFinishRef;
        if (!LuaDLL.lua_isnil(L, 4))
        {
            LuaDLL.lua_pushvalue(L, 4);
            callbackFinishRef = LuaDLL.luaL_ref(L, LuaIndexes.LUA_REGISTRYINDEX);
        }
        else
        {
            callbackFinishRef = LUAREF.LUA_NOREF;
        }
        int ticket = EntryPoint.Instance.AddTimer(interval, looping, callbackRef, callbackFinishRef, true);
        LuaDLL.lua_pushinteger(L, ticket);
        return 1;
    }

    /// <summary>
    /// Expected call: (gameObject, ticket), where the ticket is what AddTimer returned for that
    /// object.
    /// </summary>
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int RemoveTimer(IntPtr L)
    {
        //从第一个参数获取对象
        IntPtr objPtr = LuaDLL.lua_touserdata(L, 1);
        GameObject go = null;
        Object objectRet;
        if (LuaStatic.GetObj(objPtr, out objectRet))
        {
            go = (GameObject)objectRet;
        }
        else
        {
            LuaStatic.traceback(L, "Lua traceback:");
            LuaDLL.lua_error(L);
            return 1;
        }

        ECObjectComponent com = go.GetComponent<ECObjectComponent>();
        if (null == com)
        {
            LuaStatic.traceback(L, "Lua traceback:");
            LuaDLL.lua_error(L);
            return 1;
        }

        int ticket = LuaDLL.lua_tointeger(L, 2);
        com.RemoveTimer(ticket);
        return 0;
    }

    /// <summary>
    /// Takes only the ticket returned by AddGlobalTimer or AddGlobalLateTimer, since both register
    /// on EntryPoint.Instance.
    /// </summary>
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int RemoveGlobalTimer(IntPtr L)
    {
        int ticket = LuaDLL.lua_tointeger(L, 1);
        EntryPoint.Instance.RemoveTimer(ticket);
        return 0;
    }

    /// <summary>
    /// Uses the same resolution path as RemoveTimer, but hands the ticket to the component's
    /// ResetTimer instead.
    /// </summary>
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int ResetTimer(IntPtr L)
    {
        //从第一个参数获取对象
        IntPtr objPtr = LuaDLL.lua_touserdata(L, 1);
        GameObject go = null;
        Object objectRet;
        if (LuaStatic.GetObj(objPtr, out objectRet))
        {
            go = (GameObject)objectRet;
        }
        else
        {
            LuaStatic.traceback(L, "Lua traceback:");
            LuaDLL.lua_error(L);
            return 1;
        }

        ECObjectComponent com = go.GetComponent<ECObjectComponent>();
        if (null == com)
        {
            LuaStatic.traceback(L, "Lua traceback:");
            LuaDLL.lua_error(L);
            return 1;
        }

        int ticket = LuaDLL.lua_tointeger(L, 2);
        com.ResetTimer(ticket);
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int ResetGlobalTimer(IntPtr L)
    {
        int ticket = LuaDLL.lua_tointeger(L, 1);
        EntryPoint.Instance.ResetTimer(ticket);
        return 0;
    }

    /// <summary>
    /// Takes no arguments and returns the single string built by ECTimerList.GetAllDebugInfo.
    /// </summary>
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int GetAllTimerDebugInfo(IntPtr L)
    {
        LuaDLL.lua_pushstring(L, ECTimerList.GetAllDebugInfo());
        return 1;
    }
#endregion

    /// <summary>
    /// Expected call: (gameObject, regionIndex, px, pz, sx, sz). None of arguments 2 to 6 is
    /// type-checked; they are read as one integer and four floats and passed through unchanged, and
    /// only x and z values are read, with no y.
    /// </summary>
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int AddRegion(IntPtr L)
    {
        IntPtr objPtr = LuaDLL.lua_touserdata(L, 1);
        GameObject go = null;
        Object objectRet;
        if (LuaStatic.GetObj(objPtr, out objectRet))
        {
            go = (GameObject)objectRet;
        }
        else
        {
            LuaStatic.traceback(L, "Lua traceback:");
            LuaDLL.lua_error(L);
            return 1;
        }

        ECObjectComponent com = go.GetComponent<ECObjectComponent>();
        if (null == com)
        {
            LuaStatic.traceback(L, "Lua traceback:");
            LuaDLL.lua_error(L);
            return 1;
        }

        int regionIndex = LuaDLL.lua_tointeger(L, 2);               
        float px = LuaDLL.lua_tofloat(L, 3);
        float pz = LuaDLL.lua_tofloat(L, 4);
        float sx = LuaDLL.lua_tofloat(L, 5);
        float sz = LuaDLL.lua_tofloat(L, 6);
        com.AddRegion(regionIndex, px, pz, sx, sz);

        return 0;
    }

    /// <summary>
    /// Expected call: (fileName, callback). The UIScreenShot on the UI main camera is reused and
    /// re-enabled if present, or added otherwise; this happens before argument 2 is checked, so it
    /// takes effect even when the call then errors.
    /// </summary>
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int SnapFullScreen(IntPtr L)
    {
        UIScreenShot com = UICamera.mainCamera.gameObject.GetComponent<UIScreenShot>();
        if (com == null)
            com = UICamera.mainCamera.gameObject.AddComponent<UIScreenShot>();
        else
            com.enabled = true;
        if (!LuaDLL.lua_isfunction(L, 2))
        {
            LuaDLL.lua_pushstring(L, "SnapFullScreen: #2 param must be function");
            LuaDLL.lua_error(L);
            return 0;
        }
        LuaDLL.lua_pushvalue(L, 2);
        int callbackRef = LuaDLL.luaL_ref(L, LuaIndexes.LUA_REGISTRYINDEX);
        // The registry reference and SnapFullScreenCallback are handed over together; UIScreenShot
        // later passes the reference back to that callback, which releases it.
        com.SnapFullScreen(LuaDLL.lua_tostring(L, 1), callbackRef, SnapFullScreenCallback);
        return 0;
    }

    /// <summary>
    /// Called with the reference given in SnapFullScreen. It receives no Lua state, so it works on
    /// the main state from wLua.
    /// </summary>
    static void SnapFullScreenCallback(int callbackRef, bool bResult, string fileName)
    {
        IntPtr L = wLua.L.L;
        LuaDLL.lua_rawgeti(L, LuaIndexes.LUA_REGISTRYINDEX, callbackRef);
        // The reference is released right after the function is fetched onto the stack, so each
        // reference fires at most once, while the fetched copy stays usable for the call.
        LuaDLL.luaL_unref(L, LuaIndexes.LUA_REGISTRYINDEX, callbackRef);
        // A nil entry is popped so the stack stays balanced before returning.
        if (LuaDLL.lua_isnil(L, -1))
        {
            LuaDLL.lua_pop(L, 1);
            return;
        }
        LuaDLL.lua_pushboolean(L, bResult);
        LuaDLL.lua_pushstring(L, fileName);
        // PCall(2, 0) passes the result flag and the file name as two arguments and keeps no
        // results.
        wLua.L.PCall(2, 0);
    }

    /// <summary>
    /// Expected call: (gameObject); it asks the component to drop the regions added through
    /// AddRegion.
    /// </summary>
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    //清除区域
    public static int ClearRegions(IntPtr L)
    {
        IntPtr objPtr = LuaDLL.lua_touserdata(L, 1);
        GameObject go = null;
        Object objectRet;
        if (LuaStatic.GetObj(objPtr, out objectRet))
        {
            go = (GameObject)objectRet;
        }
        else
        {
            LuaStatic.traceback(L, "Lua traceback:");
            LuaDLL.lua_error(L);
            return 1;
        }

        ECObjectComponent com = go.GetComponent<ECObjectComponent>();
        if (null == com)
        {
            LuaStatic.traceback(L, "Lua traceback:");
            LuaDLL.lua_error(L);
            return 1;
        }

        com.ClearRegions();
        return 0;
    }
#region proxy
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int NotifyObjectPos(IntPtr L)
    {
        // Expected call: (gameObject, positionTable). Unlike the other per-object entries, it
        // needs no ECObjectComponent and moves the transform directly.
        if (!LuaDLL.lua_isuserdata(L, 1))
        {
            LuaDLL.lua_pushstring(L, "NotifyObjectPos: param 1 must be gameobject");
            LuaDLL.lua_error(L);
            return 1;
        }

        if (!LuaDLL.lua_istable(L, 2))
        {
            LuaDLL.lua_pushstring(L, "NotifyObjectPos: param 2 must be vector3");
            LuaDLL.lua_error(L);
            return 1;
        }

        IntPtr objPtr = LuaDLL.lua_touserdata(L, 1);
        GameObject go = null;
        Object objectRet;
        if (LuaStatic.GetObj(objPtr, out objectRet))
        {
            go = (GameObject)objectRet;
        }
        else
        {
            LuaStatic.traceback(L, "Lua traceback:");
            LuaDLL.lua_error(L);
            return 1;
        }

        Vector3 point = LuaStatic.ReadVector3FromLua(L, 2);
        Debug.Log(point.y);
        // The y value is raised by 50 before the height lookup and then replaced by that lookup's
        // result, so the Lua y only shapes the query point; e.g. (3, 1, 4) is queried as (3, 51,
        // 4), and the final y is whatever GetSupportPlaneHeight returns.
        point.y += 50;
        point.y = ECUtility.GetSupportPlaneHeight(point, 0f);
        Debug.Log(point.y);
        go.transform.position = point;
        return 0;
    }
#endregion

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int AddECObjectComponent(IntPtr L)
    {
        // Argument 1 is the Lua-side object, pinned in the registry so the component can reach it
        // later; the reference is taken before the game object is checked, so a failed lookup
        // below releases it.
        LuaDLL.lua_pushvalue(L, 1);
        int objRef = LuaDLL.luaL_ref(L, LuaIndexes.LUA_REGISTRYINDEX);

        // The GameObject comes from slot 2 here, not slot 1 as in the other entries.
        IntPtr objPtr = LuaDLL.lua_touserdata(L, 2);
        GameObject go = null;
        Object objectRet;
        if (LuaStatic.GetObj(objPtr, out objectRet))
        {
            go = (GameObject)objectRet;
        }
        else
        {
            LuaDLL.luaL_unref(L, LuaIndexes.LUA_REGISTRYINDEX, objRef);
            LuaStatic.traceback(L, "Lua traceback:");
            LuaDLL.lua_error(L);
            return 1;
        }

        // Argument 3 is read as a boolean directly, so nil or a missing value gives false;
        // argument 4 is read only when it is not nil and otherwise stays false.
        bool firstFlag = LuaDLL.lua_toboolean(L, 3);
        bool secondFlag = false;
        if (!LuaDLL.lua_isnil(L, 4))
        {
            secondFlag = LuaDLL.lua_toboolean(L, 4);
        }

        // A second call on the same object keeps its component and hands it the new Lua object.
        ECObjectComponent com = go.GetComponent<ECObjectComponent>();
        if (com == null)
        {
            com = go.AddComponent<ECObjectComponent>();
        }
        com.InitObjRef(objRef, firstFlag, secondFlag);
        return 0;
    }
}
