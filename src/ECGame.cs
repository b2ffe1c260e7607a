using UnityEngine;

/// <summary>
/// Game-wide services reached by the move behaviours.
/// </summary>
public class ECGame
{
    public static readonly ECGame Instance = new ECGame();

    public readonly ECTimeManager TimeMgr = new ECTimeManager();
    public readonly ECMainCamera MainCamera = new ECMainCamera();

    private ECGame()
    {
    }
}

/// <summary>
/// The camera the player looks through (ECGame.MainCamera).
/// </summary>
public class ECMainCamera
{
    public Camera CurCam
    {
        get { return Camera.main; }
    }
}
