/// <summary>
/// Launch settings, set by the host before EntryPoint starts.
/// </summary>
public static class EntryPointParam
{
    // Root of the asset files; Lua scripts live in its lua folder.
    public static string AssetsPath = "assets";

    // Game server; no connection is made while the address is empty.
    public static string ServerAddress = null;
    public static int ServerPort = 0;
}
