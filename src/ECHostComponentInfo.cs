/// <summary>
/// State shared by the host player's moves.
/// </summary>
public static class ECHostComponentInfo
{
    /// <summary>
    /// Seconds of movement not yet reported to the server.
    /// </summary>
    public static float m_fSyncPushMoveTimer = 0f;
}
