/*
 * Turns touches on a collider into a virtual skill joystick that drags a handle within a radius,
 * turns a direction indicator, and reports direction and strength. NGUI calls OnPress and OnDrag;
 * both route through UpdateJoyStickPos, which sets JoyStickValue and movePercent. Press and
 * release are passed to C# event subscribers and then to the Lua global function
 * OnSkillJoystickPress. While held, Update sends the press message again whenever the scaled value
 * drifts. Releasing or disabling recentres the handle, and the fade widgets fade in on press and
 * out after release.
 */
using UnityEngine;
using System;
using System.Collections;

[AddComponentMenu("NGUI/Dummy/UISkillJoystick")]
public class UISkillJoystick : MonoBehaviour
{
    private const float fadeAlpha = 0;
    /// <summary>
    /// Maximum handle distance from the centre, in the handle parent's local units; it is also the
    /// divisor for movePercent.
    /// </summary>
    public float radius = 50;
    public float fadeOutDelay = 0.2f;

    public Transform handle;
    public Transform dir;
    public Vector3 userInitTouchPos;

    public BoxCollider boxCollider;
    public UIWidget[] widgetsToFade;

    public delegate void EventHandler();//事件名
    //显示摇杆事件
    public event EventHandler JoystickPress
    {
        add { joystickPressHandler += value; }
        remove { joystickPressHandler -= value; }
    }
    private EventHandler joystickPressHandler;
    //隐藏摇杆事件
    public event EventHandler JoystickRelease
    {
        add { joystickReleaseHandler += value; }
        remove { joystickReleaseHandler -= value; }
    }
    private EventHandler joystickReleaseHandler;

    public Transform JoyStickHandle;
    public Transform JoyStickbase;

    public Vector3 JoyStickValue ;
    public bool IsPressed;

    /// <summary>
    /// 移动距离系数
    /// </summary>
    [HideInInspector]
    public float movePercent;
	
    /// <summary>
    /// Fires C# subscribers first, then calls the Lua function with three arguments: object name,
    /// true, and movePercent. It records the send time and scaled value that Update uses to
    /// throttle repeat sends.
    /// </summary>
    private void SendMsgJoystickPress()
    {
        if (joystickPressHandler != null)
        {
            joystickPressHandler();
        }

        LuaInterface.LuaDLL.lua_getglobal(wLua.L.L, "OnSkillJoystickPress");
        LuaInterface.LuaDLL.lua_pushstring(wLua.L.L, this.gameObject.name); //传sender.name
        LuaInterface.LuaDLL.lua_pushboolean(wLua.L.L, true); //传是否抬起键
        LuaInterface.LuaDLL.lua_pushnumber(wLua.L.L, movePercent);//百分比

        wLua.L.Call(3); //3个参数

        lastPressMsgSend = Time.time;
        lastSendJoystickValue = JoyStickValue * movePercent; 
    }

    /// <summary>
    /// Last JoyStickValue * movePercent sent to Lua, compared against in Update.
    /// </summary>
    Vector3 lastSendJoystickValue;
    float lastPressMsgSend;
	/// <summary>
	/// Uses the same Lua function as the press message, but passes false and a strength of 0.
	/// </summary>
	private void SendMsgJoystickRelease()
	{
		if(joystickReleaseHandler!=null)
		{
			joystickReleaseHandler();
		}

		LuaInterface.LuaDLL.lua_getglobal(wLua.L.L, "OnSkillJoystickPress");
		LuaInterface.LuaDLL.lua_pushstring(wLua.L.L, this.gameObject.name);  //传sender.name
		LuaInterface.LuaDLL.lua_pushboolean(wLua.L.L, false); //传是否抬起键
		LuaInterface.LuaDLL.lua_pushnumber(wLua.L.L, 0);//百分比
		
		wLua.L.Call(3); //3个参数
	}
	
	
    private void Awake()
    {
        userInitTouchPos = Vector3.zero;
        boxCollider = gameObject.GetComponent<BoxCollider>();
        IsPressed = false;
    }

    void Start()
    {
        UICamera.Raycast(Vector3.zero);
        
        foreach (var widget in widgetsToFade)
        {
            widget.color = new Color(widget.color.r, widget.color.g, widget.color.b, fadeAlpha);
        }

        SwitchJoyStickMode(true);
    }

    private void SetJoysitckToDefaultValue(bool asFixedJoyStick)
    {
        if (asFixedJoyStick)
        {
            foreach (var widget in widgetsToFade)
            {
                widget.color = new Color(widget.color.r, widget.color.g,
                    widget.color.b, fadeAlpha);
            }
            ResetJoystickImmediate();
        }
    }

    /// <summary>
    /// Passing false only hides the widgets. Passing true also recentres the handle and sends a
    /// release message if the stick was held.
    /// </summary>
    public void SwitchJoyStickMode(bool FixedJoyStick)
    {
        HideJoystickImmediately();
        SetJoysitckToDefaultValue(FixedJoyStick);
    }

    /// <summary>
    /// Runs after release. OnPress stops it on a new press, so a quick re-press cancels a fade that
    /// is still waiting.
    /// </summary>
    IEnumerator fadeOutJoystick()
    {
        yield return new WaitForSeconds(fadeOutDelay);

        foreach (var widget in widgetsToFade)
        {
            Color newColor = widget.color;
            newColor.a = fadeAlpha;

            TweenColor tween = TweenColor.Begin(widget.gameObject, 0.5f, newColor);
            tween.method = UITweener.Method.EaseOut;
        }
    }

    public void HideJoystickImmediately()
    {
        foreach (var widget in widgetsToFade)
        {
            widget.color = new Color(widget.color.r, widget.color.g, widget.color.b, fadeAlpha);
        }
    }

    /// <summary>
    /// On release, the release message goes out before the handle is reset. On press, the press
    /// message goes out only after UpdateJoyStickPos, so Lua receives the current movePercent.
    /// </summary>
    public void OnPress(bool pressed)
    {
        if(!pressed)
        {
            SendMsgJoystickRelease();
        } 

        IsPressed = true;
        if (handle != null)
        {
            Vector2 touchPosition = UICamera.lastTouchPosition;
            if (pressed == true )
            {
                // Cancels any pending fadeOutJoystick so the fade-in below is not followed by a
                // delayed fade-out.
                StopAllCoroutines();

                Vector3 touchPos = Vector3.zero;
                Ray wRay = UICamera.currentCamera.ScreenPointToRay(UICamera.lastTouchPosition);
                float distance = 0;
                touchPos = wRay.GetPoint(distance);
                touchPos.z = 0.0f;

                foreach (UIWidget widget in widgetsToFade)
                {
                    Color tmpColor = widget.color;
                    tmpColor.a = 1;
                    TweenColor tweenTmp = TweenColor.Begin(widget.gameObject, 0.1f, tmpColor);
                    tweenTmp.method = UITweener.Method.EaseIn;
                }
                UpdateJoyStickPos();
            }
            else
            {
                ResetJoystick();
            }
        }

        if(pressed)
        {
            SendMsgJoystickPress();
        } 
    }

    public void OnClick()
    {
    }

    void OnDrag(Vector2 delta)
    {
        UpdateJoyStickPos();
    }

    /// <summary>
    /// The ray's origin at distance 0 is the touch point in world space. The inverse-then-forward
    /// direction round trip with a unit scale only zeroes z, so the handle follows the touch's x
    /// and y.
    /// </summary>
    private void UpdateJoyStickPos()
    {
        Ray wRay = UICamera.currentCamera.ScreenPointToRay(UICamera.lastTouchPosition);
        float distance = 0;
        Vector3 touchPos = wRay.GetPoint(distance);
        
        Vector3 worldTouchPos = touchPos - userInitTouchPos;
        if (worldTouchPos.x != 0 || worldTouchPos.y != 0)
        {
            worldTouchPos = handle.InverseTransformDirection(worldTouchPos);
            worldTouchPos.Scale(Vector3.one);
            worldTouchPos = handle.TransformDirection(worldTouchPos);
            worldTouchPos.z = 0;
        }

        Vector3 dragVector = userInitTouchPos + worldTouchPos;

        handle.position = new Vector3(dragVector.x, dragVector.y, handle.position.z);

        Vector3 handleLocalPos = handle.localPosition;

        // Vector3.Angle is unsigned (0 to 180), so it is negated below the x axis to give a signed
        // angle. For example, local (0,-10) gives -90.
        float angle = Vector3.Angle(Vector3.right, handle.localPosition);
        if (handleLocalPos.y < 0)
            angle = -angle;

        dir.localRotation = Quaternion.Euler(0, 0, angle);

        float joyStickOffset = handle.localPosition.magnitude;

        if (joyStickOffset > radius)
        {
            handle.localPosition = Vector3.ClampMagnitude(handle.localPosition, radius);
        }

        // Uses the unclamped offset, so it saturates at 1. With radius 50, an offset of 30 gives
        // 0.6, and an offset of 80 is clamped to 50 and gives 1.
        movePercent = Mathf.Clamp01(joyStickOffset / radius);   

        Vector3 joyStickOffsetMove = handle.localPosition / radius;

        // Direction only; a zero offset yields a zero vector.
        JoyStickValue = Vector3.Normalize(joyStickOffsetMove);
    }

    /// <summary>
    /// Resends at most every 0.1 s, and only on a change above 0.1. For example, if the last value
    /// sent was (0.5,0,0) and the current one is (0.65,0,0), the difference of 0.15 triggers a
    /// send.
    /// </summary>
    void Update()
    {
        Vector3 joystickMoveValue = JoyStickValue * movePercent;

        if(IsPressed && Time.time - lastPressMsgSend > 0.1f)
        {
            if((joystickMoveValue-lastSendJoystickValue).magnitude > 0.1f )
                SendMsgJoystickPress();
        }
    }

    /// <summary>
    /// Does not notify Lua itself, because OnPress has already sent the release message.
    /// </summary>
    private void ResetJoystick()
    {
        handle.localPosition = new Vector3(0, 0, handle.position.z);
        movePercent = 0;
        JoyStickValue = Vector3.zero;
        IsPressed = false;

        StartCoroutine(fadeOutJoystick());
    }

    /// <summary>
    /// Sends a release only when the stick was held, so repeated calls do not produce duplicate
    /// releases.
    /// </summary>
    private void ResetJoystickImmediate()
    {
        if (handle == null)
        {
            return;
        }

        handle.localPosition = new Vector3(0, 0, handle.position.z);
        JoyStickValue = Vector3.zero;
        movePercent = 0;

        if (IsPressed)
        {
            SendMsgJoystickRelease();
        }
        IsPressed = false;
    }

    public void Disable()
    {
        gameObject.SetActive(false);
    }

	/// <summary>
	/// Ensures Lua sees a release if the object is deactivated mid-drag.
	/// </summary>
	public void OnDisable()
	{
		ResetJoystickImmediate();
	}
    
}
