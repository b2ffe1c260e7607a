using UnityEngine;

public class ECTimeManager
{
    /// <summary>
    /// Serial of the host player's current move, sent with each position report.
    /// </summary>
    public static ushort MoveStampSn = 0;

    /// <summary>
    /// Time stamp for a report in milliseconds; this client keeps no server clock offset, so it
    /// is the game time since start.
    /// </summary>
    public int GetSeverTimeStampDelta()
    {
        return (int)(Time.time * 1000f);
    }
}
