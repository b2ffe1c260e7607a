/*
 * Other threads queue actions under a lock on the queue. Update dequeues one action at a time and
 * runs it outside the lock, so an action may queue more work, which runs in the same Update call.
 * An exception from an action leaves the rest queued for the next call.
 */
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Work handed from any thread to the main thread; EntryPoint.Update runs it.
/// </summary>
public static class MainThreadTask
{
    private static Queue<Action> s_actions = new Queue<Action>();

    public static void RunAsync(Action action)
    {
        lock (s_actions)
        {
            s_actions.Enqueue(action);
        }
    }

    public static void RunAsync(IEnumerator routine)
    {
        // The coroutine is started by EntryPoint.Instance when a later Update drains the queue,
        // not on the thread that queued it.
        RunAsync(() => EntryPoint.Instance.StartCoroutine(routine));
    }

    public static void Update()
    {
        while (true)
        {
            Action action;
            lock (s_actions)
            {
                if (s_actions.Count == 0)
                {
                    return;
                }
                action = s_actions.Dequeue();
            }
            action();
        }
    }
}
