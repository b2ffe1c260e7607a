/*
 * Reads the on-screen joystick each frame and turns it into a camera-relative horizontal
 * direction. It hands that direction, the grounded position one step ahead and dt to the Lua
 * global CommitProcToLogic. It never moves the transform itself, and Tick never reports
 * completion. Objects come from ECBehaviorCache when available, and Tick skips the frame in which
 * Create was called.
 */
using UnityEngine;
using GAPI;
using GNET;
using LogicProcess;

public class ECHPFSJoystickMoveBehavior : ECBehavior
{
    private ECHPFSJoystickMoveBehavior()
    {
        m_Type = BehaviorType.FSHPJoystickMove;
    }

    private static GameObject goPanelJoystick;
    private UIJoystick joystick
    {
        get
        {
            if (goPanelJoystick == null)
            {
                // The panel is found by name once and kept in a static field; Unity's null check
                // also fires for a destroyed panel, so the next access searches again.
                goPanelJoystick = GameObject.Find("panel_joystick");
                return goPanelJoystick == null ? null : goPanelJoystick.GetComponent<UIJoystick>();
            }
            else
            {
                return goPanelJoystick.GetComponent<UIJoystick>();
            }
        }
    }

    private Camera camera
    {
        get { return ECGame.Instance.MainCamera.CurCam; }
    }

    public override ECObjectComponent ECObj
    {
        set
        {
            m_ECObj = value;
            m_Trans = m_ECObj == null ? null : m_ECObj.gameObject.transform;
        }
    }

    float m_fSpeed = 0f;
    Vector3 m_vLastNotifyPos;
    Transform m_Trans;
    bool m_bSync;
    float m_frametime;
    bool m_bIsSkillMove;

    int _createframecount;
    public static ECHPFSJoystickMoveBehavior Create()
    {
        ECHPFSJoystickMoveBehavior bev = (ECHPFSJoystickMoveBehavior)ECBehaviorCache.Instance.GetBehavior(BehaviorType.FSHPJoystickMove);
        if (bev == null)
        {
            bev = new ECHPFSJoystickMoveBehavior();
        }
        bev._createframecount = Time.frameCount;
        return bev;
    }

    public void SetData(float s, OnBehaviorFinsh onFinish, bool isSkillMove = false, int frametime = 40)
    {
        // Without a transform, the call stores nothing.
        if (m_Trans == null)
        {
            return;
        }
        m_onFinish = onFinish;
        m_fSpeed = s;
        m_vLastNotifyPos = m_Trans.position;
        m_bIsSkillMove = isSkillMove;
        m_frametime = frametime * 0.001f;
        ECHostComponentInfo.m_fSyncPushMoveTimer = 0f;
        SyncPushMoveToServer(false);
        m_bSync = false;
    }

    public override bool Tick(float dt)
    {
        if (_createframecount == Time.frameCount)
        {
            return false;
        }
        return TickInternal(dt);
    }

    public override void OnRemoved(bool replace)
    {
        if (!replace)
        {
            SyncPushMoveToServer(true);
        }
    }

    private bool TickInternal(float dt)
    {
        if (m_Trans == null)
        {
            return false;
        }
        ECHostComponentInfo.m_fSyncPushMoveTimer += dt;
        float move = dt * m_fSpeed;
        const float radius = 1.5f;
        Vector3 root = m_Trans.position;
        root.y += 0.6f;
        // Without a joystick panel the tick is skipped, leaving the shared timer with this frame's
        // dt added.
        if (joystick == null)
        {
            return false;
        }
        Vector3 joyValue = joystick.JoyStickValue;
        Vector3 dir = camera.transform.forward;
        dir.y = 0f;
        dir = Vector3.Normalize(dir);
        Vector3 right = camera.transform.right;
        right.y = 0f;
        right = Vector3.Normalize(right);
        // E.g. joystick (0,1) gives the flattened camera forward; with speed 5 and dt 0.02, the
        // candidate point lies 0.1 units ahead.
        Vector3 v = dir * joyValue.y + right * joyValue.x;

        root = m_Trans.position + move * v;
        root.y += 50f;
        root.y = ECUtility.GetSupportPlaneHeight(root);

        // Seven values are pushed in order: direction x, y and z, candidate position x, y and z,
        // then dt.
        LuaInterface.LuaDLL.lua_getglobal(wLua.L.L, "CommitProcToLogic");
        LuaInterface.LuaDLL.lua_pushnumber(wLua.L.L, v.x);
        LuaInterface.LuaDLL.lua_pushnumber(wLua.L.L, v.y);
        LuaInterface.LuaDLL.lua_pushnumber(wLua.L.L, v.z);
        LuaInterface.LuaDLL.lua_pushnumber(wLua.L.L, root.x);
        LuaInterface.LuaDLL.lua_pushnumber(wLua.L.L, root.y);
        LuaInterface.LuaDLL.lua_pushnumber(wLua.L.L, root.z);
        LuaInterface.LuaDLL.lua_pushnumber(wLua.L.L, dt);
        wLua.L.Call(7);
        // The timer is zeroed each tick, so it carries no time from one tick to the next.
        ECHostComponentInfo.m_fSyncPushMoveTimer = 0f;

        return false;
    }

    private void SyncPushMoveToServer(bool bStop)
    {
        
    }
}
