// Stand-in for the NGUI widget library: UIInput, a text input with onChange and onSubmit callbacks.
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
    // The input whose callbacks are running.
    public static UIInput current;

    public List<EventDelegate> onSubmit = new List<EventDelegate>();
    public List<EventDelegate> onChange = new List<EventDelegate>();

    string mValue = "";

    public string value
    {
        get
        {
            return mValue;
        }
        set
        {
            if (mValue != value)
            {
                mValue = value;
                if (current == null)
                {
                    current = this;
                    EventDelegate.Execute(onChange);
                    current = null;
                }
            }
        }
    }

    public void Submit()
    {
        if (current == null)
        {
            current = this;
            EventDelegate.Execute(onSubmit);
            current = null;
        }
    }
}
