/*
 * Exposes game-specific C# functions to Lua in three groups: global switches for the resource
 * loader, synchronous and asynchronous resource loads, and movement behaviours added to objects
 * that carry an ECObjectComponent. Each entry point follows the Lua C-function convention. It
 * reads arguments by stack index, raises a Lua error on a bad type, and returns how many results
 * it pushed. Lua callbacks are pinned in the registry with luaL_ref so they outlive the call. The
 * finish and load callbacks release that ref when they fire. The setters write static defaults
 * that LuaAsyncLoadResource reads on each later call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using LitJson;
using LuaInterface;
using AssetUtility;


//
// 此类声明开放给 lua 使用的游戏独有的 c# 函数
//
// 注册的函数放在该类的 Lua_funcs 静态变量中
public partial class GameLuaInterface {
    internal static LuaL_Reg[] Lua_funcs;

    /// <summary>
    /// Holds the same dictionary instance as LuaStatic.objs rather than a copy, so entries added
    /// through either name are visible through both.
    /// </summary>
    public static readonly Dictionary<long, object> objs = LuaStatic.objs;

    /// <summary>
    /// Default for argument 4 of LuaAsyncLoadResource when that argument is not a boolean; changed
    /// by SetDefaultSyncIO.
    /// </summary>
    static bool m_bDefaultSyncIO = false;
    /// <summary>
    /// Default for argument 5 of LuaAsyncLoadResource when that argument is not a boolean; changed
    /// by SetDefaultCreateImmidiate.
    /// </summary>
    static bool m_bDefaultCreateImmediate = false;
    /// <summary>
    /// Seconds of artificial delay added to async load callbacks; exactly 0 turns the delay path
    /// off entirely.
    /// </summary>
    static float m_resDelay = 0.0f;
    /// <summary>
    /// When true, the delay also applies to load callbacks that fire before the load call has
    /// returned.
    /// </summary>
    static bool m_resDelayOnCache = false;

    static ObveTec.Crypto.MD5 m_md5 = null;

	private static bool m_bProtoStaticEnable = false;

    private static Dictionary<int, int> protocols = new Dictionary<int, int>();
    private static Dictionary<int, double> proto_times = new Dictionary<int, double>();

    /// <summary>
    /// Finds the GameObject named "panel_joystick" once and caches it, then fetches UIJoystick from
    /// it on every access. If none exists it returns null and searches again on the next access.
    /// Unity's overloaded == makes a destroyed cached panel compare equal to null, which also
    /// triggers a fresh search.
    /// </summary>
    static UIJoystick joystick
    {
        get
        {
            if (null == goPanelJoystick)
            {
                goPanelJoystick = GameObject.Find("panel_joystick");

                if (null == goPanelJoystick)
                    return null;

                return goPanelJoystick.GetComponent<UIJoystick>();
            }
            else
            {
                return goPanelJoystick.GetComponent<UIJoystick>();
            }
        }
    }
    static GameObject goPanelJoystick = null;
	static FileStream proto_fs = null;
	static BinaryWriter proto_bw = null;
	static BinaryReader proto_br = null;

    //判断两个物体是否相等 ****谨慎使用****
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    private static int Equals(IntPtr L)
    {
        // o1 is the top of the stack, i.e. the last argument, and o2 the one below it.
        object o1 = Funcs.GetObj(L, -1);
        object o2 = Funcs.GetObj(L, -2);
        // object == compares references, not contents, so two distinct string instances or two
        // separately boxed numbers with equal values give false.
        LuaDLL.lua_pushboolean(L, o1 == o2);
        return 1;
    }

    //读取参数但不做任何处理
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    private static int PauseTrigger(IntPtr L)
    {
        // A non-number first argument leaves the id at 0, and a non-string second argument leaves
        // the name empty; nothing is returned to Lua.
        int nTriggerId = 0;
        if (LuaDLL.lua_isnumber(L, 1))
        {
            nTriggerId = LuaDLL.lua_tointeger(L, 1);
        }

        string strTriggerName = String.Empty;
        if (LuaDLL.lua_isstring(L, 2))
        {
            strTriggerName = LuaDLL.lua_tostring(L, 2);
        }

        return 0;
    }

    //设置是否同步读取文件 ****谨慎使用****
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    private static int SetDefaultSyncIO(IntPtr L)
    {
        // lua_toboolean maps nil or a missing argument to false, so calling this with no argument
        // restores asynchronous IO as the default.
        m_bDefaultSyncIO = LuaDLL.lua_toboolean(L, 1);

        return 0;
    }

    //设置资源是否立即创建 ****谨慎使用****
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    private static int SetDefaultCreateImmidiate(IntPtr L)
    {
        // A missing or nil argument gives false, the same as in SetDefaultSyncIO.
        m_bDefaultCreateImmediate = LuaDLL.lua_toboolean(L, 1);

        return 0;
    }

    //设置加载超时时间 ****谨慎使用****
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    private static int SetLoadTimeLimit(IntPtr L)
    {
        // A non-number argument reads as 0; the double is narrowed to float before it is stored.
        double timeLimit = LuaDLL.lua_tonumber(L, 1);

        ResourceLoader.LoadTimeLimit = (float)timeLimit;

        return 0;
    }

    //设置立即创建资源的阈值 ****谨慎使用****
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    private static int SetCreateImmidiateThreshold(IntPtr L)
    {
        // Stored as an integer; a non-number argument reads as 0.
        ResourceLoader.CreateImmidiateThreshold = LuaDLL.lua_tointeger(L, 1);

        return 0;
    }

    //设置资源延迟 ****谨慎使用****
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    private static int SetResDelay(IntPtr L)
    {
        // Both values are read at the moment each async callback fires, not when the load was
        // started. For example, a load started with delay 0 still takes the direct path even if
        // the delay is raised before it completes.
        double delay = LuaDLL.lua_tonumber(L, 1);
        bool bCacheDelayed = LuaDLL.lua_toboolean(L, 2);

        m_resDelay = (float)delay;
        m_resDelayOnCache = bCacheDelayed;

        return 0;
    }

    //获取资源延时
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    private static int GetResDelay(IntPtr L)
    {
        // Returns two results in this order: the delay in seconds, then the on-cache flag.
        LuaDLL.lua_pushnumber(L, m_resDelay);
        LuaDLL.lua_pushboolean(L, m_resDelayOnCache);

        return 2;
    }

    //通过协程延迟调用加载完成回调
    private static IEnumerator DelayCallOnLoadFinish(float delay, Action<UnityEngine.Object> callback, UnityEngine.Object asset)
    {
        // WaitForSeconds counts scaled game time, so a zero or reduced Time.timeScale stretches or
        // stalls the wait. The coroutine must be started through StartCoroutine to run at all.
        yield return new WaitForSeconds(delay);

        callback(asset);
    }

    //异步读取资源
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int LuaAsyncLoadResource(IntPtr L)
    {
        // lua_isstring also accepts numbers, which lua_tostring then converts to their text form.
        if (!LuaDLL.lua_isstring(L, 1))
        {
            LuaDLL.lua_pushstring(L, "LuaAsyncLoadResource: first param must be string");
            LuaDLL.lua_error(L);
            return 1;
        }

        if (!LuaDLL.lua_isfunction(L, 2))
        {
            LuaDLL.lua_pushstring(L, "LuaAsyncLoadResource: second param must be function");
            LuaDLL.lua_error(L);
            return 1;
        }

        string resname = LuaDLL.lua_tostring(L, 1);

        // Arguments 3 to 5 are optional; anything other than a boolean there, nil included, falls
        // back to the default.
        bool bClearAlone = true; //默认释放资源
        if (LuaDLL.lua_isboolean(L, 3))
        {
            bClearAlone = LuaDLL.lua_toboolean(L, 3);
        }
        bool bSyncIO = m_bDefaultSyncIO;
        if (LuaDLL.lua_isboolean(L, 4))
        {
            bSyncIO = LuaDLL.lua_toboolean(L, 4);
        }
        bool bCreateImmediate = m_bDefaultCreateImmediate;
        if (LuaDLL.lua_isboolean(L, 5))
        {
            bCreateImmediate = LuaDLL.lua_toboolean(L, 5);
        }

        // The function slot disappears when this call returns, so a copy is pinned in the
        // registry. This keeps it from being collected until the load callback runs.
        LuaDLL.lua_pushvalue(L, 2);
        int callbackRef = LuaDLL.luaL_ref(L, LuaIndexes.LUA_REGISTRYINDEX);

        // Captured by the closure and filled only on the failure path, to name the callback in the
        // warning.
        string callbackInfo = String.Empty;

        Action<UnityEngine.Object> callback = delegate(UnityEngine.Object asset)
        {
            #region call delay load info
            // A null wLua.L means the Lua state is gone, so the callback returns without touching
            // the registry.
            if (wLua.L == null)
            {
                return;
            }

            // The ref is fetched and released at once, so the Lua function is delivered a single
            // time.
            LuaDLL.lua_rawgeti(L, LuaIndexes.LUA_REGISTRYINDEX, callbackRef);
            LuaDLL.luaL_unref(L, LuaIndexes.LUA_REGISTRYINDEX, callbackRef);

            //脚本失效
            if (LuaDLL.lua_isnil(L, -1))
            {
                LuaDLL.lua_pop(L, 1);
                return;
            }
            #endregion

            // The function is duplicated because the protected call consumes one copy. The copy
            // left below it is popped after the call on both paths: on success it is the top item,
            // and on failure it sits under the error message.
            LuaDLL.lua_pushvalue(L, -1); //为了以防万一，为了调用函数后还可以使用
            // On success the asset is pushed as a userdata tagged with its runtime type name, e.g.
            // "Texture2D", as the callback's only argument.
            if (null != asset)
            {
                string gameObjectType = asset.GetType().Name;
                LuaStatic.addGameObject2Lua(L, asset, gameObjectType);
            }
            else
            {
                LuaDLL.lua_pushvalue(L, -1); //为了调用函数后输出日志
                callbackInfo = wLua.L.GetFunctionInfo();

                Debug.LogWarning("LuaAsyncLoadResource failed to load: " + resname + ", cb: " + callbackInfo);
                
                LuaDLL.lua_pushnil(L); //失败需要处理 
            }

            // Protected call with one argument and no results, so a Lua error inside the callback
            // is logged here instead of propagating into the resource manager.
            bool success = wLua.L.PCallWithFunctionInfo(1, 0);
            if (success)
            {
                LuaDLL.lua_pop(L, 1);
            }
            else
            {
                // On failure the error message sits on top of the remaining function copy, so two
                // pops restore the stack.
                string err = LuaDLL.lua_tostring(L, -1);
                LuaDLL.lua_pop(L, 1);
                LuaDLL.lua_pop(L, 1); //弹出lua函数的函数

                Debug.LogError(err);
            }
        };

        // An exact float comparison: only a delay of exactly 0 skips the delay wrapper.
        if (m_resDelay == 0.0f)
        {
            if (bClearAlone)
            {
                ResourceManager.AsyncLoadResourceAndCleanUp(resname, bSyncIO, bCreateImmediate, callback);
            }
            else
            {
                ResourceManager.AsyncLoadResource(resname, bSyncIO, bCreateImmediate, callback);
            }
        }
        else
        {
            // True only while the ResourceManager call below is still running. The closure
            // captures the variable itself, so a callback that fires during that call sees true,
            // and one that fires later sees the false set at the end of this branch.
            bool bSyncReturnFlag = true;

            #region delay callback
            Action<UnityEngine.Object> callbackDelayer = delegate(UnityEngine.Object asset)
            {
                // Callbacks that arrive after the load call returned are always delayed. Callbacks
                // that arrive during the call are delayed only when m_resDelayOnCache is set;
                // otherwise they run at once.
                if (m_resDelayOnCache || !bSyncReturnFlag)
                {
                    // The factor 0.5 + NextDouble()/2 lies in [0.5, 1.0). For example, with
                    // m_resDelay = 2 the wait falls between 1 and 2 seconds. The coroutine runs on
                    // EntryPoint.Instance.
                    EntryPoint.Instance.StartCoroutine(DelayCallOnLoadFinish(m_resDelay * (float)(0.5 + new System.Random().NextDouble() / 2), callback, asset));
                }
                else
                {
                    callback(asset);
                }
            };
            #endregion

            if (bClearAlone)
            {
                ResourceManager.AsyncLoadResourceAndCleanUp(resname, bSyncIO, bCreateImmediate, callbackDelayer);
            }
            else
            {
                ResourceManager.AsyncLoadResource(resname, bSyncIO, bCreateImmediate, callbackDelayer);
            }

            bSyncReturnFlag = false;
        }

        return 0;
    }

    //同步读取资源
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int LuaSyncLoadResource(IntPtr L)
    {
        if (!LuaDLL.lua_isstring(L, 1))
        {
            LuaDLL.lua_pushstring(L, "LuaSyncLoadResource: first param must be string");
            LuaDLL.lua_error(L);
            return 1;
        }

        // Arguments: resource name, then an optional boolean that chooses the clean-up variant of
        // the load (default true).
        string resname = LuaDLL.lua_tostring(L, 1);

        bool bClearAlone = true;
        if (LuaDLL.lua_isboolean(L, 2))
        {
            bClearAlone = LuaDLL.lua_toboolean(L, 2);
        }

        UnityEngine.Object asset;
        if (bClearAlone)
        {
            asset = ResourceManager.LoadResourceAndCleanUp(resname);
        }
        else
        {
            asset = ResourceManager.LoadResource(resname);
        }

        // Always returns one result: the asset userdata, or nil after a warning when the load
        // fails.
        if (null != asset)
        {
            string gameObjectType = asset.GetType().Name;
            LuaStatic.addGameObject2Lua(L, asset, gameObjectType);
        }
        else
        {
            Debug.LogWarning("LuaSyncLoadResource failed to load: " + resname);
            LuaDLL.lua_pushnil(L);
        }

        return 1;
    }

    //打印资源缓存数据
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    private static int PrintResourceCache(IntPtr L)
    {
        // Takes no arguments and returns nothing to Lua.
        ResourceManager.PrintAllResources();
        return 0;
    }

    //清除资源缓存数据
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    private static int ClearResourceCache(IntPtr L)
    {
        // Clears the whole cache regardless of arguments; returns nothing to Lua.
        ResourceManager.UnloadAllResources();
        return 0;
    }

    //设置读取文件线程的优先级 ****谨慎使用****
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    private static int SetFileLoaderLowPriority(IntPtr L)
    {
        // true selects BelowNormal and false or nil selects Normal for the file loader thread.
        bool bLowPriority = LuaDLL.lua_toboolean(L, 1);

        FileLoader.SetThreadPriority(bLowPriority ? System.Threading.ThreadPriority.BelowNormal : System.Threading.ThreadPriority.Normal);

        return 0;
    }

    //设置行为结束时的 lua 回调
    private static OnBehaviorFinsh SetBehaviorOnFinishCallback(IntPtr L, int nCallBackIndex)
    {
        // Pins the Lua function at nCallBackIndex in the registry. The returned delegate keeps the
        // L it was created with and uses it when the behaviour ends.
        LuaDLL.lua_pushvalue(L, nCallBackIndex);
        int callbackRef = LuaDLL.luaL_ref(L, LuaIndexes.LUA_REGISTRYINDEX);

        //把那个function传递下去
        OnBehaviorFinsh callback = delegate(BehaviorFinishState FinishState)
        {
            if (wLua.L == null)
            {
                return;
            }

            // Clear only releases the ref without calling Lua. Any other state fetches the
            // function, releases the ref, and calls it with the state as an integer, so the
            // delegate delivers one notification.
            if (BehaviorFinishState.Clear == FinishState)
            {
                LuaDLL.luaL_unref(L, LuaIndexes.LUA_REGISTRYINDEX, callbackRef);
            }
            else
            {
                LuaDLL.lua_rawgeti(L, LuaIndexes.LUA_REGISTRYINDEX, callbackRef);
                LuaDLL.luaL_unref(L, LuaIndexes.LUA_REGISTRYINDEX, callbackRef);
                LuaDLL.lua_pushinteger(L, (int)FinishState);
                wLua.L.Call(1);
            }
        };

        return callback;
    }

    //设置行为每帧的 lua 回调
    private static OnBehaviorTick SetBehaviorOnTickCallback(IntPtr L, int nCallBackIndex)
    {
        // Unlike the finish callback, this ref stays pinned across every tick and is released only
        // when the delegate is called with bEnd true.
        LuaDLL.lua_pushvalue(L, nCallBackIndex);
        int callbackRef = LuaDLL.luaL_ref(L, LuaIndexes.LUA_REGISTRYINDEX);

        OnBehaviorTick callback = delegate(bool bEnd)
        {
            if (wLua.L == null)
            {
                return false;
            }

            if (bEnd)
            {
                LuaDLL.luaL_unref(L, LuaIndexes.LUA_REGISTRYINDEX, callbackRef);
                return false;
            }
            else
            {
                // Runs the function with no arguments and reads the top of the stack as its
                // result. nil or false give false, and the value is popped before returning.
                LuaDLL.lua_rawgeti(L, LuaIndexes.LUA_REGISTRYINDEX, callbackRef);
                wLua.L.Call(0);
                bool bFlag = LuaDLL.lua_toboolean(L, -1);

                LuaDLL.lua_pop(L, 1);

                return bFlag;
            }
        };

        return callback;
    }

    //移动到目标点
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int AddMoveBehavior(IntPtr L)
    {
        // Arguments: gameobject userdata, target position table, speed number, and an optional
        // finish function.
        if (!LuaDLL.lua_isuserdata(L, 1))
        {
            LuaDLL.lua_pushstring(L, "AddMoveBehavior: param 1 must be gameobject");
            LuaDLL.lua_error(L);
            return 1;
        }

        if (!LuaDLL.lua_istable(L, 2))
        {
            LuaDLL.lua_pushstring(L, "AddMoveBehavior: param 2 must be vector3");
            LuaDLL.lua_error(L);
            return 1;
        }

        if (!LuaDLL.lua_isnumber(L, 3))
        {
            LuaDLL.lua_pushstring(L, "AddMoveBehavior: param 3 must be float");
            LuaDLL.lua_error(L);
            return 1;
        }

        // The callback counts as present whenever a fourth argument exists, so an explicit nil
        // there fails the function check below.
        bool bHasCallBack = LuaDLL.lua_gettop(L) > 3;

        if (bHasCallBack && !LuaDLL.lua_isfunction(L, 4))
        {
            LuaDLL.lua_pushstring(L, "AddMoveBehavior: param 4 must be function");
            LuaDLL.lua_error(L);
            return 1;
        }

        IntPtr objPtr = LuaDLL.lua_touserdata(L, 1);
        GameObject gameObject = null;
        object objectRet = null;

        // GetObj looks the userdata up in the object registry. An unknown pointer raises a Lua
        // error with a traceback, and an object that is not a GameObject makes the cast throw
        // InvalidCastException.
        if (LuaStatic.GetObj(objPtr, out objectRet))
        {
            gameObject = (GameObject)objectRet;
        }
        else
        {
            LuaStatic.traceback(L, "Lua traceback:");
            LuaDLL.lua_error(L);
            return 1;
        }

        ECObjectComponent ecObjectCom = gameObject.GetComponent<ECObjectComponent>();

        // Objects without an ECObjectComponent are rejected with a traceback error before any
        // callback is created.
        if (ecObjectCom == null)
        {
            LuaStatic.traceback(L, "Lua traceback:");
            LuaDLL.lua_error(L);

            return 1;
        }

        Vector3 vTargetPos = LuaStatic.ReadVector3FromLua(L, 2); //目标地点
        float fMovingPower = LuaDLL.lua_tofloat(L, 3); //角色移动速度
        OnBehaviorFinsh callback = null;
        if (bHasCallBack)
        {
            // The finish callback is built only after every check passes, so a rejected call never
            // leaves a function pinned in the registry.
            callback = SetBehaviorOnFinishCallback(L, 4);
        }

        ecObjectCom.AddMoveBehavior(vTargetPos, fMovingPower, callback);

        return 0;
    }

    //角色移动到目标点
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int AddHPMoveBehavior(IntPtr L)
    {
        // Like AddMoveBehavior, but argument 4 is a required boolean passed on as bForce, and the
        // optional finish function moves to argument 5.
        if (!LuaDLL.lua_isuserdata(L, 1))
        {
            LuaDLL.lua_pushstring(L, "AddMoveBehavior: param 1 must be gameobject");
            LuaDLL.lua_error(L);
            return 1;
        }

        if (!LuaDLL.lua_istable(L, 2))
        {
            LuaDLL.lua_pushstring(L, "AddMoveBehavior: param 2 must be vector3");
            LuaDLL.lua_error(L);
            return 1;
        }

        if (!LuaDLL.lua_isnumber(L, 3))
        {
            LuaDLL.lua_pushstring(L, "AddMoveBehavior: param 3 must be float");
            LuaDLL.lua_error(L);
            return 1;
        }

        if (!LuaDLL.lua_isboolean(L, 4))
        {
            LuaDLL.lua_pushstring(L, "AddMoveBehavior: param 4 must be bool");
            LuaDLL.lua_error(L);
            return 1;
        }

        // A fifth argument of any type, nil included, must be a function.
        bool bHasCallBack = LuaDLL.lua_gettop(L) > 4;

        if (bHasCallBack && !LuaDLL.lua_isfunction(L, 5))
        {
            LuaDLL.lua_pushstring(L, "AddMoveBehavior: param 4 must be function");
            LuaDLL.lua_error(L);
            return 1;
        }

        IntPtr objPtr = LuaDLL.lua_touserdata(L, 1);
        GameObject gameObject = null;
        object objectRet = null;

        if (LuaStatic.GetObj(objPtr, out objectRet))
        {
            gameObject = (GameObject)objectRet;
        }
        else
        {
            LuaStatic.traceback(L, "Lua traceback:");
            LuaDLL.lua_error(L);
            return 1;
        }

        ECObjectComponent ecObjectCom = gameObject.GetComponent<ECObjectComponent>();

        if (ecObjectCom == null)
        {
            LuaStatic.traceback(L, "Lua traceback:");
            LuaDLL.lua_error(L);

            return 1;
        }

        Vector3 vTargetPos = LuaStatic.ReadVector3FromLua(L, 2);
        float fMovingPower = LuaDLL.lua_tofloat(L, 3);
        bool bForce = LuaDLL.lua_toboolean(L, 4);

        OnBehaviorFinsh callback = null;
        if (bHasCallBack)
        {
            callback = SetBehaviorOnFinishCallback(L, 5);
        }

        ecObjectCom.AddHPMoveBehavior(vTargetPos, fMovingPower, bForce, callback);

        return 0;
    }

    //角色由摇杆控制移动（可指定序号）
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int AddHPFSJoystickMoveBehavior(IntPtr L)
    {
        // Arguments: gameobject, speed, force flag, an optional finish function, and an optional
        // serial number (default 40).
        if (!LuaDLL.lua_isuserdata(L, 1))
        {
            LuaDLL.lua_pushstring(L, "AddHPFSJoystickMoveBehavior: param 1 must be gameobject");
            LuaDLL.lua_error(L);
            return 1;
        }

        if (!LuaDLL.lua_isnumber(L, 2))
        {
            LuaDLL.lua_pushstring(L, "AddHPFSJoystickMoveBehavior: param 2 must be float");
            LuaDLL.lua_error(L);
            return 1;
        }

        if (!LuaDLL.lua_isboolean(L, 3))
        {
            LuaDLL.lua_pushstring(L, "AddHPFSJoystickMoveBehavior: param 3 must be boolean");
            LuaDLL.lua_error(L);
            return 1;
        }

        bool bHasCallBack = LuaDLL.lua_gettop(L) > 3;

        if (bHasCallBack && !LuaDLL.lua_isfunction(L, 4))
        {
            LuaDLL.lua_pushstring(L, "AddHPFSJoystickMoveBehavior: param 4 must be function");
            LuaDLL.lua_error(L);
            return 1;
        }

        // The serial at argument 5 can only be given after a fourth argument. Because argument 4
        // rejects nil, passing a serial also requires passing a real finish function.
        bool bHasSerial = LuaDLL.lua_gettop(L) > 4;

        if (bHasSerial && !LuaDLL.lua_isnumber(L, 5))
        {
            LuaDLL.lua_pushstring(L, "AddHPJoystickMoveBehavior: param 5 must be number");
            LuaDLL.lua_error(L);
            return 1;
        }

        IntPtr objPtr = LuaDLL.lua_touserdata(L, 1);
        GameObject gameObject = null;
        object objectRet = null;

        if (LuaStatic.GetObj(objPtr, out objectRet))
        {
            gameObject = (GameObject)objectRet;
        }
        else
        {
            LuaStatic.traceback(L, "Lua traceback:");
            LuaDLL.lua_error(L);
            return 1;
        }

        ECObjectComponent ecObjectCom = gameObject.GetComponent<ECObjectComponent>();

        if (ecObjectCom == null)
        {
            LuaStatic.traceback(L, "Lua traceback:");
            LuaDLL.lua_error(L);

            return 1;
        }

        float fMovingPower = LuaDLL.lua_tofloat(L, 2);
        bool bForce = LuaDLL.lua_toboolean(L, 3);

        OnBehaviorFinsh callback = null;
        if (bHasCallBack)
        {
            callback = SetBehaviorOnFinishCallback(L, 4);
        }

        // With no fifth argument the value 40 is forwarded unchanged.
        int iSerial = 40;
        if (bHasSerial)
        {
            iSerial = LuaDLL.lua_tointeger(L, 5);
        }

        ecObjectCom.AddHPFSJoystickMoveBehavior(fMovingPower, bForce, callback, iSerial);

        return 0;
    }

    //角色移动（通过摇杆控制）
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int AddHPJoystickMoveBehavior(IntPtr L)
    {
        // Arguments: gameobject, speed, force flag, and an optional finish function; there is no
        // serial variant here.
        if (!LuaDLL.lua_isuserdata(L, 1))
        {
            LuaDLL.lua_pushstring(L, "AddHPJoystickMoveBehavior: param 1 must be gameobject");
            LuaDLL.lua_error(L);
            return 1;
        }

        if (!LuaDLL.lua_isnumber(L, 2))
        {
            LuaDLL.lua_pushstring(L, "AddHPJoystickMoveBehavior: param 2 must be float");
            LuaDLL.lua_error(L);
            return 1;
        }

        if (!LuaDLL.lua_isboolean(L, 3))
        {
            LuaDLL.lua_pushstring(L, "AddHPJoystickMoveBehavior: param 3 must be bool");
            LuaDLL.lua_error(L);
            return 1;
        }

        bool bHasCallBack = LuaDLL.lua_gettop(L) > 3;

        if (bHasCallBack && !LuaDLL.lua_isfunction(L, 4))
        {
            LuaDLL.lua_pushstring(L, "AddHPJoystickMoveBehavior: param 4 must be function");
            LuaDLL.lua_error(L);
            return 1;
        }

        IntPtr objPtr = LuaDLL.lua_touserdata(L, 1);
        GameObject gameObject = null;
        object objectRet = null;

        if (LuaStatic.GetObj(objPtr, out objectRet))
        {
            gameObject = (GameObject)objectRet;
        }
        else
        {
            LuaStatic.traceback(L, "Lua traceback:");
            LuaDLL.lua_error(L);
            return 1;
        }

        ECObjectComponent ecObjectCom = gameObject.GetComponent<ECObjectComponent>();

        if (ecObjectCom == null)
        {
            LuaStatic.traceback(L, "Lua traceback:");
            LuaDLL.lua_error(L);

            return 1;
        }

        float fMovingPower = LuaDLL.lua_tofloat(L, 2);
        bool bForce = LuaDLL.lua_toboolean(L, 3);

        OnBehaviorFinsh callback = null;
        if (bHasCallBack)
        {
            callback = SetBehaviorOnFinishCallback(L, 4);
        }

        ecObjectCom.AddHPJoystickMoveBehavior(fMovingPower, bForce, callback);

        return 0;
    }

    //带弧度的角色移动
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int AddHPArcMoveBehavior(IntPtr L)
    {
        // Arguments: gameobject, starting direction table, target position table, speed, and an
        // optional finish function at index 5.
        if (!LuaDLL.lua_isuserdata(L, 1))
        {
            LuaDLL.lua_pushstring(L, "AddArcMoveBehavior: param 1 must be gameobject");
            LuaDLL.lua_error(L);
            return 1;
        }

        if (!LuaDLL.lua_istable(L, 2))
        {
            LuaDLL.lua_pushstring(L, "AddArcMoveBehavior: param 2 must be vector3");
            LuaDLL.lua_error(L);
            return 1;
        }

        if (!LuaDLL.lua_istable(L, 3))
        {
            LuaDLL.lua_pushstring(L, "AddArcMoveBehavior: param 3 must be vector3");
            LuaDLL.lua_error(L);
            return 1;
        }

        if (!LuaDLL.lua_isnumber(L, 4))
        {
            LuaDLL.lua_pushstring(L, "AddArcMoveBehavior: param 4 must be float");
            LuaDLL.lua_error(L);
            return 1;
        }

        bool bHasCallBack = LuaDLL.lua_gettop(L) > 4;

        if (bHasCallBack && !LuaDLL.lua_isfunction(L, 5))
        {
            LuaDLL.lua_pushstring(L, "AddMoveBehavior: param 5 must be function");
            LuaDLL.lua_error(L);
            return 1;
        }

        IntPtr objPtr = LuaDLL.lua_touserdata(L, 1);
        GameObject gameObject = null;
        object objectRet = null;

        if (LuaStatic.GetObj(objPtr, out objectRet))
        {
            gameObject = (GameObject)objectRet;
        }
        else
        {
            LuaStatic.traceback(L, "Lua traceback:");
            LuaDLL.lua_error(L);
            return 1;
        }

        ECObjectComponent ecObjectCom = gameObject.GetComponent<ECObjectComponent>();

        if (ecObjectCom == null)
        {
            LuaStatic.traceback(L, "Lua traceback:");
            LuaDLL.lua_error(L);

            return 1;
        }

        // The direction is read from argument 2 and the target from argument 3, and they are
        // passed on in that order.
        Vector3 vOriginDir = LuaStatic.ReadVector3FromLua(L, 2);
        Vector3 vTargetPos = LuaStatic.ReadVector3FromLua(L, 3);
        float fMovingPower = LuaDLL.lua_tofloat(L, 4);

        OnBehaviorFinsh callback = null;
        if (bHasCallBack)
        {
            callback = SetBehaviorOnFinishCallback(L, 5);

        }

        ecObjectCom.AddHPArcMoveBehavior(vOriginDir, vTargetPos, fMovingPower, callback);

        return 0;
    }

    //角色按指定方向移动
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int AddHPControlMoveBehavior(IntPtr L)
    {
        // Arguments: gameobject, speed, direction table, force flag, finish-move flag, an optional
        // finish function, an optional tick function, and an optional serial.
        if (!LuaDLL.lua_isuserdata(L, 1))
        {
            LuaDLL.lua_pushstring(L, "AddHPControlMoveBehavior: param 1 must be gameobject");
            LuaDLL.lua_error(L);
            return 1;
        }

        if (!LuaDLL.lua_isnumber(L, 2))
        {
            LuaDLL.lua_pushstring(L, "AddHPControlMoveBehavior: param 2 must be float");
            LuaDLL.lua_error(L);
            return 1;
        }

        if (!LuaDLL.lua_istable(L, 3))
        {
            LuaDLL.lua_pushstring(L, "AddHPControlMoveBehavior: param 3 must be Vector3");
            LuaDLL.lua_error(L);
            return 1;
        }

        if (!LuaDLL.lua_isboolean(L, 4))
        {
            LuaDLL.lua_pushstring(L, "AddHPControlMoveBehavior: param 4 must be bool");
            LuaDLL.lua_error(L);
            return 1;
        }

        if (!LuaDLL.lua_isboolean(L, 5))
        {
            LuaDLL.lua_pushstring(L, "AddHPControlMoveBehavior: param 5 must be bool");
            LuaDLL.lua_error(L);
            return 1;
        }

        bool bHasCallBack = LuaDLL.lua_gettop(L) > 5;

        // Unlike the other movement entries, arguments 6 and 7 accept nil as a placeholder, so a
        // tick function or serial can be given without a finish callback.
        if (bHasCallBack && (!LuaDLL.lua_isfunction(L, 6) && !LuaDLL.lua_isnil(L, 6)))
        {
            LuaDLL.lua_pushstring(L, "AddHPControlMoveBehavior: param 6 must be function");
            LuaDLL.lua_error(L);
            return 1;
        }

        bool bHasTickFunc = LuaDLL.lua_gettop(L) > 6;

        if (bHasTickFunc && (!LuaDLL.lua_isfunction(L, 7) && !LuaDLL.lua_isnil(L, 7)))
        {
            LuaDLL.lua_pushstring(L, "AddHPControlMoveBehavior: param 7 must be function or nil");
            LuaDLL.lua_error(L);
            return 1;
        }

        bool bHasSerial = LuaDLL.lua_gettop(L) > 7;

        if (bHasSerial && !LuaDLL.lua_isnumber(L, 8))
        {
            LuaDLL.lua_pushstring(L, "AddHPControlMoveBehavior: param 8 must be number");
            LuaDLL.lua_error(L);
            return 1;
        }

        IntPtr objPtr = LuaDLL.lua_touserdata(L, 1);
        GameObject gameObject = null;
        object objectRet = null;

        if (LuaStatic.GetObj(objPtr, out objectRet))
        {
            gameObject = (GameObject)objectRet;
        }
        else
        {
            LuaStatic.traceback(L, "Lua traceback:");
            LuaDLL.lua_error(L);
            return 1;
        }

        ECObjectComponent ecObjectCom = gameObject.GetComponent<ECObjectComponent>();

        if (ecObjectCom == null)
        {
            LuaStatic.traceback(L, "Lua traceback:");
            LuaDLL.lua_error(L);
            return 1;
        }

        float fMovingPower = LuaDLL.lua_tofloat(L, 2);
        Vector3 vMovingDirection = LuaStatic.ReadVector3FromLua(L, 3);
        bool bForce = LuaDLL.lua_toboolean(L, 4);
        bool bFinishMove = LuaDLL.lua_toboolean(L, 5);

        // An explicit nil at argument 6 leaves the callback null, so nothing is pinned for it.
        OnBehaviorFinsh callback = null;
        if (bHasCallBack && !LuaDLL.lua_isnil(L, 6))
        {
            callback = SetBehaviorOnFinishCallback(L, 6);
        }

        // The tick function is pinned as a raw registry ref and passed to the component as an
        // integer. It stays 0 when argument 7 is absent or nil, and nothing in this method
        // releases it. For example, (obj, 3, dir, false, true, nil, f) gives a null callback, a
        // ref for f and a serial of 40.
        int callbackRef = 0;
        if (bHasTickFunc)
        {
            if (!LuaDLL.lua_isnil(L, 7))
            {
                LuaDLL.lua_pushvalue(L, 7);
                callbackRef = LuaDLL.luaL_ref(L, LuaIndexes.LUA_REGISTRYINDEX);
            }
        }

        // With no eighth argument the value 40 is forwarded, as in AddHPFSJoystickMoveBehavior.
        int iSerial = 40;
        if (bHasSerial)
        {
            iSerial = LuaDLL.lua_tointeger(L, 8);
        }

        ecObjectCom.AddHPControlMoveBehavior(fMovingPower, vMovingDirection, bForce, bFinishMove, callback, callbackRef, iSerial);

        return 0;
    }
}
