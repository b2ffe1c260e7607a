using LuaInterface;

/// <summary>
/// The client's one Lua state, created by EntryPoint and null once it is closed.
/// </summary>
public static class wLua
{
    public static LuaState L;
}
