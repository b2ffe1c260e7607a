/*
 * Binds Lua-visible names to static GameLuaInterface methods of the same names. Register builds
 * the name-to-delegate array in Lua_funcs and hands it to LuaL_Reg.LuaL_SetFuncs, so it must run
 * on a state before any script calls these functions.
 */
using System;
using LuaInterface;

public partial class GameLuaInterface
{
    /// <summary>
    /// Each call builds a new array and replaces the one in Lua_funcs, so after several states are
    /// registered that field holds only the latest array.
    /// </summary>
    public static void Register(IntPtr L)
    {
        // The string is the key Lua scripts use, and the delegate is the C# method it calls.
        // Renaming a method leaves the Lua name unchanged, but changing a string breaks every
        // script that uses the old name. Each method must fit LuaCSFunction: it takes the state
        // and returns the number of results it pushed.
        Lua_funcs = new LuaL_Reg[]{
            new LuaL_Reg("Equals", new LuaCSFunction(Equals)),
            new LuaL_Reg("PauseTrigger", new LuaCSFunction(PauseTrigger)),
            new LuaL_Reg("SetDefaultSyncIO", new LuaCSFunction(SetDefaultSyncIO)),
            new LuaL_Reg("SetDefaultCreateImmidiate", new LuaCSFunction(SetDefaultCreateImmidiate)),
            new LuaL_Reg("SetLoadTimeLimit", new LuaCSFunction(SetLoadTimeLimit)),
            new LuaL_Reg("SetCreateImmidiateThreshold", new LuaCSFunction(SetCreateImmidiateThreshold)),
            new LuaL_Reg("SetResDelay", new LuaCSFunction(SetResDelay)),
            new LuaL_Reg("GetResDelay", new LuaCSFunction(GetResDelay)),
            new LuaL_Reg("LuaAsyncLoadResource", new LuaCSFunction(LuaAsyncLoadResource)),
            new LuaL_Reg("LuaSyncLoadResource", new LuaCSFunction(LuaSyncLoadResource)),
            new LuaL_Reg("PrintResourceCache", new LuaCSFunction(PrintResourceCache)),
            new LuaL_Reg("ClearResourceCache", new LuaCSFunction(ClearResourceCache)),
            new LuaL_Reg("SetFileLoaderLowPriority", new LuaCSFunction(SetFileLoaderLowPriority)),
            new LuaL_Reg("AddMoveBehavior", new LuaCSFunction(AddMoveBehavior)),
            new LuaL_Reg("AddHPMoveBehavior", new LuaCSFunction(AddHPMoveBehavior)),
            new LuaL_Reg("AddHPFSJoystickMoveBehavior", new LuaCSFunction(AddHPFSJoystickMoveBehavior)),
            new LuaL_Reg("AddHPJoystickMoveBehavior", new LuaCSFunction(AddHPJoystickMoveBehavior)),
            new LuaL_Reg("AddHPArcMoveBehavior", new LuaCSFunction(AddHPArcMoveBehavior)),
            new LuaL_Reg("AddHPControlMoveBehavior", new LuaCSFunction(AddHPControlMoveBehavior)),
            new LuaL_Reg("AddFSMoveBehavior", new LuaCSFunction(AddFSMoveBehavior)),
            new LuaL_Reg("UpdateFSMoveTarget", new LuaCSFunction(UpdateFSMoveTarget)),
            new LuaL_Reg("ChangeHPArcMoveSpeed", new LuaCSFunction(ChangeHPArcMoveSpeed)),
            new LuaL_Reg("ChangeChargeTargetPos", new LuaCSFunction(ChangeChargeTargetPos)),
            new LuaL_Reg("AddHPAutoMoveBehavior", new LuaCSFunction(AddHPAutoMoveBehavior)),
            new LuaL_Reg("AddTurnBehavior", new LuaCSFunction(AddTurnBehavior)),
            new LuaL_Reg("AddChargeBehavior", new LuaCSFunction(AddChargeBehavior)),
            new LuaL_Reg("RemoveBehavior", new LuaCSFunction(RemoveBehavior)),
            new LuaL_Reg("AddTimer", new LuaCSFunction(AddTimer)),
            new LuaL_Reg("AddGlobalTimer", new LuaCSFunction(AddGlobalTimer)),
            new LuaL_Reg("AddGlobalLateTimer", new LuaCSFunction(AddGlobalLateTimer)),
            new LuaL_Reg("RemoveTimer", new LuaCSFunction(RemoveTimer)),
            new LuaL_Reg("RemoveGlobalTimer", new LuaCSFunction(RemoveGlobalTimer)),
            new LuaL_Reg("ResetTimer", new LuaCSFunction(ResetTimer)),
            new LuaL_Reg("ResetGlobalTimer", new LuaCSFunction(ResetGlobalTimer)),
            new LuaL_Reg("GetAllTimerDebugInfo", new LuaCSFunction(GetAllTimerDebugInfo)),
            new LuaL_Reg("AddRegion", new LuaCSFunction(AddRegion)),
            new LuaL_Reg("ClearRegions", new LuaCSFunction(ClearRegions)),
            new LuaL_Reg("SnapFullScreen", new LuaCSFunction(SnapFullScreen)),
            new LuaL_Reg("NotifyObjectPos", new LuaCSFunction(NotifyObjectPos)),
            new LuaL_Reg("AddECObjectComponent", new LuaCSFunction(AddECObjectComponent)),
        };

        // Lua sees these functions in the GameLuaInterface table.
        LuaL_Reg.LuaL_SetFuncs(L, "GameLuaInterface", Lua_funcs);
    }
}
