// Stand-in for the NGUI widget library: UIPlayTween, which plays the tweeners on a target and reports when all have finished.
using System.Collections.Generic;
using UnityEngine;

public class UIPlayTween : MonoBehaviour
{
    // The player whose onFinished callbacks are running.
    public static UIPlayTween current;

    // Object whose tweeners are played; null means this object.
    public GameObject tweenTarget;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    int mActive;

    public void Play(bool forward)
    {
        mActive = 0;
        GameObject go = (tweenTarget == null) ? gameObject : tweenTarget;
        foreach (UITweener tw in go.GetComponentsInChildren<UITweener>())
        {
            if (tw.gameObject != go)
            {
                continue;
            }
            ++mActive;
            EventDelegate.Add(tw.onFinished, OnFinished, true);
            tw.Play(forward);
        }
    }

    void OnFinished()
    {
        if (--mActive == 0 && current == null)
        {
            current = this;
            EventDelegate.Execute(onFinished);
            current = null;
        }
    }
}
