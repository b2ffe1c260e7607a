// Stand-in for the game engine's components (UnityEngine): Component, Behaviour, MonoBehaviour messages and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject
        {
            get { return m_GameObject; }
        }

        public Transform transform
        {
            get { return m_GameObject.transform; }
        }

        public T GetComponent<T>()
        {
            return m_GameObject.GetComponent<T>();
        }

        public Component GetComponent(Type type)
        {
            return m_GameObject.GetComponent(type);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return m_GameObject.GetComponentsInChildren<T>(includeInactive);
        }

        internal override void DestroyNow()
        {
            if (this is Transform)
            {
                Debug.LogError("Can't destroy Transform component of '" + name + "'.");
                return;
            }
            DestroyComponent();
        }

        internal void DestroyComponent()
        {
            if (m_Destroyed)
            {
                return;
            }
            MonoBehaviour b = this as MonoBehaviour;
            if ((object)b != null)
            {
                b.Shutdown();
            }
            m_Destroyed = true;
            m_GameObject.m_Components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        private bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled != value)
                {
                    m_Enabled = value;
                    MonoBehaviour b = this as MonoBehaviour;
                    if ((object)b != null)
                    {
                        b.Refresh();
                    }
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awakened;
        internal bool m_Live;       // OnEnable called and not yet matched by OnDisable
        internal bool m_Started;
        private bool m_Dying;
        internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();

        // Brings the messages in line with the current state: Awake the first time the object is
        // active, OnEnable/OnDisable when "active and enabled" changes; deactivation stops coroutines.
        internal void Refresh()
        {
            if (m_Destroyed || m_Dying)
            {
                return;
            }
            bool active = gameObject.activeInHierarchy;
            if (active && !m_Awakened)
            {
                m_Awakened = true;
                Messages.Call(this, "Awake");
                if (m_Destroyed || m_Dying)
                {
                    return;
                }
            }
            if (!active)
            {
                StopAllCoroutines();
            }
            bool live = active && enabled;
            if (live != m_Live)
            {
                m_Live = live;
                Messages.Call(this, live ? "OnEnable" : "OnDisable");
            }
        }

        internal void Shutdown()
        {
            m_Dying = true;
            StopAllCoroutines();
            if (m_Live)
            {
                m_Live = false;
                Messages.Call(this, "OnDisable");
            }
            if (m_Awakened)
            {
                Messages.Call(this, "OnDestroy");
            }
            Engine.s_Behaviours.Remove(this);
        }

        // Runs the routine at once up to its first yield; the rest runs in Engine.Step.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine(routine);
            m_Coroutines.Add(co);
            co.Advance();
            if (co.m_Done)
            {
                m_Coroutines.Remove(co);
            }
            return co;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                routine.m_Done = true;
                m_Coroutines.Remove(routine);
            }
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine co in m_Coroutines.ToArray())
            {
                if (co.m_Routine == routine)
                {
                    StopCoroutine(co);
                }
            }
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine co in m_Coroutines)
            {
                co.m_Done = true;
            }
            m_Coroutines.Clear();
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly IEnumerator m_Routine;
        internal bool m_Done;
        private readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        private object m_Wait;
        private int m_WaitFrame;
        private float m_WaitUntil;
        private int m_WaitEndOfFramePass;

        internal Coroutine(IEnumerator routine)
        {
            m_Routine = routine;
            m_Stack.Push(routine);
        }

        // null and unknown values: next frame; WaitForSeconds: by Time.time, not before next frame;
        // WaitForEndOfFrame: the next end-of-frame pass; a Coroutine: when it has finished.
        internal bool Ready(bool endOfFrame)
        {
            if (m_Wait is WaitForEndOfFrame)
            {
                return endOfFrame && m_WaitEndOfFramePass < Engine.s_EndOfFramePass;
            }
            if (endOfFrame)
            {
                return false;
            }
            Coroutine other = m_Wait as Coroutine;
            if (other != null)
            {
                return other.m_Done;
            }
            if (Time.frameCount <= m_WaitFrame)
            {
                return false;
            }
            // Any other yielded object resumes on the next frame once it reaches this check, an
            // AsyncOperation included, whereas Unity holds a coroutine that yields an
            // AsyncOperation until the operation is done.
            return !(m_Wait is WaitForSeconds) || Time.time >= m_WaitUntil;
        }

        // Resumes until the next yield; a yielded IEnumerator runs as a nested routine.
        internal void Advance()
        {
            while (!m_Done && m_Stack.Count > 0)
            {
                IEnumerator top = m_Stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    break;
                }
                if (m_Done)
                {
                    return;
                }
                if (!more)
                {
                    m_Stack.Pop();
                    continue;
                }
                IEnumerator nested = top.Current as IEnumerator;
                if (nested != null)
                {
                    m_Stack.Push(nested);
                    continue;
                }
                m_Wait = top.Current;
                m_WaitFrame = Time.frameCount;
                m_WaitEndOfFramePass = Engine.s_EndOfFramePass;
                WaitForSeconds w = m_Wait as WaitForSeconds;
                if (w != null)
                {
                    m_WaitUntil = Time.time + w.m_Seconds;
                }
                return;
            }
            m_Done = true;
        }
    }

    // Finds and calls the engine messages by reflection on the type chain, private ones included;
    // an exception is logged and swallowed.
    internal static class Messages
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Dictionary<(Type, string), MethodInfo> s_Cache = new Dictionary<(Type, string), MethodInfo>();

        internal static void Call(MonoBehaviour b, string name)
        {
            MethodInfo m;
            if (!s_Cache.TryGetValue((b.GetType(), name), out m))
            {
                m = FindForArgument(b.GetType(), name, null, true);
                s_Cache[(b.GetType(), name)] = m;
            }
            if (m != null)
            {
                Invoke(b, m, null);
            }
        }

        internal static MethodInfo FindForArgument(Type type, string name, object value, bool noArgument = false)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(Flags))
                {
                    if (m.Name != name)
                    {
                        continue;
                    }
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 0 || (!noArgument && ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value))))
                    {
                        return m;
                    }
                }
            }
            return null;
        }

        // A method returning IEnumerator (e.g. "IEnumerator Start()") runs as a coroutine.
        internal static void Invoke(MonoBehaviour b, MethodInfo m, object[] args)
        {
            try
            {
                IEnumerator routine = m.Invoke(b, BindingFlags.DoNotWrapExceptions, null, args, null) as IEnumerator;
                if (routine != null)
                {
                    b.StartCoroutine(routine);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
