// Stand-in for the NGUI widget library: UIToggle, a checkbox that flips on click and calls onChange.
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : UIWidgetContainer
{
    // The toggle whose callbacks are running.
    public static UIToggle current;

    public List<EventDelegate> onChange = new List<EventDelegate>();

    bool mIsActive;

    public bool value
    {
        get
        {
            return mIsActive;
        }
        set
        {
            if (mIsActive != value)
            {
                mIsActive = value;
                if (current == null)
                {
                    current = this;
                    EventDelegate.Execute(onChange);
                    current = null;
                }
            }
        }
    }

    void OnClick()
    {
        if (enabled)
        {
            value = !value;
        }
    }
}
