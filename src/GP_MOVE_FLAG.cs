/// <summary>
/// Flags of a position report sent to the server.
/// </summary>
[System.Flags]
public enum GP_MOVE_FLAG
{
    GP_MOVE_NONE = 0,
    GP_MOVE_WALK = 0x1,
    GP_MOVE_STOP = 0x2,
}
