// Stand-in for the NGUI widget library: EventDelegate, the callback lists of the widgets (onChange, onSubmit, onFinished).
using System.Collections.Generic;

public class EventDelegate
{
    public delegate void Callback();

    public bool oneShot;

    Callback mCallback;

    public EventDelegate(Callback call)
    {
        mCallback = call;
    }

    public bool Execute()
    {
        if (mCallback == null)
        {
            return false;
        }
        mCallback();
        return true;
    }

    public static EventDelegate Add(List<EventDelegate> list, Callback callback)
    {
        return Add(list, callback, false);
    }

    // The same callback is added only once.
    public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot)
    {
        foreach (EventDelegate d in list)
        {
            if (d.mCallback == callback)
            {
                return d;
            }
        }
        EventDelegate del = new EventDelegate(callback);
        del.oneShot = oneShot;
        list.Add(del);
        return del;
    }

    public static bool Remove(List<EventDelegate> list, Callback callback)
    {
        return list.RemoveAll(d => d.mCallback == callback) > 0;
    }

    // Runs a snapshot of the list, so callbacks may change it; one-shot entries are removed after they run.
    public static void Execute(List<EventDelegate> list)
    {
        if (list == null)
        {
            return;
        }
        foreach (EventDelegate del in list.ToArray())
        {
            del.Execute();
            if (del.oneShot)
            {
                list.Remove(del);
            }
        }
    }
}
