// Stand-in for the game engine's player loop (UnityEngine): Time and the frame step the host calls.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }

        public static float deltaTime { get; private set; }

        public static int frameCount { get; private set; }

        internal static void Advance(float dt)
        {
            time += dt;
            deltaTime = dt;
            frameCount++;
        }
    }

    // The one member no engine has: the host (and the tests) run the frames themselves.
    public static class Engine
    {
        internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        internal static int s_EndOfFramePass;
        private static readonly List<KeyValuePair<Object, float>> s_PendingDestroy = new List<KeyValuePair<Object, float>>();

        // One frame: Time, then Start (once) for every active and enabled behaviour, Update,
        // coroutines, LateUpdate, end-of-frame coroutines, and the destroys that are due.
        // Behaviours added during the frame join at the next one.
        public static void Step(float deltaTime)
        {
            Time.Advance(deltaTime);
            MonoBehaviour[] frame = s_Behaviours.ToArray();
            foreach (MonoBehaviour b in frame)
            {
                if (b.m_Live && !b.m_Started)
                {
                    b.m_Started = true;
                    Messages.Call(b, "Start");
                }
            }
            foreach (MonoBehaviour b in frame)
            {
                if (b.m_Live && b.m_Started)
                {
                    Messages.Call(b, "Update");
                }
            }
            RunCoroutines(false);
            foreach (MonoBehaviour b in frame)
            {
                if (b.m_Live && b.m_Started)
                {
                    Messages.Call(b, "LateUpdate");
                }
            }
            s_EndOfFramePass++;
            RunCoroutines(true);
            DestroyDue();
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            foreach (MonoBehaviour b in s_Behaviours.ToArray())
            {
                if (b.m_Coroutines.Count == 0)
                {
                    continue;
                }
                foreach (Coroutine co in b.m_Coroutines.ToArray())
                {
                    if (!co.m_Done && co.Ready(endOfFrame))
                    {
                        co.Advance();
                    }
                }
                b.m_Coroutines.RemoveAll(co => co.m_Done);
            }
        }

        internal static void ScheduleDestroy(Object obj, float when)
        {
            s_PendingDestroy.Add(new KeyValuePair<Object, float>(obj, when));
        }

        private static void DestroyDue()
        {
            List<KeyValuePair<Object, float>> due = s_PendingDestroy.FindAll(p => p.Value <= Time.time);
            s_PendingDestroy.RemoveAll(p => p.Value <= Time.time);
            foreach (KeyValuePair<Object, float> p in due)
            {
                Object.DestroyImmediate(p.Key);
            }
        }
    }
}
