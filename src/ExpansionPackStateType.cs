/// <summary>
/// 资源包的状态
/// </summary>
public enum ExpansionPackStateType
{
    // No config entry for the id.
    Missing,
    // Configured, not downloaded yet (or downloading).
    None,
    Downloaded,
    Installed,
}
