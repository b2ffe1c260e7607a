// Stand-in for the NGUI widget library: UIPopupList, a choice among string items with onChange.
using System.Collections.Generic;
using UnityEngine;

public class UIPopupList : UIWidgetContainer
{
    // The list whose callbacks are running.
    public static UIPopupList current;

    public List<string> items = new List<string>();
    public List<EventDelegate> onChange = new List<EventDelegate>();

    string mSelectedItem;

    public string value
    {
        get
        {
            return mSelectedItem;
        }
        set
        {
            if (mSelectedItem != value)
            {
                mSelectedItem = value;
                if (mSelectedItem != null && current != this)
                {
                    UIPopupList old = current;
                    current = this;
                    EventDelegate.Execute(onChange);
                    current = old;
                }
            }
        }
    }

    // Index of the selected item in items, -1 when none.
    public int selectIndex
    {
        get { return mSelectedItem == null ? -1 : items.IndexOf(mSelectedItem); }
    }
}
