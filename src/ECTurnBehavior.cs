using UnityEngine;

/// <summary>
/// Turns about the vertical axis toward a flat direction at a fixed speed in degrees per second,
/// the shorter way, and finishes when facing it.
/// </summary>
public class ECTurnBehavior : ECBehavior
{
    Vector3 m_vDir = new Vector3(0f, 0f, 0f);
    float m_fSpeed = 0f;
    Transform m_Trans;

    private ECTurnBehavior()
    {
        m_Type = BehaviorType.Turn;
    }

    public static ECTurnBehavior Create()
    {
        ECTurnBehavior bev = (ECTurnBehavior)ECBehaviorCache.Instance.GetBehavior(BehaviorType.Turn);
        if (bev == null)
        {
            bev = new ECTurnBehavior();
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

    public void SetData(Vector3 vDir, float s, OnBehaviorFinsh onFinish)
    {
        m_onFinish = onFinish;
        vDir.y = 0f;
        m_vDir = Vector3.Normalize(vDir);
        m_fSpeed = s;
    }

    public override bool Tick(float dt)
    {
        // A zero direction gives nothing to turn to.
        if (m_vDir == Vector3.zero)
        {
            return true;
        }
        Vector3 cur = m_Trans.forward;
        cur.y = 0f;
        float angle = Vector3.Angle(cur, m_vDir);
        float step = dt * m_fSpeed;
        if (step >= angle)
        {
            m_Trans.forward = m_vDir;
            return true;
        }
        // The cross product's y sign tells which way is shorter; positive turns clockwise seen
        // from above.
        float sign = Vector3.Cross(cur, m_vDir).y >= 0f ? 1f : -1f;
        m_Trans.forward = Quaternion.AngleAxis(sign * step, Vector3.up) * cur;
        return false;
    }
}
