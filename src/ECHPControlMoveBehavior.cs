/*
 * Moves the host object each frame from a stick-like direction relative to the camera, in one of
 * two modes. In normal mode it turns the object and blocks movement against Building colliders or
 * outside the area AutoMove.exp_GetPixel accepts. Otherwise it moves and grounds the object,
 * pacing player_move or player_skill_move packets with the shared
 * ECHostComponentInfo.m_fSyncPushMoveTimer. In frame-sync mode it neither moves nor sends; it
 * passes the camera-relative direction to a Lua callback held as a registry reference, which
 * SetData and OnRemoved release. Tick never reports completion.
 */
using UnityEngine;
using GAPI;
using GNET;
using LogicProcess;

public class ECHPControlMoveBehavior : ECBehavior
{
	private ECHPControlMoveBehavior()
	{
		m_Type = BehaviorType.HPControlMove;
	}

	private Camera camera
	{
		get { return ECGame.Instance.MainCamera.CurCam; }
	}

	public override ECObjectComponent ECObj
	{
		set {
			m_ECObj = value;
			m_Trans = m_ECObj == null ? null : m_ECObj.gameObject.transform;
		}
	}
	
	float m_fSpeed = 0f;
	Vector3 m_vLastNotifyPos;
	Transform m_Trans;
	bool m_bSync;
    Vector3 m_dir;
    bool m_bFrameSyncMode;
    int m_onPosCallback;
    float m_frametime;
    bool m_bIsSkillMove;

    int _createframecount;
	public static ECHPControlMoveBehavior Create()
	{
		// A reused object keeps its fields from the previous use until SetData overwrites them.
		// The creation frame is refreshed so Tick skips this frame.
		ECHPControlMoveBehavior bev = (ECHPControlMoveBehavior)ECBehaviorCache.Instance.GetBehavior( BehaviorType.HPControlMove );
		if( bev == null )
		{
			bev = new ECHPControlMoveBehavior();
		}
        bev._createframecount = Time.frameCount;
		return bev;
	}

    public void SetData(float s, Vector3 dir, OnBehaviorFinsh onFinish, bool isSkillMove = false, bool isFrameSync = false, int onPosCallback = 0, int frametime = 40)
	{
        // Without a transform (ECObj unset or null), the call stores nothing.
        if (m_Trans == null)
        {
            return;
        }
        m_onFinish = onFinish;
		m_fSpeed = s;
		m_vLastNotifyPos = m_Trans.position;
        m_dir = dir;
        m_bIsSkillMove = isSkillMove;
        m_bFrameSyncMode = isFrameSync;
        // Milliseconds to seconds: the default 40 gives 0.04 s between frame-sync callbacks.
        m_frametime = frametime * 0.001f;
        // Zero means no reference; an earlier reference is released before the new one replaces
        // it.
        if (m_onPosCallback != 0)
        {
            LuaInterface.LuaDLL.luaL_unref(wLua.L.L, LuaInterface.LuaIndexes.LUA_REGISTRYINDEX, m_onPosCallback);
        }
        m_onPosCallback = onPosCallback;
        ECHostComponentInfo.m_fSyncPushMoveTimer = 0f;
        if (!m_bFrameSyncMode)
        {
            SyncPushMoveToServer(false);
        }
        m_bSync = false;
	}
	
	public override bool Tick( float dt )
	{
		if( _createframecount == Time.frameCount )
		{
			return false;
		}
		return TickInternal(dt);
	}

    public override void OnRemoved(bool replace)
    {
        if (!replace && !m_bFrameSyncMode)
        {
            SyncPushMoveToServer(true);
        }
        // Zeroing after release keeps a later SetData on a reused object from releasing it again.
        if (m_onPosCallback != 0 && wLua.L != null)
        {
            LuaInterface.LuaDLL.luaL_unref(wLua.L.L, LuaInterface.LuaIndexes.LUA_REGISTRYINDEX, m_onPosCallback);
            m_onPosCallback = 0;
        }
    }

    private bool TickInternal( float dt )
    {
        if (m_Trans == null)
        {
            return false;
        }
        // The shared timer accumulates even when the step is blocked, so a blocked object still
        // re-sends its position after 0.5 s.
        ECHostComponentInfo.m_fSyncPushMoveTimer += dt;
        float move = dt * m_fSpeed;
        const float radius = 1.5f;
        Vector3 root = m_Trans.position;
        root.y += 0.6f;
        RaycastHit hit;
        Vector3 joyValue = m_dir;
        Vector3 dir = camera.transform.forward;
        dir.y = 0f;
        dir = Vector3.Normalize(dir);
        Vector3 right = camera.transform.right;
        right.y = 0f;
        right = Vector3.Normalize(right);
        // Input x follows the flattened camera right and y the flattened camera forward, without
        // normalising. With the camera along +z, m_dir (1,1) gives v = (1,0,1) of length 1.41, so
        // the step is 1.41 × speed × dt.
        Vector3 v = dir * joyValue.y + right * joyValue.x;
        Vector3 curDir = m_Trans.forward;
        curDir.y = 0f;
        if (!m_bFrameSyncMode)
        {
            // Within 10° the facing snaps to v; otherwise Slerp covers dt × 10 of the angle, e.g.
            // 20% per tick at dt 0.02.
            if (Vector3.Angle(v, curDir) < 10f)
            {
                m_Trans.forward = v;
            }
            else
            {
                m_Trans.forward = Vector3.Slerp(curDir, v, dt * 10f);
            }
            // The ray starts 0.6 above the transform position and reaches 1.5 units along v
            // whatever the step size. A hit cancels the step, but periodic syncing continues.
            bool bHit = Physics.Raycast(root, v, out hit, radius, LayerMask.GetMask("Building"));
            if (bHit)
            {
                if (ECHostComponentInfo.m_fSyncPushMoveTimer > 0.5f || m_bSync)
                {
                    m_bSync = false;
                    if (!m_bFrameSyncMode)
                    {
                        SyncPushMoveToServer(false);
                    }
                }
                return false;
            }
            root = m_Trans.position + move * v;
            // 超出寻路范围
            if (!AutoMove.exp_GetPixel(root.x, root.z))
            {
                if (ECHostComponentInfo.m_fSyncPushMoveTimer > 0.5f || m_bSync)
                {
                    m_bSync = false;
                    if (!m_bFrameSyncMode)
                    {
                        SyncPushMoveToServer(false);
                    }
                }
                return false;
            }
            root = m_Trans.position + move * v;
            root.y += 50f;
            root.y = ECUtility.GetSupportPlaneHeight(root);
            m_Trans.position = root;
            if (ECHostComponentInfo.m_fSyncPushMoveTimer > 0.5f || m_bSync)
            {
                m_bSync = false;
                SyncPushMoveToServer(false);
            }
        }
        else
        {
            // 帧同步模式定时回调
            if (ECHostComponentInfo.m_fSyncPushMoveTimer > m_frametime)
            {
                if (m_onPosCallback != 0 && wLua.L != null)
                {
                    LuaInterface.LuaDLL.lua_rawgeti(wLua.L.L, LuaInterface.LuaIndexes.LUA_REGISTRYINDEX, m_onPosCallback);
                    LuaInterface.LuaStatic.WriteVector3ToLua(wLua.L.L, v);
                    wLua.L.Call(1);
                }
                ECHostComponentInfo.m_fSyncPushMoveTimer = 0f;
            }
        }
        return false;
	}

	private void SyncPushMoveToServer(bool bStop)
	{
		ECGameSession svrsession = ECGameSession.Instance();
		
		GP_MOVE_FLAG flags = GP_MOVE_FLAG.GP_MOVE_NONE; 
		
		if (bStop) 
		{
			flags |= GP_MOVE_FLAG.GP_MOVE_STOP;
		} 
		else 
		{
			flags |= GP_MOVE_FLAG.GP_MOVE_WALK;
		}
		// Direction is taken from movement since the last send, falling back to facing when there
		// has been no movement.
		Vector3 vDir = m_Trans.position - m_vLastNotifyPos;
		if (vDir == Vector3.zero)
		{
			vDir = m_Trans.forward;
		}
        vDir.y = 0f;
        vDir = Vector3.Normalize(vDir);
		uint ucMoveDir    = ECUtility.CompressDirH2(vDir.x, vDir.z);
		uint ucFaceDir    = ucMoveDir;
		uint ucPosFlags   = (uint)flags;
        ushort usTime = (ushort)Mathf.Ceil(ECHostComponentInfo.m_fSyncPushMoveTimer * 1000f);
        
        // Skill moves send player_skill_move with face_dir 0; other moves send player_move with
        // the facing equal to the movement direction.
        if (!m_bIsSkillMove)
        {
            GNET.player_move cmd = new GNET.player_move();
            cmd.pos = m_Trans.position;
            // A position outside the area is logged but still sent.
            if (!AutoMove.exp_GetPixel(cmd.pos.x, cmd.pos.z))
            {
                Debug.LogWarning(string.Format("发送 x = {0}, z = {1}", cmd.pos.x, cmd.pos.z));
            }
            cmd.flags = (ushort)ucPosFlags;
            cmd.timestamp = ECGame.Instance.TimeMgr.GetSeverTimeStampDelta();
            cmd.move_dir = (ushort)ucMoveDir;
            cmd.face_dir = (ushort)ucFaceDir;
            cmd.use_time = usTime;
            cmd.speed = (ushort)ECUtility.FLOATTOFIX8(m_fSpeed);
            cmd.move_stamp = ECTimeManager.MoveStampSn;
            svrsession.SendGameData(cmd);
            
        }
        else
        {
            GNET.player_skill_move cmd = new GNET.player_skill_move();
            cmd.pos = m_Trans.position;
            cmd.timestamp = ECGame.Instance.TimeMgr.GetSeverTimeStampDelta();
            cmd.flags = (ushort)ucPosFlags;
            cmd.move_dir = (ushort)ucMoveDir;
            cmd.use_time = usTime;
            cmd.speed = (ushort)ECUtility.FLOATTOFIX8(m_fSpeed);
            cmd.move_stamp = ECTimeManager.MoveStampSn;
            cmd.face_dir = 0;
            svrsession.SendGameData(cmd);
        }
        // The next direction is measured from here.
        m_vLastNotifyPos = m_Trans.position;
		
		// A walk send subtracts the rounded-up milliseconds just reported, so the timer lands at
		// or slightly below zero; a stop zeroes it.
		if (!bStop)
		{
            ECHostComponentInfo.m_fSyncPushMoveTimer -= usTime * 0.001f;
		}
		else
		{
            ECHostComponentInfo.m_fSyncPushMoveTimer = 0f;
		}
	}

}
