// Stand-in for the NGUI widget library: SpringPanel, which springs a panel to a local position and keeps its clip region in place.
using System;
using UnityEngine;

public class SpringPanel : MonoBehaviour
{
    public delegate void OnFinished();

    public static SpringPanel current;

    public Vector3 target = Vector3.zero;
    public float strength = 10f;
    // Called once on arrival, with current set to this panel. Begin keeps it, so a hook survives later springs.
    public OnFinished onFinished;

    void Update()
    {
        Vector3 before = transform.localPosition;
        Vector3 after = Vector3.Lerp(before, target, SpringLerp(strength, Time.deltaTime));
        bool arrived = false;
        if ((after - target).sqrMagnitude < 0.01f)
        {
            after = target;
            enabled = false;
            arrived = true;
        }
        transform.localPosition = after;

        UIPanel panel = GetComponent<UIPanel>();
        if (panel != null)
        {
            Vector3 offset = after - before;
            Vector2 co = panel.clipOffset;
            co.x -= offset.x;
            co.y -= offset.y;
            panel.clipOffset = co;
        }

        if (arrived && onFinished != null)
        {
            current = this;
            onFinished();
            current = null;
        }
    }

    // Fraction of the way covered in deltaTime: per millisecond, 0.001 * strength of what is left.
    static float SpringLerp(float strength, float deltaTime)
    {
        int ms = (int)Math.Round(Math.Min(deltaTime, 1f) * 1000f);
        double step = Math.Min(0.001 * strength, 1.0);
        return 1f - (float)Math.Pow(1.0 - step, ms);
    }

    public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
    {
        SpringPanel sp = go.GetComponent<SpringPanel>();
        if (sp == null)
        {
            sp = go.AddComponent<SpringPanel>();
        }
        sp.target = pos;
        sp.strength = strength;
        sp.enabled = true;
        return sp;
    }
}
