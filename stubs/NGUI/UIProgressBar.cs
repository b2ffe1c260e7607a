// Stand-in for the NGUI widget library: UIProgressBar (a 0..1 value with onChange) and UISlider.
using System.Collections.Generic;
using UnityEngine;

public class UIProgressBar : UIWidgetContainer
{
    // The bar whose callbacks are running.
    public static UIProgressBar current;

    public List<EventDelegate> onChange = new List<EventDelegate>();

    float mValue = 1f;

    // Clamped to 0..1.
    public float value
    {
        get
        {
            return mValue;
        }
        set
        {
            float val = Mathf.Clamp01(value);
            if (mValue != val)
            {
                mValue = val;
                current = this;
                EventDelegate.Execute(onChange);
                current = null;
            }
        }
    }
}

public class UISlider : UIProgressBar
{
    // Fill direction: true fills from the far end.
    public bool inverted;

    public float sliderValue
    {
        get { return value; }
        set { this.value = value; }
    }
}
