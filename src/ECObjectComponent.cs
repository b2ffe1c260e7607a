using System;
using System.Collections.Generic;
using UnityEngine;
using LuaInterface;

/// <summary>
/// Per-object host of one running ECBehavior, the object's timers and its ground regions, driven
/// from Lua through GameLuaInterface.
/// </summary>
public class ECObjectComponent : MonoBehaviour
{
    class Region
    {
        public int index;
        public float minX, minZ, maxX, maxZ;
        public bool inside;
    }

    int m_objRef = LUAREF.LUA_NOREF;
    ECBehavior m_behavior;
    readonly ECTimerList m_timers = new ECTimerList();
    readonly List<Region> m_regions = new List<Region>();

    /// <summary>
    /// objRef is the registry reference of the Lua object that receives the region calls, replacing
    /// and releasing the one held before; the two flags belong to the Lua signature and nothing
    /// here reads them.
    /// </summary>
    public void InitObjRef(int objRef, bool firstFlag, bool secondFlag)
    {
        if (wLua.L != null)
        {
            LuaDLL.luaL_unref(wLua.L.L, LuaIndexes.LUA_REGISTRYINDEX, m_objRef);
        }
        m_objRef = objRef;
    }

    void Update()
    {
        float dt = Time.deltaTime;
        ECBehavior bev = m_behavior;
        // A Lua call made during Tick may already have replaced or removed the behavior.
        if (bev != null && bev.Tick(dt) && m_behavior == bev)
        {
            EndBehavior(BehaviorFinishState.Finish);
        }
        m_timers.Tick(dt);
        CheckRegions();
    }

    void OnDestroy()
    {
        if (m_behavior != null)
        {
            EndBehavior(BehaviorFinishState.Clear);
        }
        m_timers.Clear();
        m_regions.Clear();
        InitObjRef(LUAREF.LUA_NOREF, false, false);
    }

#region behavior
    public void AddMoveBehavior(Vector3 vDest, float speed, OnBehaviorFinsh onFinish)
    {
        ECMoveBehavior bev = ECMoveBehavior.Create();
        bev.ECObj = this;
        bev.SetData(vDest, speed, onFinish);
        Run(bev);
    }

    public void AddTurnBehavior(Vector3 vDir, float speed, OnBehaviorFinsh onFinish)
    {
        ECTurnBehavior bev = ECTurnBehavior.Create();
        bev.ECObj = this;
        bev.SetData(vDir, speed, onFinish);
        Run(bev);
    }

    /// <summary>
    /// The charge takes distance / speed seconds, the distance measured on the ground plane.
    /// </summary>
    public void AddChargeBehavior(Vector3 vDest, float speed, OnBehaviorFinsh onFinish)
    {
        Vector3 v = vDest - transform.position;
        v.y = 0f;
        ECChargeBehavior bev = ECChargeBehavior.Create();
        bev.ECObj = this;
        // A speed of 0 or less gives no time.
        bev.SetData(vDest, speed > 0f ? v.magnitude / speed : 0f, onFinish);
        Run(bev);
    }

    /// <summary>
    /// Returns (int)BehaviorType.Charge when a running charge took the point, else
    /// (int)BehaviorType.Invalid.
    /// </summary>
    public int ChangeChargeTargetPos(Vector3 vDest)
    {
        ECChargeBehavior charge = m_behavior as ECChargeBehavior;
        if (charge == null)
        {
            return (int)BehaviorType.Invalid;
        }
        charge.ChangeTargetPos(vDest);
        return (int)BehaviorType.Charge;
    }

    public void AddHPMoveBehavior(Vector3 vDest, float speed, bool bForce, OnBehaviorFinsh onFinish)
    {
        AddHPAutoMoveBehavior(vDest, speed, onFinish);
    }

    public void AddHPAutoMoveBehavior(Vector3 vDest, float speed, OnBehaviorFinsh onFinish)
    {
        ECHPAutoMoveBehavior bev = ECHPAutoMoveBehavior.Create();
        bev.ECObj = this;
        bev.SetData(vDest, speed, onFinish);
        Run(bev);
    }

    /// <summary>
    /// vO is the centre of the arc.
    /// </summary>
    public void AddHPArcMoveBehavior(Vector3 vO, Vector3 vDest, float speed, OnBehaviorFinsh onFinish)
    {
        ECHPArcMoveBehavior bev = ECHPArcMoveBehavior.Create();
        bev.ECObj = this;
        bev.SetData(vDest, vO, speed, onFinish);
        Run(bev);
    }

    public void ChangeHPArcMoveSpeed(float speed)
    {
        ECHPArcMoveBehavior arc = m_behavior as ECHPArcMoveBehavior;
        if (arc != null)
        {
            arc.ChangeSpeed(speed);
        }
    }

    public void AddHPControlMoveBehavior(float speed, Vector3 vDir, bool bForce, bool bFinishMove, OnBehaviorFinsh onFinish, int onPosCallback, int serial)
    {
        ECHPControlMoveBehavior bev = ECHPControlMoveBehavior.Create();
        bev.ECObj = this;
        bev.SetData(speed, vDir, onFinish, bForce, bFinishMove, onPosCallback, serial);
        Run(bev);
    }

    public void AddHPJoystickMoveBehavior(float speed, bool bForce, OnBehaviorFinsh onFinish)
    {
        ECHPFSJoystickMoveBehavior bev = ECHPFSJoystickMoveBehavior.Create();
        bev.ECObj = this;
        bev.SetData(speed, onFinish, bForce);
        Run(bev);
    }

    public void AddHPFSJoystickMoveBehavior(float speed, bool bForce, OnBehaviorFinsh onFinish, int serial)
    {
        ECHPFSJoystickMoveBehavior bev = ECHPFSJoystickMoveBehavior.Create();
        bev.ECObj = this;
        bev.SetData(speed, onFinish, bForce, serial);
        Run(bev);
    }

    public void AddFSJoystickMoveBehavior(float speed, Vector3 vDir, Vector3 vDest, OnBehaviorFinsh onFinish)
    {
        ECFSMoveBehavior bev = ECFSMoveBehavior.Create();
        bev.ECObj = this;
        bev.SetData(vDest, vDir, speed, onFinish);
        Run(bev);
    }

    /// <summary>
    /// Retargets a running FS move; does nothing otherwise.
    /// </summary>
    public void UpdateTargetPos(Vector3 vDir, Vector3 vDest)
    {
        ECFSMoveBehavior fs = m_behavior as ECFSMoveBehavior;
        if (fs != null)
        {
            fs.UpdateTargetPos(vDest, vDir);
        }
    }

    /// <summary>
    /// Ends the running behavior when it is of this type.
    /// </summary>
    public void RemoveBehavior(BehaviorType type)
    {
        if (m_behavior != null && m_behavior.Type == type)
        {
            EndBehavior(BehaviorFinishState.Remove);
        }
    }

    void Run(ECBehavior bev)
    {
        // The finish function of a replaced behavior may start another one, which is replaced in
        // turn.
        while (m_behavior != null)
        {
            EndBehavior(BehaviorFinishState.Replace);
        }
        m_behavior = bev;
    }

    void EndBehavior(BehaviorFinishState state)
    {
        ECBehavior bev = m_behavior;
        m_behavior = null;
        if (state != BehaviorFinishState.Finish)
        {
            bev.OnRemoved(state == BehaviorFinishState.Replace);
        }
        OnBehaviorFinsh onFinish = bev.OnFinish;
        ECBehaviorCache.Instance.CacheBehavior(bev);
        if (onFinish != null)
        {
            onFinish(state);
        }
    }
#endregion

#region timer
    public int AddTimer(float interval, bool looping, int callbackRef, int finishRef)
    {
        return m_timers.AddTimer(interval, looping, callbackRef, finishRef);
    }

    public void RemoveTimer(int ticket)
    {
        m_timers.RemoveTimer(ticket);
    }

    public void ResetTimer(int ticket)
    {
        m_timers.ResetTimer(ticket);
    }
#endregion

#region region
    /// <summary>
    /// A rectangle on the ground: x from px to px + sx, z from pz to pz + sz.
    /// </summary>
    public void AddRegion(int index, float px, float pz, float sx, float sz)
    {
        Region r = new Region();
        r.index = index;
        r.minX = px;
        r.minZ = pz;
        r.maxX = px + sx;
        r.maxZ = pz + sz;
        m_regions.Add(r);
    }

    public void ClearRegions()
    {
        m_regions.Clear();
    }

    void CheckRegions()
    {
        Vector3 p = transform.position;
        // Indexed so that a handler that clears or adds regions ends or extends the walk safely.
        for (int i = 0; i < m_regions.Count; i++)
        {
            Region r = m_regions[i];
            bool inside = p.x >= r.minX && p.x <= r.maxX && p.z >= r.minZ && p.z <= r.maxZ;
            if (inside != r.inside)
            {
                r.inside = inside;
                CallRegion(inside ? "OnEnterRegion" : "OnLeaveRegion", r.index);
            }
        }
    }

    /// <summary>
    /// Calls obj:method(index) on the Lua object (a table) given to InitObjRef, when it has that
    /// method.
    /// </summary>
    void CallRegion(string method, int index)
    {
        if (m_objRef == LUAREF.LUA_NOREF || wLua.L == null)
        {
            return;
        }
        IntPtr L = wLua.L.L;
        LuaDLL.lua_rawgeti(L, LuaIndexes.LUA_REGISTRYINDEX, m_objRef);
        // Indexing a value that is not a table would raise outside a protected call.
        if (!LuaDLL.lua_istable(L, -1))
        {
            LuaDLL.lua_pop(L, 1);
            return;
        }
        LuaDLL.lua_getfield(L, -1, method);
        if (!LuaDLL.lua_isfunction(L, -1))
        {
            LuaDLL.lua_pop(L, 2);
            return;
        }
        LuaDLL.lua_insert(L, -2);
        LuaDLL.lua_pushinteger(L, index);
        wLua.L.Call(2);
    }
#endregion
}
