/// <summary>
/// Kinds of ECBehavior; the number is what Lua passes to RemoveBehavior and the index into
/// ECBehaviorCache (0..10).
/// </summary>
public enum BehaviorType
{
    Invalid = -1,
    Move = 0,
    HPControlMove = 1,
    FSHPJoystickMove = 2,
    HPAutoMove,
    HPArcMove,
    Turn,
    Charge,
    FSMOVE,
}

/// <summary>
/// Why a behavior ended; Clear only releases the Lua reference without calling it.
/// </summary>
public enum BehaviorFinishState
{
    Finish,
    Replace,
    Remove,
    Clear,
}

public delegate void OnBehaviorFinsh(BehaviorFinishState state);

public delegate bool OnBehaviorTick(bool bEnd);
