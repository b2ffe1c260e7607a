/*
 * Walks an object horizontally toward a destination at a fixed speed, re-grounding it each step.
 * SetData and UpdateTargetPos both need ECObj assigned first, because the ECObj setter caches the
 * transform they read. UpdateTargetPos keeps the speed and renews only the target, heading and
 * remaining distance.
 */
using UnityEngine;

public class ECFSMoveBehavior : ECBehavior
{
    float m_fSpeed = 0f;
    Vector3 m_vDir = new Vector3(0f, 0f, 0f);
    Vector3 m_vDest = new Vector3(0f, 0f, 0f);
    float m_fDist;
    Transform m_Trans;
    private float m_speedY;

	int iFrame = 0;
    private ECFSMoveBehavior()
    {
        m_Type = BehaviorType.FSMOVE;
    }

    public static ECFSMoveBehavior Create()
    {
        ECFSMoveBehavior bev = (ECFSMoveBehavior)ECBehaviorCache.Instance.GetBehavior(BehaviorType.FSMOVE);
        if (bev == null)
        {
            bev = new ECFSMoveBehavior();
        }
        return bev;
    }

    public override ECObjectComponent ECObj
    {
        set
        {
            m_ECObj = value;
            m_Trans = m_ECObj == null ? null : m_ECObj.gameObject.transform;
        }
    }

    public void UpdateTargetPos(Vector3 vDest, Vector3 vDir)
    {
        m_vDest = vDest;
        Vector3 dir = vDest - m_Trans.position;
        dir.y = 0f;
        m_fDist = dir.magnitude;
        m_vDir = Vector3.Normalize(dir);
    }

    public void SetData(Vector3 vDest, Vector3 vDir, float s, OnBehaviorFinsh onFinish)
    {
         m_onFinish = onFinish;
        m_vDest = vDest;
        m_fSpeed = s;
        Vector3 dir = vDest - m_Trans.position;
        dir.y = 0f;
        m_vDir = Vector3.Normalize(dir);
        m_fDist = dir.magnitude;
		iFrame = 0;
    }

    public override bool Tick(float dt)
    {
        // A zero heading, such as a destination straight above or below, leaves the object
        // untouched.
        if (m_vDir == Vector3.zero)
        {
            return false;
        }
        float move = dt * m_fSpeed;
		iFrame++;
        // E.g. speed 6 and dt 0.05 give a step of 0.3; with 0.2 left, the object lands exactly on
        // m_vDest, whose y is not re-grounded. Every path returns false, arrival included.
        if (move >= m_fDist)  
        {
            m_Trans.position = m_vDest;
			m_Trans.forward = m_vDir;
            return false;
        }
        m_fDist -= move;
        Vector3 vPos = m_Trans.position;
        vPos = vPos + move * m_vDir;
        vPos.y += 50f;
        vPos.y = ECUtility.GetSupportPlaneHeight(vPos);
        m_Trans.position = vPos;
        m_Trans.forward = m_vDir;
        return false;
    }
}
