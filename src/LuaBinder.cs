using System;
using LuaInterface;

/// <summary>
/// Binds every Lua-facing class of the client into the Lua state: the function tables first, then
/// the class tables, all registered before any of them is linked to its base.
/// </summary>
public static class LuaBinder
{
    public static void Bind(IntPtr L)
    {
        GameLuaInterface.Register(L);
        LuaChatItemUtility.Register(L);
        LuaGVoice.Register(L);
        LuaXGPush.Register(L);
        LuaGUIObjEventHandler.Register(L);

        LuaUISkillJoystick.Register(L);
        LuaUISlider.Register(L);
        LuaUISnapshotPoint.Register(L);
        LuaUISoundVolume.Register(L);
        LuaUIWidgetContainer.Register(L);
        LuaUIWrapAdjust.Register(L);
        LuaUIWrapContent.Register(L);
        LuaUnityAnalytics.Register(L);
        LuaWDrama.Register(L);

        LuaUISkillJoystick.SetMtLink(L);
        LuaUISlider.SetMtLink(L);
        LuaUISnapshotPoint.SetMtLink(L);
        LuaUISoundVolume.SetMtLink(L);
        LuaUIWidgetContainer.SetMtLink(L);
        LuaUIWrapAdjust.SetMtLink(L);
        LuaUIWrapContent.SetMtLink(L);
        LuaUnityAnalytics.SetMtLink(L);
        LuaWDrama.SetMtLink(L);
    }
}
