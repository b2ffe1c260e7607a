/*
 * Drives Lua scripts against a scene of UI widgets through Client and checks what reaches Lua.
 * Each test builds a Client from the shared Lua prelude plus its own script, advances it with Run,
 * and reads Lua globals back as strings through Eval, so every assertion compares text made by
 * Lua's tostring or string.format. Some tests also act from C#, sending UICamera.Notify messages,
 * destroying objects or starting a SpringPanel, and then check Lua again. Globals such as button,
 * input, joystick and wrap are not defined by the scripts; they must already exist when a script
 * runs.
 */
using System;
using System.Collections.Generic;
using LuaInterface;
using UnityEngine;
using Xunit;

public class UITests
{
    /// <summary>
    /// Prelude put in front of every script: H and G are short aliases used throughout, and v3s
    /// formats any value with x, y and z fields to two decimals, e.g. (0.8, 0.6, 0) becomes
    /// (0.80,0.60,0.00).
    /// </summary>
    const string Lua = @"
        H, G = GUIObjEventHandler, GameLuaInterface
        function v3s(v) return string.format('(%.2f,%.2f,%.2f)', v.x, v.y, v.z) end
        ";

    [Fact]
    public void ClickReachesItsFunctionUntilRemoved()
    {
        // The handler also records whether the object passed to it equals button, so one run
        // checks both delivery and the first argument.
        using (Client client = new Client(Lua + @"
            clicks = 0
            function onClick(go) clicks = clicks + 1; same = G.Equals(go, button) end
            H.AddHandler(button, 'onClick', onClick)"))
        {
            client.Run(30);
            Assert.Equal("1", client.Eval("clicks"));
            Assert.Equal("true", client.Eval("same"));
            Assert.Equal("true", client.Eval("H.HasEvent(button, 'onClick')"));
            Assert.Equal("false", client.Eval("H.HasEvent(button, 'onPress')"));
            // Removing a function that was never added returns false and leaves onClick
            // registered; only the exact function added is removed, returning true.
            Assert.Equal("false", client.Eval("H.RemoveHandler(button, 'onClick', print)"));
            Assert.Equal("true", client.Eval("H.RemoveHandler(button, 'onClick', onClick)"));
            // More running must not raise the count: once removed, clicks no longer reach onClick.
            client.Run(50);
            Assert.Equal("1", client.Eval("clicks"));
        }
    }

    [Fact]
    public void WidgetEventsReachTheirFunctionsWithTheirArguments()
    {
        // Every handler goes through on(), which appends one entry per call to got[ev]: whether
        // the object matches, then each extra argument rendered by s, with tables as (x,y,z) via
        // %g, userdata as ud and the rest via tostring, each call ended by ';'.
        using (Client client = new Client(Lua + @"
            got = {}
            local function s(v)
                if type(v) == 'table' then return string.format('(%g,%g,%g)', v.x, v.y, v.z) end
                return type(v) == 'userdata' and 'ud' or tostring(v)
            end
            local function on(obj, ev)
                H.AddHandler(obj, ev, function(go, ...)
                    local t = { tostring(G.Equals(go, obj)) }
                    for i = 1, select('#', ...) do t[#t + 1] = s((select(i, ...))) end
                    got[ev] = (got[ev] or '') .. table.concat(t, ' ') .. ';'
                end)
            end
            on(button, 'onPress') on(button, 'onDrag') on(input, 'onInputChange')
            on(input, 'onInputSubmit') on(toggle, 'onToggleChange') on(progress, 'onProgressBarScroll')
            on(popup, 'onPopupListSelect') on(scroll, 'onSpringPanelFinish') on(tween, 'onTweenerFinish')
            on(playtween, 'onPlayTweenFinish')
            H.AddHandler(button, 'onWhatever', print)"))
        {
            client.Run(80);
            // Two onPress calls, pressed true and then false, so each press is followed by its
            // release.
            Assert.Equal("true true;true false;", client.Eval("got.onPress"));
            Assert.Equal("true 3 4;", client.Eval("got.onDrag"));
            // Widget events pass the widget as userdata (ud) before any value; onInputChange then
            // carries the text.
            Assert.Equal("true ud hello;", client.Eval("got.onInputChange"));
            Assert.Equal("true ud;", client.Eval("got.onInputSubmit"));
            Assert.Equal("true ud true;", client.Eval("got.onToggleChange"));
            Assert.Equal("true ud 0.5;", client.Eval("got.onProgressBarScroll"));
            Assert.Equal("true ud 1;", client.Eval("got.onPopupListSelect"));
            // The spring event carries a number and a target table, which %g renders as (0,80,0).
            Assert.Equal("true ud 0 (0,80,0);", client.Eval("got.onSpringPanelFinish"));
            Assert.Equal("true ud fade;", client.Eval("got.onTweenerFinish"));
            Assert.Equal("true ud;", client.Eval("got.onPlayTweenFinish"));
            Assert.Contains("invalid event type: onWhatever", client.Output);
        }
    }

    // Regressions: a list emptied by compaction was subscribed a second time when a function was
    // added to it again, so each click ran the function twice; press-up and submit stayed
    // subscribed after the handlers were removed with the object.
    [Fact]
    public void FunctionAddedAgainAfterRemovalRunsOncePerClickAndNoneOutlivesTheObject()
    {
        using (Client client = new Client(Lua + @"
            n = 0
            function f() n = n + 1 end
            H.AddHandler(button, 'onClick', f)
            H.RemoveHandler(button, 'onClick', f)
            H.AddHandler(button, 'onPressUp', print)
            H.AddHandler(button, 'onSubmit', print)"))
        {
            // f was added and removed before the first run, so no click may reach it.
            client.Run(30);
            Assert.Equal("0", client.Eval("n"));
            Assert.Equal("false", client.Eval("H.HasEvent(button, 'onClick')"));
            // The parentheses cut the call's results down to one value.
            client.Eval("(H.AddHandler(button, 'onClick', f))");
            client.Run(50);
            // One click in this run gives n = 1; a second subscription of the same list would give
            // 2.
            Assert.Equal("1", client.Eval("n"));
            // A direct OnClick message adds exactly one more call, 2 in total.
            UICamera.Notify(client.Scene.Button, "OnClick", null);
            Assert.Equal("2", client.Eval("n"));
            // The listener is fetched before the object is destroyed so its delegates can still be
            // inspected afterwards.
            UIEventListener listener = UIEventListener.Get(client.Scene.Button);
            UnityEngine.Object.Destroy(client.Scene.Button);
            // Unity destroys objects at the end of the frame, so one step is needed before the
            // delegates are checked.
            client.Run(1);
            Assert.True(listener.onClick == null && listener.onPressUp == null && listener.onSubmit == null);
        }
    }

    // Regressions: tooltips were never delivered, each event left its arguments on the Lua stack,
    // and a removed function stayed referenced and counted by HasEvent.
    [Fact]
    public void TooltipsArriveArgumentsLeaveTheStackAndARemovedFunctionIsReleased()
    {
        using (Client client = new Client(Lua + @"
            tips, hovers = '', 0
            H.AddHandler(button, 'onTooltip', function(go, shown) tips = tips .. tostring(G.Equals(go, button)) .. tostring(shown) .. ';' end)
            H.AddHandler(button, 'onClick', function() end)
            H.AddHandler(button, 'onPress', function() end)
            weak = setmetatable({}, {__mode = 'k'})
            function f() hovers = hovers + 1 end
            weak[f] = true
            H.AddHandler(button, 'onHover', f)"))
        {
            // The stack top is sampled after one step, once the script has run, so the later
            // comparison measures only what the events leave behind.
            client.Run(1);
            IntPtr L = wLua.L.L;
            int top = LuaDLL.lua_gettop(L);
            client.Run(40);
            // Ten messages, five clicks and five presses, each with a Lua handler registered; any
            // value left per event would show as a higher top.
            for (int i = 0; i < 5; ++i)
            {
                UICamera.Notify(client.Scene.Button, "OnClick", null);
                UICamera.Notify(client.Scene.Button, "OnPress", true);
            }
            Assert.Equal(top, LuaDLL.lua_gettop(L));
            // Two tooltip deliveries, shown true then false, both with the button as the object.
            Assert.Equal("truetrue;truefalse;", client.Eval("tips"));

            Assert.Equal("true", client.Eval("H.RemoveHandler(button, 'onHover', f)"));
            Assert.Equal("false", client.Eval("H.HasEvent(button, 'onHover')"));
            wLua.L.DoString("f = nil");
            // weak has weak keys, so once f is unreferenced and collected, next(weak) returns nil;
            // a reference still held by the handler list would keep f as a key.
            Assert.Equal("nil", client.Eval("collectgarbage() and next(weak)"));
            // A new function on the same event must still run once, hovers = 1, after the old one
            // was removed.
            client.Eval("(H.AddHandler(button, 'onHover', function() hovers = hovers + 1 end))");
            UICamera.Notify(client.Scene.Button, "OnHover", true);
            Assert.Equal("1", client.Eval("hovers"));
        }
    }

    [Fact]
    public void FailingOrSelfRemovingFunctionsLeaveTheOthersRunning()
    {
        using (Client client = new Client(Lua + @"
            once, other = 0, 0
            H.AddHandler(button, 'onClick', function() error('boom') end)
            function f() once = once + 1; H.RemoveHandler(button, 'onClick', f) end
            H.AddHandler(button, 'onClick', f)
            H.AddHandler(button, 'onClick', function() other = other + 1 end)
            H.AddHandler(input, 'onClick', nil)
            ok, err = pcall(H.AddHandler, 5, 'onClick', print)"))
        {
            // The failing function only logs its error, f runs once because it removes itself on
            // its first call, and the last function counts every click, here 2.
            client.Run(80);
            Assert.Equal("1", client.Eval("once"));
            Assert.Equal("2", client.Eval("other"));
            Assert.Contains("GUIObjEventHandler failed to call callback", client.Output);
            Assert.Contains("boom", client.Output);
            // Adding nil as the function registers nothing on input.
            Assert.Equal("false", client.Eval("H.HasEvent(input, 'onClick')"));
            Assert.Equal("false", client.Eval("ok"));
            // The pattern keeps the error text up to its first newline, so only the first line is
            // compared.
            Assert.Equal("AddHandler: param 1 must be gameobject", client.Eval("err:match('^[^\\n]*')"));
        }
    }

    [Fact]
    public void ToggleExReportsOnceAsItself()
    {
        using (Client client = new Client(Lua + @"
            calls = ''
            H.AddHandler(toggleEx, 'onToggleChange', function(go, t, value)
                calls = calls .. tostring(G.Equals(go, toggleEx)) .. ' ' .. tostring(G.Equals(t, toggleExWidget))
                    .. ' ' .. tostring(value) .. ';'
            end)"))
        {
            // The UIToggleEx object and its two globals, the object and the component, are made
            // here in C# before the first Run step.
            GameObject go = new GameObject("toggleEx");
            go.transform.parent = GUIRoot.GetUIRootObj().transform;
            UIToggleEx toggle = go.AddComponent<UIToggleEx>();
            IntPtr L = wLua.L.L;
            LuaStatic.addGameObject2Lua(L, go, "GameObject");
            LuaDLL.lua_setglobal(L, "toggleEx");
            LuaStatic.addGameObject2Lua(L, toggle, "UIToggleEx");
            LuaDLL.lua_setglobal(L, "toggleExWidget");
            client.Run(1);
            // Setting value must deliver onToggleChange once, with the object, the toggle
            // component itself and the new value true.
            toggle.value = true;
            Assert.Equal("true true true;", client.Eval("calls"));
        }
    }

    [Fact]
    public void JoystickPressDragAndReleaseTellLua()
    {
        using (Client client = new Client(Lua + @"
            calls = ''
            joystick.radius = 100
            function OnSkillJoystickPress(name, pressed, percent)
                calls = calls .. string.format('%s %s %.2f;', name, tostring(pressed), percent)
            end
            function state() return v3s(joystick.JoyStickValue) .. string.format(' %.2f', joystick.movePercent) end"))
        {
            client.Run(40);
            // After 40 steps exactly one press message has arrived, at half of radius 100 along
            // the unit direction (0.8, 0.6).
            Assert.Equal("panel_joystick true 0.50;", client.Eval("calls"));
            Assert.Equal("(0.80,0.60,0.00) 0.50", client.Eval("state()"));
            // The drag doubles the offset; the next press message waits at least 0.1 s.
            client.Run(29);
            Assert.Equal("panel_joystick true 0.50;panel_joystick true 1.00;", client.Eval("calls"));
            Assert.Equal("(0.80,0.60,0.00) 1.00", client.Eval("state()"));
            // One more step releases: pressed false, percent zero and the value reset to zero.
            client.Run(1);
            Assert.EndsWith(";panel_joystick false 0.00;", client.Eval("calls"));
            Assert.Equal("(0.00,0.00,0.00) 0.00", client.Eval("state()"));
        }
    }

    [Fact]
    public void JoystickFieldsReadAndWriteAndSwitchModeResets()
    {
        using (Client client = new Client(Lua + @"
            calls = ''
            function OnSkillJoystickPress(name, pressed, percent)
                calls = calls .. string.format('%s %.3f;', tostring(pressed), percent)
            end
            joystick.radius = 80
            joystick.movePercent = 0.25
            joystick.JoyStickValue = { x = 0, y = 1, z = 0 }
            h, d = joystick.handle, joystick.dir
            joystick.dir = nil
            dirNil = joystick.dir
            joystick.dir = d
            sameDir = G.Equals(joystick.dir, d) and not G.Equals(h, d)
            badSet = pcall(function() joystick.handle = player end)
            fields = joystick.radius .. ' ' .. joystick.movePercent .. ' ' .. v3s(joystick.JoyStickValue)"))
        {
            client.Run(1);
            Assert.Equal("80 0.25 (0.00,1.00,0.00)", client.Eval("fields"));
            Assert.Equal("userdata nil true", client.Eval("type(h) .. ' ' .. tostring(dirNil) .. ' ' .. tostring(sameDir)"));
            Assert.Equal("false", client.Eval("badSet"));
            Assert.Equal("userdata", client.Eval("type(joystick.handle)"));
            client.Run(39);
            // 0.625 is 50/80: the offset that gave 0.50 at radius 100 in the press test, now
            // divided by radius 80.
            Assert.Equal("true 0.625;", client.Eval("calls"));
            // Switching with false keeps the current value and percent; switching with true clears
            // both and sends a release message, false 0.000.
            client.Eval("(joystick:SwitchJoyStickMode(false))");
            Assert.Equal("(0.80,0.60,0.00) 0.625", client.Eval("v3s(joystick.JoyStickValue) .. string.format(' %.3f', joystick.movePercent)"));
            client.Eval("(joystick:SwitchJoyStickMode(true))");
            Assert.Equal("(0.00,0.00,0.00) 0.000", client.Eval("v3s(joystick.JoyStickValue) .. string.format(' %.3f', joystick.movePercent)"));
            Assert.Equal("true 0.625;false 0.000;", client.Eval("calls"));
        }
    }

    [Fact]
    public void WidgetFieldsRoundTripAndIsnilAfterUnbindOrDestroy()
    {
        using (Client client = new Client(Lua + @"
            slider.sliderValue = 0.25
            slider.inverted = true
            snapshot.fieldOfView = 45.7
            snapshot.nearClip = 0.5
            snapshot.farClip = 300
            snapshot.orthoSize = 12.5
            snapshot.isOrthographic = false
            wrap.itemSize = 40
            wrap.cullContent = false
            wrapAdjust.simpleControl = true
            local t = { slider.sliderValue, slider.inverted, snapshot.fieldOfView, snapshot.nearClip,
                snapshot.farClip, snapshot.orthoSize, snapshot.isOrthographic, wrap.itemSize,
                wrap.cullContent, wrapAdjust.simpleControl, type(wrapAdjust.panel) }
            for i, v in ipairs(t) do t[i] = tostring(v) end
            fields = table.concat(t, ' ')
            function isnil()
                local r = {}
                for _, o in ipairs({ slider, sound, container, wrap, wrapAdjust, drama, joystick, snapshot }) do
                    r[#r + 1] = tostring(o.isnil)
                end
                return table.concat(r, ' ')
            end"))
        {
            client.Run(1);
            // fieldOfView reads back 45 from 45.7, while the other values come back as they were
            // set.
            Assert.Equal("0.25 true 45 0.5 300 12.5 false 40 false true userdata", client.Eval("fields"));
            Assert.Equal("false false false false false false false false", client.Eval("isnil()"));
            // Destroying the snapshot object from C# makes only its wrapper report isnil, and
            // reading a field through it then raises.
            UnityEngine.Object.Destroy(GameObject.Find("snapshot"));
            client.Run(1);
            Assert.Equal("false false false false false false false true", client.Eval("isnil()"));
            Assert.Equal("false", client.Eval("pcall(function() return snapshot.fieldOfView end)"));
            // unbind on the seven remaining wrappers makes all of them report isnil; the trailing
            // or 0 gives Eval a value.
            client.Eval("(function() for _, o in ipairs({ slider, sound, container, wrap, wrapAdjust, drama, joystick }) do o:unbind() end end)() or 0");
            Assert.Equal("true true true true true true true true", client.Eval("isnil()"));
        }
    }

    [Fact]
    public void WrapContentSortsAndWrapsItsChildren()
    {
        using (Client client = new Client(Lua + @"
            wrap.itemSize = 40
            wrap:SortAlphabetically()"))
        {
            client.Run(1);
            // Items lists children in hierarchy order; after sorting each sits at -40 times its
            // alphabetical index, item0 at 0 to item4 at -160, and two are inactive.
            Assert.Equal("item3 -120, item1 -40, item4 -160 off, item0 0 off, item2 -80", Items(client));
            client.Eval("(wrap:WrapContent())");
            // WrapContent moves items past the view by the whole span of 5 x 40 = 200: item3 goes
            // from -120 to 80 and item4 from -160 to 40, and the active set changes with them.
            Assert.Equal("item3 80 off, item1 -40, item4 40, item0 0, item2 -80 off", Items(client));
            client.Eval("(wrap:SortBasedOnScrollMovement())");
            Assert.Equal("item3 0 off, item1 -120, item4 -40, item0 -80, item2 -160 off", Items(client));
        }
    }

    [Fact]
    public void ViewChecksAnswerByTheClipRegionAndTheItemIsReportedOnEachEntry()
    {
        using (Client client = new Client(Lua + @"
            wrap.itemSize = 40
            wrap:SortAlphabetically()
            wrap:WrapContent()
            local W = UIWrapAdjust
            views = tostring(W.IsPosInView(scrollPanel, { x = 0, y = 0, z = 0 })) .. ' '
                .. tostring(W.IsPosInView(scrollPanel, { x = 0, y = 500, z = 0 })) .. ' '
                .. tostring(W.IsPosInView(nil, { x = 0, y = 0, z = 0 })) .. ' '
                .. tostring(W.IsInView(scrollPanel, wrapItem))
            seen, springs = '', 0
            wrapAdjust:SetCBWhenVisible(function(go) seen = seen .. tostring(G.Equals(go, wrapItem)) .. ';' end)
            H.AddHandler(scroll, 'onSpringPanelFinish', function() springs = springs + 1 end)"))
        {
            client.Run(31);
            Assert.Equal("true false false false", client.Eval("views"));
            // After 31 steps the item is not yet in view, so the visibility callback has not
            // fired.
            Assert.Equal("", client.Eval("seen"));
            client.Run(49);
            // After the spring settles the item is in view and the callback has fired once with
            // wrapItem.
            Assert.Equal("true;", client.Eval("seen"));
            Assert.Equal("1 true", client.Eval("springs .. ' ' .. tostring(UIWrapAdjust.IsInView(scrollPanel, wrapItem))"));
            SpringPanel.Begin(client.Scene.Scroll, Vector3.zero, 8f);
            client.Run(50);
            // Each entry in seen is 'true;', five characters, so #seen/5 counts reports; springing
            // back to zero moves the item out without a new report.
            Assert.Equal("1 false", client.Eval("#seen/5 .. ' ' .. tostring(UIWrapAdjust.IsInView(scrollPanel, wrapItem))"));
            SpringPanel.Begin(client.Scene.Scroll, new Vector3(0f, 80f, 0f), 8f);
            client.Run(50);
            // Springing to y = 80 brings it back and reports it again, and each of the three
            // springs raised onSpringPanelFinish.
            Assert.Equal("true;true;", client.Eval("seen"));
            Assert.Equal("3", client.Eval("springs"));
        }
    }

    [Fact]
    public void DramaIdentityRoundTripsAndReleaseRemovesWhatItCreated()
    {
        using (Client client = new Client(Lua + @"
            drama.identity = 'intro'
            id = drama.identity
            drama:ReleaseResource()"))
        {
            // drama_actor exists before the first step and is gone after it, while drama and its
            // wrapper remain.
            Assert.NotNull(GameObject.Find("drama_actor"));
            client.Run(1);
            Assert.Equal("intro", client.Eval("id"));
            Assert.Null(GameObject.Find("drama_actor"));
            Assert.NotNull(GameObject.Find("drama"));
            Assert.Equal("false", client.Eval("drama.isnil"));
        }
    }

    /// <summary>
    /// Describes each child of the scroll's wrap object as 'name y', adding ' off' when inactive,
    /// joined in hierarchy order.
    /// </summary>
    static string Items(Client client)
    {
        List<string> items = new List<string>();
        foreach (Transform t in client.Scene.Scroll.transform.Find("wrap"))
        {
            items.Add(t.name + " " + t.localPosition.y + (t.gameObject.activeSelf ? "" : " off"));
        }
        return string.Join(", ", items);
    }
}
