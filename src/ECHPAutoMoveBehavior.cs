/*
 * Walks the host object in a straight horizontal line to a destination at a fixed speed,
 * re-grounding every step and sending player_move packets with the planned heading. SetData plans
 * the heading and distance from the current position and sends a walk packet. Tick then steps
 * until the remaining distance is covered, lands on the destination and sends a stop.
 */
using UnityEngine;
using GNET;
using GAPI;

public class ECHPAutoMoveBehavior : ECBehavior
{
    private ECHPAutoMoveBehavior()
	{
		m_Type = BehaviorType.HPAutoMove;
	}

    public override ECObjectComponent ECObj 
	{ 
		set 
		{ 
			m_ECObj = value; 
			m_Trans = m_ECObj == null ? null : m_ECObj.gameObject.transform;
		}
	}

	Vector3 m_vDest = new Vector3( 0f, 0f, 0f );
	float m_fSpeed = 0f;
	Vector3 m_vDir = new Vector3( 0f, 0f, 0f );
	float m_fDist;
	Transform m_Trans;
    bool m_bSync;
    Vector3 m_vLastPos = new Vector3(0f, 0f, 0f);	

	int _createframecount;
	public static ECHPAutoMoveBehavior Create()
	{
		ECHPAutoMoveBehavior bev = new ECHPAutoMoveBehavior();
		bev._createframecount = Time.frameCount;
		return bev;
	}
	
	public void SetData( Vector3 vDest, float s, OnBehaviorFinsh onFinish )
	{
		m_onFinish = onFinish;
		m_vDest = vDest;
		m_fSpeed = s;
		// When the object already stands at vDest, the current facing is used as the heading.
		Vector3 dir = m_Trans.forward;
		if( vDest != m_Trans.position )
		{
			dir = vDest - m_Trans.position;
		}
		dir.y = 0f;
		m_vDir = Vector3.Normalize( dir );
		// Within 0.2 units the distance becomes -1, so any non-negative step in the first
		// TickInternal finishes immediately.
		if ( ( vDest - m_Trans.position ).magnitude < 0.2 )
		{
			m_fDist = -1f;
		}
		else
		{
			m_fDist = dir.magnitude;
		}
        m_vLastPos = m_Trans.position;
		SyncPushMoveToServer(false);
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
	
	private bool TickInternal( float dt )
	{
        ECHostComponentInfo.m_fSyncPushMoveTimer += dt;
		float move = dt * m_fSpeed;
		if( move >= m_fDist )
		{
			Vector3 vp = m_vDest;
			// The destination is raised 200 units here, not 50 as for ordinary steps, before the
			// ground height is taken.
			vp.y += 200f;
            vp.y = ECUtility.GetSupportPlaneHeight(vp);
			m_Trans.position = vp;
			SyncPushMoveToServer(true);
			return true;
		}
        // If the transform is more than 0.1 units from where this behaviour last put it, something
        // else moved it. SetData then re-plans from the new spot and sends a walk packet, and no
        // step is taken this tick.
        if ((m_Trans.position - m_vLastPos).magnitude > 0.1)
        {
            SetData(m_vDest, m_fSpeed, m_onFinish);
            return false;
        }
		Vector3 vPos = m_Trans.position + move * m_vDir;
		vPos.y += 50f;
        vPos.y = ECUtility.GetSupportPlaneHeight(vPos);
		m_Trans.position = vPos;
        m_vLastPos = vPos;
        if (ECHostComponentInfo.m_fSyncPushMoveTimer > 0.5f || m_bSync)
        {
            m_bSync = false;
            SyncPushMoveToServer(false);
        }
        // Remaining distance is reduced only after the step and any sync.
        m_fDist -= move;
		return false;
	}

	public override void OnRemoved(bool replace)
	{
        if (!replace)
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
		
		// The heading sent is the planned m_vDir, not the transform's facing, which this behaviour
		// never turns.
		uint ucMoveDir    = ECUtility.CompressDirH2(m_vDir.x, m_vDir.z);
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
