/*
 * Each Tick moves the transform along a fixed horizontal direction and sets its height from
 * ECUtility.GetSupportPlaneHeight. ECObj must be set before SetData, because SetData reads the
 * current position.
 */
using UnityEngine;

/// <summary>
/// Moves to a point at a fixed speed, following the ground, and finishes there.
/// </summary>
public class ECMoveBehavior : ECBehavior
{
    Vector3 m_vDest = new Vector3(0f, 0f, 0f);
    Vector3 m_vDir = new Vector3(0f, 0f, 0f);
    float m_fSpeed = 0f;
    float m_fDist;
    Transform m_Trans;

    private ECMoveBehavior()
    {
        m_Type = BehaviorType.Move;
    }

    public static ECMoveBehavior Create()
    {
        ECMoveBehavior bev = (ECMoveBehavior)ECBehaviorCache.Instance.GetBehavior(BehaviorType.Move);
        if (bev == null)
        {
            bev = new ECMoveBehavior();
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

    public void SetData(Vector3 vDest, float s, OnBehaviorFinsh onFinish)
    {
        m_onFinish = onFinish;
        m_vDest = vDest;
        m_fSpeed = s;
        Vector3 dir = vDest - m_Trans.position;
        dir.y = 0f;
        // Because y is zeroed, going from (0,5,0) to (3,0,4) gives distance 5 and direction
        // (0.6,0,0.8). A destination straight above or below gives distance 0, so the next Tick
        // lands at once.
        m_fDist = dir.magnitude;
        m_vDir = Vector3.Normalize(dir);
    }

    public override bool Tick(float dt)
    {
        // For example, speed 2 and dt 0.5 move 1 per tick: a distance of 2.5 drops to 1.5, then
        // 0.5, and the third tick lands.
        float move = dt * m_fSpeed;
        // The last step lands on the ground under the destination rather than stepping past it.
        if (move >= m_fDist)
        {
            Vector3 vp = m_vDest;
            vp.y += 50f;
            vp.y = ECUtility.GetSupportPlaneHeight(vp);
            m_Trans.position = vp;
            return true;
        }
        m_fDist -= move;
        Vector3 vPos = m_Trans.position + move * m_vDir;
        vPos.y += 50f;
        vPos.y = ECUtility.GetSupportPlaneHeight(vPos);
        m_Trans.position = vPos;
        m_Trans.forward = m_vDir;
        return false;
    }
}
