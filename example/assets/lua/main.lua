-- The example's game script: calls every table the client registers and prints what comes back.
-- The host hands it the scene objects as globals and runs the frames (1/30 s each).

local G = GameLuaInterface
local function show(...) print("[lua]", ...) end
local function v3(x, y, z) return { x = x, y = y, z = z } end
local function fmt(v) return string.format("(%.1f, %.1f, %.1f)", v.x, v.y, v.z) end

-- BehaviorType and BehaviorFinishState as numbers.
local BT = { Invalid = -1, Move = 0, HPControlMove = 1, FSHPJoystickMove = 2, HPAutoMove = 3,
    HPArcMove = 4, Turn = 5, Charge = 6, FSMOVE = 7 }
local FS = { [0] = "Finish", "Replace", "Remove", "Clear" }

-- Runs fn after t seconds (a one-shot global timer).
local function at(t, fn) G.AddGlobalTimer(t, false, fn) end
local function finished(what) return function(state) show(what .. " ended: " .. FS[state]) end end

-- The client --------------------------------------------------------------------------------
local names = { "GameLuaInterface", "ECChatUtility", "GVoice", "XGPush", "GUIObjEventHandler",
    "UISkillJoystick", "UISlider", "UISnapshotPoint", "UISoundVolume", "UIWidgetContainer",
    "UIWrapAdjust", "UIWrapContent", "UnityAnalytics", "WDrama" }
local found = {}
for _, n in ipairs(names) do
    if type(_G[n]) == "table" then found[#found + 1] = n end
end
show("registered tables: " .. table.concat(found, ", "))
show("Equals(player, hero) two handles of one object:", G.Equals(player, hero))
show("Equals(player, npc) two objects:", G.Equals(player, npc))
G.PauseTrigger(1, "start")

-- Object moves --------------------------------------------------------------------------------
local npcObj = {}
function npcObj:OnEnterRegion(index) show("npc entered region " .. index) end
function npcObj:OnLeaveRegion(index) show("npc left region " .. index) end
G.AddECObjectComponent(npcObj, npc)
G.AddECObjectComponent({}, player)
G.AddRegion(npc, 1, -1, -1, 2, 2)

G.AddMoveBehavior(npc, v3(5, 0, -5), 2, finished("npc move 1"))
G.AddMoveBehavior(npc, v3(0, 0, 0), 4, finished("npc move 2"))
at(2.5, function() G.AddTurnBehavior(npc, v3(1, 0, 0), 180, finished("npc turn")) end)
at(3.5, function()
    G.AddChargeBehavior(npc, v3(-4, 0, 0), 8, finished("npc charge (0.5 s)"))
    show("ChangeChargeTargetPos during the charge:", G.ChangeChargeTargetPos(npc, v3(-4, 0, 3)))
end)
at(4.5, function()
    show("ChangeChargeTargetPos with no charge:", G.ChangeChargeTargetPos(npc, v3(0, 0, 0)))
    G.ClearRegions(npc)
    G.AddMoveBehavior(npc, v3(0, 0, 0), 1, finished("npc move 3"))
end)
at(5, function() G.RemoveBehavior(npc, BT.Move) end)
show("wrong argument:", pcall(G.AddMoveBehavior, npc, v3(0, 0, 0), "fast"))

-- Host-player moves: the server stand-in prints what they send.
G.AddHPMoveBehavior(player, v3(0, 0, 3), 2, false, finished("host move"))
at(2, function() G.AddHPAutoMoveBehavior(player, v3(3, 0, 3), 3, finished("auto move")) end)
at(3.5, function()
    G.AddHPArcMoveBehavior(player, v3(0, 0, 3), v3(0, 0, 6), 2, finished("arc move"))
end)
at(4, function() G.ChangeHPArcMoveSpeed(player, 4) end)
at(5.5, function()
    G.AddHPControlMoveBehavior(player, 4, v3(1, 0, 0), false, false, finished("control move right"))
end)
at(8, function()
    G.AddHPControlMoveBehavior(player, 4, v3(0, 1, 0), false, false, finished("control move forward"))
end)
local ticks = 0
at(11, function()
    G.AddHPControlMoveBehavior(player, 4, v3(-1, 0, 0), false, true, nil, function(dir)
        ticks = ticks + 1
        if ticks <= 2 then show("frame-sync tick " .. ticks .. ": direction " .. fmt(dir)) end
    end, 100)
end)

local commits = 0
function CommitProcToLogic(dx, dy, dz, px, py, pz, dt)
    commits = commits + 1
    if commits % 10 == 1 then
        show(string.format("CommitProcToLogic dir (%.2f, %.2f, %.2f) next (%.2f, %.2f, %.2f) dt %.3f",
            dx, dy, dz, px, py, pz, dt))
    end
end
at(12, function()
    joystick.JoyStickValue = v3(0, 1, 0)
    G.AddHPJoystickMoveBehavior(player, 3, false, finished("joystick move"))
end)
at(12.5, function() G.AddHPFSJoystickMoveBehavior(player, 3, false, finished("FS joystick move"), 40) end)
at(13, function() G.AddFSMoveBehavior(npc, 2, v3(1, 0, 0), v3(3, 0, 0), finished("npc FS move")) end)
at(13.5, function() G.UpdateFSMoveTarget(npc, v3(0, 0, 1), v3(3, 0, 3)) end)
at(15, function()
    G.RemoveBehavior(npc, BT.FSMOVE)
    G.RemoveBehavior(player, BT.FSHPJoystickMove)
end)

-- Timers, regions, placing objects ------------------------------------------------------------------------
local calls = 0
local looping
looping = G.AddTimer(npc, 0.5, true, function()
    calls = calls + 1
    show("npc looping timer call " .. calls)
    if calls == 3 then G.RemoveTimer(npc, looping) end
end)
G.AddGlobalTimer(1, false, function() show("global one-shot timer") end,
    function() show("global one-shot finish function") end)
local late = G.AddGlobalLateTimer(0.25, false, function() show("late timer") end)
local reset = G.AddGlobalTimer(1, false, function() show("reset global timer fired (reset at 0.6 s)") end)
at(0.6, function() G.ResetGlobalTimer(reset) end)
local removed = G.AddGlobalTimer(0.5, true, function() show("removed timer fired: wrong") end)
G.RemoveGlobalTimer(removed)
show("timers:\n" .. G.GetAllTimerDebugInfo())
show("timer on an object without ECObjectComponent:", pcall(G.AddTimer, crate, 1, false, function() end))
G.NotifyObjectPos(crate, v3(20, 3, 20))
G.NotifyObjectPos(crate, v3(500, 3, 500))

-- Resources ----------------------------------------------------------------------------------
show("sync load:", type(G.LuaSyncLoadResource("data/config.txt")))
show("sync load of a missing name:", G.LuaSyncLoadResource("data/missing.txt"))
G.SetCreateImmidiateThreshold(100)
G.SetLoadTimeLimit(0.01)
G.SetFileLoaderLowPriority(true)
G.LuaAsyncLoadResource("ui/icon.png", function(a) show("async icon (kept in cache):", type(a)) end, false)
G.LuaAsyncLoadResource("data/story.txt", function(a) show("async story, sync IO:", type(a)) end, true, true)
G.LuaAsyncLoadResource("ui/panel.prefab", function(a) show("async prefab, created at once:", type(a)) end, true, false, true)
G.LuaAsyncLoadResource("ui/none.png", function(a) show("async missing:", a) end)
at(1, function()
    G.LuaAsyncLoadResource("ui/icon.png", function(a) show("cache hit:", type(a)) end, false)
    G.PrintResourceCache()
    G.SetResDelay(0.4)
    show("GetResDelay:", G.GetResDelay())
    G.LuaAsyncLoadResource("data/config.txt", function(a) show("delayed load arrived:", type(a)) end)
end)
at(2, function()
    G.SetResDelay(0)
    G.ClearResourceCache()
    G.PrintResourceCache()
end)

-- Chat item text ------------------------------------------------------------------------------
local C = ECChatUtility
local text = "look {ITEM:1001:Sword} and {TASK:7:Dragon hunt}!"
local sent, octets = C.InputToClient(text)
show("InputToClient:", sent, type(octets))
show("ServerToText:", C.ServerToText(sent, octets))
show("ServerToText without octets:", C.ServerToText(sent, nil))
C.SetMsgTable({ ":)" }, { "[smile]" })
show("GenerateRichText:", C.GenerateRichText("hi :) " .. text))
show("GeneratePlainText:", C.GeneratePlainText(text))
show("ClearItem:", C.ClearItem(text))
show("ClearItemByType TASK:", C.ClearItemByType(text, "TASK"))
show("PreProcessChatInput:", "[" .. C.PreProcessChatInput("  hi\tthere\1  ") .. "]")
show("SetMsgTable with a non-table:", pcall(C.SetMsgTable, 1, {}))

-- Voice, push, analytics ----------------------------------------------------------------------
GVoice.SetJoinRoomHandler(function(code, room, id) show("joined room", code, room, id) end)
GVoice.SetQuitRoomHandler(function(code, room, id) show("quit room", code, room, id) end)
show("OpenMic outside a room:", GVoice.OpenMic())
show("SetOpenId:", GVoice.SetOpenId("team1", "key", "open-id"))
show("JoinTeamRoom:", GVoice.JoinTeamRoom("team1"))
GVoice.Update()
show("OpenMic in the room:", GVoice.OpenMic(), "OpenSpeaker:", GVoice.OpenSpeaker())
show("QuitRoom:", GVoice.QuitRoom())
GVoice.Update()
show("LocalNotification:", XGPush.LocalNotification('{"title":"Daily","content":"Come back"}'))
show("ClearLocalNotification:", XGPush.ClearLocalNotification())
local A = UnityAnalytics
show("analytics (0 is Ok):", A.SetUserId("u1"), A.SetUserGender(0), A.SetUserBirthYear(1990),
    A.Transaction("p", 9.99, "USD"))
show("SetUserId(nil):", A.SetUserId(nil))

-- UI events, joystick, widgets -----------------------------------------------------------------
local H = GUIObjEventHandler
local function onClick(go) show("button clicked:", G.Equals(go, button)) end
H.AddHandler(button, "onClick", onClick)
show("HasEvent onClick:", H.HasEvent(button, "onClick"))
at(1.1, function()
    show("RemoveHandler onClick:", H.RemoveHandler(button, "onClick", onClick))
end)
H.AddHandler(button, "onTooltip", function(go, shown) show("button tooltip:", shown) end)
H.AddHandler(button, "onPress", function(go, pressed) show("button pressed:", pressed) end)
H.AddHandler(button, "onDrag", function(go, dx, dy) show("button dragged:", dx, dy) end)
H.AddHandler(input, "onInputChange", function(go, inp, value) show("input changed:", value) end)
H.AddHandler(input, "onInputSubmit", function(go, inp) show("input submitted") end)
H.AddHandler(toggle, "onToggleChange", function(go, t, value) show("toggle changed:", value) end)
H.AddHandler(progress, "onProgressBarScroll", function(go, p, value) show("progress:", value) end)
H.AddHandler(popup, "onPopupListSelect", function(go, p, index) show("popup selected:", index) end)
H.AddHandler(scroll, "onSpringPanelFinish", function(go, s, t, pos) show("spring finished at", fmt(pos)) end)
H.AddHandler(tween, "onTweenerFinish", function(go, t, id) show("tween finished:", id) end)
H.AddHandler(playtween, "onPlayTweenFinish", function(go, p) show("play tween finished") end)
H.AddHandler(button, "onWhatever", function() end)

function OnSkillJoystickPress(name, pressed, percent)
    show(string.format("OnSkillJoystickPress %s %s %.2f value %s", name, tostring(pressed), percent,
        fmt(joystick.JoyStickValue)))
end
at(2.5, function()
    show("joystick after release:", fmt(joystick.JoyStickValue), joystick.movePercent, joystick.radius,
        type(joystick.handle), type(joystick.dir))
    joystick.radius = 100
    joystick.movePercent = 0.5
    joystick.JoyStickValue = v3(1, 0, 0)
    show("joystick set:", joystick.radius, joystick.movePercent, fmt(joystick.JoyStickValue))
    joystick:SwitchJoyStickMode(true)
    show("after SwitchJoyStickMode:", fmt(joystick.JoyStickValue), joystick.movePercent)
end)

slider.sliderValue = 0.25
slider.inverted = true
show("slider:", slider.sliderValue, slider.inverted, slider.isnil)
snapshot.fieldOfView = 45.7
snapshot.nearClip = 0.5
snapshot.isOrthographic = true
show("snapshot point:", snapshot.fieldOfView, snapshot.nearClip, snapshot.isOrthographic)
wrap.itemSize = 40
wrap.cullContent = true
show("wrap content:", wrap.itemSize, wrap.cullContent)
wrap:SortAlphabetically()
wrap:WrapContent()
show("IsPosInView centre, far:", UIWrapAdjust.IsPosInView(scrollPanel, v3(0, 0, 0)),
    UIWrapAdjust.IsPosInView(scrollPanel, v3(0, 500, 0)))
show("wrapItem in view:", UIWrapAdjust.IsInView(scrollPanel, wrapItem))
wrapAdjust:SetCBWhenVisible(function(go) show("wrapItem came into view:", G.Equals(go, wrapItem)) end)
drama.identity = "intro"
show("drama:", drama.identity)
drama:ReleaseResource()
show("isnil before and after unbind:", sound.isnil, container.isnil)
sound:unbind()
show("sound.isnil after unbind:", sound.isnil)

-- Full-screen snapshot ------------------------------------------------------------------------
G.SnapFullScreen("shot.png", function(ok, path) show("snapshot written:", ok, path) end)
at(0.5, function()
    G.SnapFullScreen("shot2.png", function(ok, path) show("second snapshot:", ok, path) end)
end)
show("SnapFullScreen with no function:", pcall(G.SnapFullScreen, "x.png", 5))
