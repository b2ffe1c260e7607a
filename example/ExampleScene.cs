using System;
using LogicProcess;
using LuaInterface;
using UnityEngine;

/// <summary>
/// The host's part of the engine: builds a small scene, starts the client on it, hands the scene
/// objects to Lua as globals (standing in for the engine bindings that are not part of this code)
/// and delivers a few touches while the frames run.
/// </summary>
public class ExampleScene
{
    public const float FrameTime = 1f / 30f;

    public EntryPoint Entry;
    public GameObject Player;
    public GameObject Npc;
    public GameObject PanelJoystick;
    public GameObject Button;
    public UIInput Input;
    public UIToggle Toggle;
    public UIProgressBar Progress;
    public UIPopupList Popup;
    public TweenColor Tween;
    public UIPlayTween PlayTween;
    public GameObject Scroll;
    public int Frame;

    private GameObject m_world;

    public static ExampleScene Build(string assetsPath, string serverAddress, int serverPort)
    {
        EntryPointParam.AssetsPath = assetsPath;
        EntryPointParam.ServerAddress = serverAddress;
        EntryPointParam.ServerPort = serverPort;

        ExampleScene scene = new ExampleScene();
        GameObject world = scene.m_world = new GameObject("world");

        GameObject cam = Child(world, "Main Camera", new Vector3(0f, 10f, -10f));
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>();

        // Ground with its top at y = 0, a raised block, and a wall on the "Building" layer.
        Box(world, "ground", Vector3.zero, new Vector3(0f, -0.5f, 0f), new Vector3(200f, 1f, 200f), 0);
        Box(world, "block", new Vector3(20f, 0f, 20f), new Vector3(0f, 1f, 0f), new Vector3(4f, 2f, 4f), 0);
        Box(world, "wall", new Vector3(0f, 0f, 15f), new Vector3(0f, 1f, 0f), new Vector3(20f, 2f, 1f), LayerMask.NameToLayer("Building"));

        // Walkable 1x1 cells over the ground, except from x = 10 on.
        bool[,] cells = new bool[100, 100];
        for (int i = 0; i < 100; ++i)
        {
            for (int j = 0; j < 100; ++j)
            {
                cells[i, j] = i < 60;
            }
        }
        AutoMove.SetGrid(cells, 1f, -50f, -50f);

        scene.Player = Child(world, "player", Vector3.zero);
        scene.Npc = Child(world, "npc", new Vector3(5f, 0f, 5f));
        GameObject crate = Child(world, "crate", new Vector3(20f, 0f, 20f));

        // The UI lives under the client's own root, so UICamera.mainCamera is GUIRoot's camera.
        GameObject root = GUIRoot.GetUIRootObj();
        scene.PanelJoystick = Child(root, "panel_joystick", Vector3.zero);
        UIJoystick joystick = scene.PanelJoystick.AddComponent<UIJoystick>();
        joystick.handle = Child(scene.PanelJoystick, "handle", Vector3.zero).transform;
        joystick.dir = Child(scene.PanelJoystick, "dir", Vector3.zero).transform;

        scene.Button = Child(root, "button", new Vector3(300f, -200f, 0f));
        UISlider slider = Child(root, "slider", Vector3.zero).AddComponent<UISlider>();
        scene.Input = Child(root, "input", Vector3.zero).AddComponent<UIInput>();
        scene.Toggle = Child(root, "toggle", Vector3.zero).AddComponent<UIToggle>();
        scene.Progress = Child(root, "progress", Vector3.zero).AddComponent<UIProgressBar>();
        scene.Popup = Child(root, "popup", Vector3.zero).AddComponent<UIPopupList>();
        scene.Popup.items.Add("low");
        scene.Popup.items.Add("high");
        GameObject tween = Child(root, "tween", Vector3.zero);
        tween.AddComponent<UIWidget>();
        scene.Tween = tween.AddComponent<TweenColor>();
        scene.Tween.enabled = false;
        scene.Tween.identity = "fade";
        scene.Tween.duration = 0.2f;
        scene.PlayTween = Child(root, "playtween", Vector3.zero).AddComponent<UIPlayTween>();
        scene.PlayTween.tweenTarget = tween;

        // A clipped scroll panel 60 high holding five wrapped items; item2, out of view until the
        // panel springs, watches its own visibility.
        scene.Scroll = Child(root, "scroll", Vector3.zero);
        UIPanel panel = scene.Scroll.AddComponent<UIPanel>();
        panel.clipping = UIDrawCall.Clipping.SoftClip;
        panel.baseClipRegion = new Vector4(0f, 0f, 40f, 60f);
        GameObject wrapObj = Child(scene.Scroll, "wrap", Vector3.zero);
        foreach (string name in new string[] { "item3", "item1", "item4", "item0", "item2" })
        {
            Child(wrapObj, name, Vector3.zero);
        }
        UIWrapContent wrap = wrapObj.AddComponent<UIWrapContent>();
        wrap.itemSize = 50;
        UIWrapAdjust wrapAdjust = wrapObj.transform.Find("item2").gameObject.AddComponent<UIWrapAdjust>();
        wrapAdjust.panel = panel;

        UISnapshotPoint snapshot = Child(root, "snapshot", Vector3.zero).AddComponent<UISnapshotPoint>();
        UISoundVolume sound = Child(root, "sound", Vector3.zero).AddComponent<UISoundVolume>();
        UIWidgetContainer container = Child(root, "container", Vector3.zero).AddComponent<UIWidgetContainer>();
        WDE.WDrama drama = Child(world, "drama", Vector3.zero).AddComponent<WDE.WDrama>();
        Child(drama.gameObject, "drama_actor", Vector3.zero);

        // Awake creates the Lua state; main.lua runs in Start, on the first frame.
        scene.Entry = Child(world, "EntryPoint", Vector3.zero).AddComponent<EntryPoint>();
        IntPtr L = wLua.L.L;
        SetGlobal(L, "player", scene.Player, "GameObject");
        // A second handle of the player, to tell handles from objects.
        SetGlobal(L, "hero", scene.Player, "GameObject");
        SetGlobal(L, "npc", scene.Npc, "GameObject");
        SetGlobal(L, "crate", crate, "GameObject");
        SetGlobal(L, "panel_joystick", scene.PanelJoystick, "GameObject");
        SetGlobal(L, "joystick", joystick, "UISkillJoystick");
        SetGlobal(L, "button", scene.Button, "GameObject");
        SetGlobal(L, "slider", slider, "UISlider");
        SetGlobal(L, "input", scene.Input.gameObject, "GameObject");
        SetGlobal(L, "toggle", scene.Toggle.gameObject, "GameObject");
        SetGlobal(L, "progress", scene.Progress.gameObject, "GameObject");
        SetGlobal(L, "popup", scene.Popup.gameObject, "GameObject");
        SetGlobal(L, "tween", tween, "GameObject");
        SetGlobal(L, "playtween", scene.PlayTween.gameObject, "GameObject");
        SetGlobal(L, "scroll", scene.Scroll, "GameObject");
        SetGlobal(L, "scrollPanel", panel, "UIPanel");
        SetGlobal(L, "wrap", wrap, "UIWrapContent");
        SetGlobal(L, "wrapAdjust", wrapAdjust, "UIWrapAdjust");
        SetGlobal(L, "wrapItem", wrapAdjust.gameObject, "GameObject");
        SetGlobal(L, "snapshot", snapshot, "UISnapshotPoint");
        SetGlobal(L, "sound", sound, "UISoundVolume");
        SetGlobal(L, "container", container, "UIWidgetContainer");
        SetGlobal(L, "drama", drama, "WDrama");
        return scene;
    }

    /// <summary>
    /// Runs one frame, after delivering the touches and widget events due on it.
    /// </summary>
    public void Step()
    {
        ++Frame;
        switch (Frame)
        {
            case 25:
                // Held over the button long enough for its tooltip.
                Touch(Button, Vector2.zero, "OnTooltip", true);
                break;
            case 30:
                Touch(Button, Vector2.zero, "OnClick", null);
                break;
            case 31:
                Touch(Button, Vector2.zero, "OnTooltip", false);
                Touch(Button, Vector2.zero, "OnPress", true);
                Touch(Button, Vector2.zero, "OnDrag", new Vector2(3f, 4f));
                Touch(Button, Vector2.zero, "OnPress", false);
                break;
            case 32:
                Input.value = "hello";
                Input.Submit();
                Toggle.value = !Toggle.value;
                Progress.value = 0.5f;
                Popup.value = "high";
                PlayTween.Play(true);
                SpringPanel.Begin(Scroll, new Vector3(0f, 80f, 0f), 8f);
                break;
            case 40:
                // Pressed 40 right and 30 up of the screen's centre, then dragged further.
                Touch(PanelJoystick, new Vector2(40f, 30f), "OnPress", true);
                break;
            case 41:
                Touch(PanelJoystick, new Vector2(80f, 60f), "OnDrag", new Vector2(40f, 30f));
                break;
            case 70:
                Touch(PanelJoystick, new Vector2(80f, 60f), "OnPress", false);
                break;
            case 80:
                Touch(Button, Vector2.zero, "OnClick", null);
                break;
        }
        Engine.Step(FrameTime);
    }

    /// <summary>
    /// Ends the client and removes the scene; the next frame carries the destroys out.
    /// </summary>
    public void Destroy()
    {
        UnityEngine.Object.Destroy(GUIRoot.GetUIRootObj());
        UnityEngine.Object.Destroy(m_world);
        Engine.Step(FrameTime);
    }

    // A touch at an offset from the screen's centre, as NGUI delivers it.
    private static void Touch(GameObject go, Vector2 offset, string message, object arg)
    {
        UICamera.lastTouchPosition = new Vector2(Screen.width / 2 + offset.x, Screen.height / 2 + offset.y);
        UICamera.Notify(go, message, arg);
    }

    private static GameObject Child(GameObject parent, string name, Vector3 localPosition)
    {
        GameObject go = new GameObject(name);
        go.layer = parent.layer;
        go.transform.parent = parent.transform;
        go.transform.localPosition = localPosition;
        return go;
    }

    private static void Box(GameObject parent, string name, Vector3 position, Vector3 center, Vector3 size, int layer)
    {
        GameObject go = Child(parent, name, position);
        go.layer = layer;
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.center = center;
        box.size = size;
    }

    private static void SetGlobal(IntPtr L, string name, object obj, string typeName)
    {
        LuaStatic.addGameObject2Lua(L, obj, typeName);
        LuaDLL.lua_setglobal(L, name);
    }
}
