/*
 * Moves an object in a straight line at constant velocity to a ground-snapped destination over a
 * fixed duration. SetData needs ECObj already assigned because it reads the current position. Tick
 * then steps by velocity × dt until Time.time reaches the finish time, and then snaps onto the
 * destination.
 */
using UnityEngine;
using GAPI;
using GNET;

public class ECChargeBehavior : ECBehavior
{
    private ECChargeBehavior()
    {
        m_Type = BehaviorType.Charge;
    }

    public static ECChargeBehavior Create()
    {
        ECChargeBehavior bev = (ECChargeBehavior)ECBehaviorCache.Instance.GetBehavior(BehaviorType.Charge);
        if (bev == null)
        {
            bev = new ECChargeBehavior();
        }
        return bev;
    }

    Vector3 _Destination = new Vector3(0f, 0f, 0f);
    Vector3 _Velocity = new Vector3(0f, 0f, 0f);
    float _FinishedTime = 0f;

    public void SetData(Vector3 vDest, float time, OnBehaviorFinsh onFinish)
    {
        m_onFinish = onFinish;
        // A zero or negative time would divide by zero below, so the object ends where it stands.
        if (time <= 0.0f)
        {
            Debug.LogWarning("Move time can not be 0 !!!!");
            _Destination = m_ECObj.transform.position;
            return;
        }
        // The point is raised 50 units before GetSupportPlaneHeight replaces y. The velocity keeps
        // its vertical part; e.g. a point 10 units away over 2 s gives 5 units/s.
        vDest.y += 50f;
        vDest.y = ECUtility.GetSupportPlaneHeight(vDest);
        _Destination = vDest;
        Vector3 v = vDest - m_ECObj.transform.position;
        _Velocity = v / time;
        _FinishedTime = Time.time + time;
    }

    public void ChangeTargetPos( Vector3 vDest )
    {
        vDest.y += 50f;
        vDest.y = ECUtility.GetSupportPlaneHeight(vDest);
        _Destination = vDest;
        Vector3 v = vDest - m_ECObj.transform.position;
        // Velocity is rescaled over the time left. Under 0.05 s the object snaps now, and a zero
        // finish time makes the next Tick complete.
        float time = _FinishedTime - Time.time; 
        if (time < 0.05f)
        {
            m_ECObj.transform.position = _Destination;
            _FinishedTime = 0f;
        }
        else
        {
            _Velocity = v / time;
        }
    }

    public override bool Tick(float dt)
    {
        if (_FinishedTime <= Time.time)
        {
            m_ECObj.transform.position = _Destination;
            return true;
        }
        else
        {
            m_ECObj.transform.position += _Velocity * dt;
        }
        return false;
    }
}
