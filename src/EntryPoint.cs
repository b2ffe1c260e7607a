using System.IO;
using UnityEngine;
using LuaInterface;
using AssetUtility;

/// <summary>
/// Starts the client: creates the Lua state and binds the C# functions in Awake, connects and runs
/// lua/main.lua in Start, and pumps main-thread work, resource loading and the global timers.
/// </summary>
public class EntryPoint : MonoBehaviour
{
    public static EntryPoint Instance;

    // Assets are read as separate files; expansion packs cannot be installed then.
    public bool SepFile = false;

    // Update and LateUpdate timers share one ticket space.
    private ECTimerList m_timers = new ECTimerList();
    private ECTimerList m_lateTimers = new ECTimerList();

    void Awake()
    {
        Instance = this;
        wLua.L = new LuaState();
        LuaBinder.Bind(wLua.L.L);
    }

    void Start()
    {
        if (!string.IsNullOrEmpty(EntryPointParam.ServerAddress))
        {
            ECGameSession.Instance().Connect(EntryPointParam.ServerAddress, EntryPointParam.ServerPort);
        }
        ExpansionPackManager.Instance.Touch();
        wLua.L.DoFile(Path.Combine(Path.Combine(EntryPointParam.AssetsPath, "lua"), "main.lua"));
    }

    void Update()
    {
        MainThreadTask.Update();
        ResourceLoader.Tick();
        m_timers.Tick(Time.deltaTime);
    }

    void LateUpdate()
    {
        m_lateTimers.Tick(Time.deltaTime);
    }

    void OnDestroy()
    {
        m_timers.Clear();
        m_lateTimers.Clear();
        if (wLua.L != null)
        {
            wLua.L.Close();
            wLua.L = null;
        }
    }

    public int AddTimer(float interval, bool looping, int callbackRef, int finishRef, bool late)
    {
        return (late ? m_lateTimers : m_timers).AddTimer(interval, looping, callbackRef, finishRef);
    }

    public void RemoveTimer(int ticket)
    {
        if (!m_timers.RemoveTimer(ticket))
        {
            m_lateTimers.RemoveTimer(ticket);
        }
    }

    public void ResetTimer(int ticket)
    {
        if (!m_timers.ResetTimer(ticket))
        {
            m_lateTimers.ResetTimer(ticket);
        }
    }
}
