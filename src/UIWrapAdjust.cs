using UnityEngine;
using System;
using LuaInterface;

/// <summary>
/// Answers whether a position or object lies inside a panel's clip region, and calls a Lua
/// function with its own GameObject each time the object comes into its panel's view.
/// </summary>
public class UIWrapAdjust : MonoBehaviour
{
    public UIPanel panel;
    public bool simpleControl;

    private int m_visibleRef = LUAREF.LUA_NOREF;
    private bool m_inView;

    public static bool IsPosInView(UIPanel panel, Vector3 worldPos)
    {
        return panel != null && panel.IsVisible(worldPos);
    }

    public static bool IsInView(UIPanel panel, GameObject go)
    {
        return go != null && IsPosInView(panel, go.transform.position);
    }

    /// <summary>
    /// Takes over the registry ref, releasing the previous one. The function is called on the
    /// next check that finds the object in view.
    /// </summary>
    public void SetCBWhenVisible(int luaRef)
    {
        ReleaseRef();
        m_visibleRef = luaRef;
        m_inView = false;
    }

    void LateUpdate()
    {
        if (m_visibleRef == LUAREF.LUA_NOREF || m_visibleRef == LUAREF.LUA_REFNIL)
        {
            return;
        }

        bool wasInView = m_inView;
        m_inView = IsInView(panel, gameObject);
        if (!m_inView || wasInView)
        {
            return;
        }

        IntPtr L = wLua.L.L;
        LuaDLL.lua_rawgeti(L, LuaIndexes.LUA_REGISTRYINDEX, m_visibleRef);
        LuaStatic.addGameObject2Lua(L, gameObject, "GameObject");
        if (!wLua.L.PCall(1, 0))
        {
            string str = LuaDLL.lua_tostring(L, -1);
            LuaDLL.lua_pop(L, 1);
            Debug.LogError("UIWrapAdjust failed to call visible callback: " + str);
        }
    }

    void OnDestroy()
    {
        ReleaseRef();
    }

    void ReleaseRef()
    {
        if (m_visibleRef != LUAREF.LUA_NOREF && wLua.L != null)
        {
            LuaDLL.luaL_unref(wLua.L.L, LuaIndexes.LUA_REGISTRYINDEX, m_visibleRef);
        }
        m_visibleRef = LUAREF.LUA_NOREF;
    }
}
