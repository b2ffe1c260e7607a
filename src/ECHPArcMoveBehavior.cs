/*
 * Drives the host object along a horizontal circular arc around a centre point to a destination,
 * reporting progress to the server as player_move packets. SetData converts speed into an angular
 * velocity and a travel time, and Tick rotates the transform around the centre until that time
 * runs out. Updates are paced by the static ECHostComponentInfo.m_fSyncPushMoveTimer, which
 * SyncPushMoveToServer reduces after a walk packet and zeroes after a stop packet.
 */
using UnityEngine;

public class ECHPArcMoveBehavior : ECBehavior
{
    Vector3 m_vDest = new Vector3(0f, 0f, 0f);
    Vector3 m_vO = new Vector3(0f, 0f, 0f);
    float m_fAngularVelocity;
    float m_fSpeed;
    float m_ftime;
    Transform m_Trans;
    bool m_bSync;

    private int _createframecount;
    private ECHPArcMoveBehavior()
    {
        m_Type = BehaviorType.HPArcMove;
    }

    public override ECObjectComponent ECObj
    {
        set
        {
            m_ECObj = value;
            m_Trans = m_ECObj == null ? null : m_ECObj.gameObject.transform;
        }
    }

    /// <summary>
    /// Builds a new object rather than drawing from ECBehaviorCache, and records the creation frame
    /// so Tick can skip that frame.
    /// </summary>
    public static ECHPArcMoveBehavior Create()
    {
        ECHPArcMoveBehavior bev = new ECHPArcMoveBehavior();
        bev._createframecount = Time.frameCount;
		return bev;
    }

    public void SetData(Vector3 vDest, Vector3 vO, float s, OnBehaviorFinsh onFinish)
    {
        m_onFinish = onFinish;
        m_vDest = vDest;
        m_vO = vO;
        m_fSpeed = s;
        Vector3 p = m_Trans.position;
        // The cross product uses unflattened positions, and only the sign of its y picks the
        // rotation direction; the angle and radius use flattened ones. E.g. radius 4, a 90° arc
        // and speed 2 give 3.14 s at 0.5 rad/s.
        Vector3 cross = Vector3.Cross(p - m_vO, vDest - m_vO);
        p.y = 0f;
        vO.y = 0f;
        vDest.y = 0f;
        float ang = Vector3.Angle(p - vO, vDest - vO) * Mathf.Deg2Rad;
        m_ftime = ang * (p - vO).magnitude / s;
        m_fAngularVelocity = (cross.y > 0f ? 1 : -1) * s / (p - vO).magnitude;
        SyncPushMoveToServer(false);
        m_bSync = false;
    }

    public void ChangeSpeed(float s)
    {
        SetData(m_vDest, m_vO, s, m_onFinish);
    }

	public override bool Tick(float dt)
	{
		if( _createframecount == Time.frameCount )
		{
			return false;
		}
		return TickInternal(dt);
	}

    private bool TickInternal(float dt)
    {
        ECHostComponentInfo.m_fSyncPushMoveTimer += dt;
        m_ftime -= dt;
        Vector3 p = m_Trans.position;
        // At the end the object is re-grounded where it stands, not moved onto m_vDest, and a stop
        // packet resets the shared timer.
        if (m_ftime <= 0f)
        {
            p = m_Trans.position;
            p.y += 50f;
            p.y = ECUtility.GetSupportPlaneHeight(p);
            m_Trans.position = p;
            SyncPushMoveToServer(true);
            return true;
        }
        m_Trans.RotateAround(m_vO, Vector3.up, dt * m_fAngularVelocity * Mathf.Rad2Deg);
        Vector3 forward = m_Trans.position - p;
        forward.y = 0f;
        p = m_Trans.position;
        p.y += 50f;
        p.y = ECUtility.GetSupportPlaneHeight(p);
        m_Trans.position = p;
        if (forward != Vector3.zero)
        {
            m_Trans.forward = forward;
        }
        // After 0.5 s of accumulated time a walk packet is sent; e.g. 0.5034 s becomes 504 ms and
        // leaves the timer at -0.0006.
        if (ECHostComponentInfo.m_fSyncPushMoveTimer > 0.5f || m_bSync)
        {
            m_bSync = false;
            SyncPushMoveToServer(false);
        }
        return false;
    }

	public override void OnRemoved(bool replace)
	{
		// When another behaviour replaces this one, no stop packet is sent.
		if( !replace )
		{
			SyncPushMoveToServer(true);
		}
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
		
		Vector3 vDir = m_Trans.forward;
		uint ucMoveDir    = ECUtility.CompressDirH2(vDir.x, vDir.z);
		uint ucFaceDir    = ucMoveDir;
		uint ucPosFlags   = (uint)flags;
        ushort usTime = (ushort)Mathf.Ceil(ECHostComponentInfo.m_fSyncPushMoveTimer * 1000f);
		
		GNET.player_move cmd = new GNET.player_move();
		cmd.pos = m_Trans.position;
		cmd.flags = (ushort)ucPosFlags;
		cmd.timestamp = ECGame.Instance.TimeMgr.GetSeverTimeStampDelta();
		cmd.move_dir = (ushort)ucMoveDir;
		cmd.face_dir = (ushort)ucFaceDir;
		cmd.use_time = usTime;
		cmd.speed = (ushort)ECUtility.FLOATTOFIX8(m_fSpeed);
        cmd.move_stamp = ECTimeManager.MoveStampSn;
		svrsession.SendGameData(cmd);
		
		
		if( !bStop )
		{
            ECHostComponentInfo.m_fSyncPushMoveTimer -= usTime * 0.001f;
		}
		else
		{
            ECHostComponentInfo.m_fSyncPushMoveTimer = 0f;
		}
	}

}
