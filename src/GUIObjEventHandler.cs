/*
 * Routes UI events on one GameObject to Lua callbacks. Lua code calls AddHandler with a function
 * on top of the stack. The function is stored as a registry reference in a per-event list, and the
 * first time an event gets a list, the matching C# delegate is subscribed to the UIEventListener
 * or GUIKeyInputDeliver. When the UI fires, that delegate pushes the event's arguments, and
 * CallCallbackList calls every stored function with copies of them before popping them.
 * RemoveHandler marks an entry cleared for later compaction, and RemoveAllHandlers, run on
 * destroy, releases every reference and unsubscribes the delegates.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using LuaInterface;

/// <summary>
/// Every Lua call in this class goes through the state reached by wLua.L.L, and each handler leaves
/// that stack at the height it found.
/// </summary>
internal class GUIObjEventHandler : MonoBehaviour
{
	/// <summary>
	/// A name's position in this array is its slot in m_callbackListList and its value in
	/// s_eventNameToIndexMap; a name that is not here is rejected by AddHandler as invalid.
	/// </summary>
	private static string[] s_eventNames =
		new string[] {
            "onSubmit",
            "onClick",
            "onDoubleClick",
            "onHover",
            "onPress",
            "onPressUp",
            "onSelect",
            "onScroll",
            "onDragStart",
            "onDrag",
            "onDragOver",
            "onDragOut",
            "onDragEnd",
            "onDrop",
            "onKey",
            "onTooltip",
            "onLongPress",
            "onInputSubmit",
            "onInputChange",
            "onToggleChange",
            "onProgressBarScroll",
            "onPopupListSelect",
            "onSpringPanelFinish",
            "onTweenerFinish",
            "onPlayTweenFinish"
		};
	/// <summary>
	/// Filled once by the static constructor. A lookup with an unknown name fails, and
	/// getCallbackList and requireCallbackList turn that failure into null.
	/// </summary>
	private static Dictionary<string, int> s_eventNameToIndexMap = new Dictionary<string, int>();
	/// <summary>
	/// Holds one list of Lua registry references per event, indexed like s_eventNames. A slot stays
	/// null until AddHandler first uses that event, and RemoveAllHandlers sets it back to null.
	/// </summary>
	private List<int>[] m_callbackListList = new List<int>[s_eventNames.Length];

	private UIEventListener uiEventListener;
	private GUIKeyInputDeliver kd;

	static GUIObjEventHandler()
	{
		// For example, "onSubmit" maps to 0, "onClick" to 1 and "onPlayTweenFinish" to 24.
		for (int i = 0; i < s_eventNames.Length; ++i)
		{
			s_eventNameToIndexMap[s_eventNames[i]] = i;
		}
	}

    private UIEventListener Listener
    {
        get
        {
            // Unity's boolean test on a component is false when it is missing or destroyed, so a
            // destroyed listener is fetched again rather than reused.
            if (uiEventListener)
            {
                return uiEventListener;
            }
            else
            {
                return uiEventListener = UIEventListener.Get(this.gameObject);
            }
        }
    }

    private GUIKeyInputDeliver Deliver
    {
        get
        {
            if (kd != null)
            {
                return kd;
            }

            // Looks for an existing GUIKeyInputDeliver first and adds one only when none is found;
            // the result is cached in kd for later calls.
            kd = this.gameObject.GetComponent<GUIKeyInputDeliver>();

            if (kd == null)
            {
                kd = this.gameObject.AddComponent<GUIKeyInputDeliver>();
            }
            return kd;
        }
    }

	void Awake()
	{
	}

	void OnDestroy()
	{
		// Releases the registry references and unsubscribes the delegates, so UI events no longer
		// reach this handler's Lua callbacks once the object is gone.
		RemoveAllHandlers();
	}

	/// <summary>
	/// Subscribes every listed delegate to the given objects at once; a null argument means its
	/// group is skipped.
	/// </summary>
	void AttachEventHandlers(UIEventListener uiEventListener, GUIKeyInputDeliver kd)
	{
		if (uiEventListener != null)
		{
			uiEventListener.onClick += onClickHandler;
			uiEventListener.onDoubleClick += onDoubleClickHandler;
			uiEventListener.onHover += onHoverHandler;
			uiEventListener.onPress += onPressHandler;
			uiEventListener.onPressUp += onPressUpHandler;
			uiEventListener.onSelect += onSelectHandler;
			uiEventListener.onScroll += onScrollHandler;
			uiEventListener.onDragStart += onDragStartHandler;
			uiEventListener.onDrag += onDragHandler;
			uiEventListener.onDragOver += onDragOverHandler;
			uiEventListener.onDragOut += onDragOutHandler;
			uiEventListener.onDragEnd += onDragEndHandler;
			uiEventListener.onDrop += onDropHandler;
			uiEventListener.onKey += onKeyHandler;
			uiEventListener.onLongPress += onLongPressHandler;
		}

		if (kd != null)
		{
			kd.OnSubmitHandle += onInputSubmitHandler;
            kd.OnChangeHandle += onInputChangeHandler;
            kd.OnToggleHandle += onToggleChangeHandler;
            kd.OnToggleExHandle += onToggleExChangeHandler;
            kd.OnProgressBarHandle += onProgressBarScrollHandler;
            kd.OnPopupListHandle += onPopupListSelectHandler;
            kd.OnSpringPanelHandle += onSpringPanelFinishHandler;
            kd.OnTweenerHandle += onTweenerFinishHandler;
            kd.OnPlayTweenHandle += onPlayTweenFinishHandler;
		}
	}

	void DettachEventHandlers(string eventName)
	{
	}

	/// <summary>
	/// Subscribes the single C# delegate for eventName. It goes through Listener or Deliver, so a
	/// component is fetched or created only when an event needs it. Unknown names fall to default
	/// and do nothing. AddHandler calls this only when an event's list is created, so each delegate
	/// is added once for the life of that list.
	/// </summary>
	void AttachEventHandlers(string eventName)
	{
		switch (eventName)
		{
			case "onClick":
                Listener.onClick += onClickHandler;
				break;
            case "onSubmit":
                Listener.onSubmit += onSubmitHandler;
                break;
            case "onDoubleClick":
                Listener.onDoubleClick += onDoubleClickHandler;
                break;
            case "onHover":
                Listener.onHover += onHoverHandler;
                break;
            case "onPress":
                Listener.onPress += onPressHandler;
                break;
            case "onPressUp":
                Listener.onPressUp += onPressUpHandler;
                break;
            case "onSelect":
                Listener.onSelect += onSelectHandler;
                break;
            case "onScroll":
                Listener.onScroll += onScrollHandler;
                break;
            case "onDragStart":
                Listener.onDragStart += onDragStartHandler;
                break;
            case "onDrag":
                Listener.onDrag += onDragHandler;
                break;
            case "onDragOver":
                Listener.onDragOver += onDragOverHandler;
                break;
            case "onDragOut":
                Listener.onDragOut += onDragOutHandler;
                break;
            case "onDragEnd":
                Listener.onDragEnd += onDragEndHandler;
                break;
            case "onDrop":
                Listener.onDrop += onDropHandler;
                break;
            case "onKey":
                Listener.onKey += onKeyHandler;
                break;
            case "onTooltip":
                Listener.onTooltip += onTooltipHandler;
                break;
            case "onLongPress":
                Listener.onLongPress += onLongPressHandler;
                break;
            case "onInputSubmit":
                Deliver.OnSubmitHandle += onInputSubmitHandler;
                break;
            case "onInputChange":
                Deliver.OnChangeHandle += onInputChangeHandler;
                break;
            case "onToggleChange":
                // Both toggle kinds feed the single onToggleChange list.
                Deliver.OnToggleHandle += onToggleChangeHandler;
                Deliver.OnToggleExHandle += onToggleExChangeHandler;
                break;
            case "onProgressBarScroll":
                Deliver.OnProgressBarHandle += onProgressBarScrollHandler;
                break;
            case "onPopupListSelect":
                Deliver.OnPopupListHandle += onPopupListSelectHandler;
                break;
            case "onSpringPanelFinish":
                Deliver.OnSpringPanelHandle += onSpringPanelFinishHandler;
                break;
            case "onTweenerFinish":
                Deliver.OnTweenerHandle += onTweenerFinishHandler;
                break;
            case "onPlayTweenFinish":
                Deliver.OnPlayTweenHandle += onPlayTweenFinishHandler;
                break;
			default:
				break;
		}
	}

	/// <summary>
	/// Expects the Lua function on top of the stack. On the normal path luaL_ref pops it; for an
	/// unknown event name it is popped below. Either way the stack ends one shorter. Adding the
	/// same function twice stores two entries, so it runs twice per event.
	/// </summary>
	public void AddHandler(string eventName)
	{
		IntPtr L = wLua.L.L;

		// Checked before requireCallbackList, because that call creates the list and would hide
		// whether the delegate still needs subscribing.
		bool isNewList = getCallbackList(eventName) == null;
        List<int> callbackList = requireCallbackList(eventName);
		if (callbackList == null)
		{
			// luaL_ref is not reached on this path, so the function is popped here to keep the
			// stack balanced.
			LuaDLL.lua_pop(L, 1);
			Debug.LogWarning(string.Format("invalid event type: {0}", eventName));

			return;
		}

		// Subscribe only when the list is created: a list emptied by compaction is still subscribed.
		if (isNewList)
		{
			AttachEventHandlers(eventName);
		}

		// Moves the function into the registry and returns its key. These keys are what the list
		// holds and what RemoveHandler and RemoveAllHandlers later release.
		int callbackRef = LuaDLL.luaL_ref(L, LuaIndexes.LUA_REGISTRYINDEX);
		// luaL_ref returns LUA_REFNIL for a nil value, and that is not kept.
		if (callbackRef != LUAREF.LUA_REFNIL)
		{
			callbackList.Add(callbackRef);
		}
	}

	/// <summary>
	/// Returns false for an unknown name and for an event that was never added.
	/// </summary>
	public bool HasEvent(string eventName)
	{
		List<int> callbackList = getCallbackList(eventName);
		// Entries cleared by RemoveHandler stay until the next dispatch and do not count.
		if (callbackList != null && callbackList.Exists(delegate(int v) { return v != LUAREF.LUA_NOREF; }))
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Expects the function to remove on top of the stack and compares it by raw identity with each
	/// stored reference. A match has its registry ref released and is marked LUA_NOREF, and the
	/// list is compacted on the next dispatch. The function argument is popped whether or not a
	/// match is found.
	/// </summary>
	public bool RemoveHandler(string eventName)
	{
		IntPtr L = wLua.L.L;
		// topStack counts the function argument, so the settop to topStack - 1 below removes that
		// argument along with any compared value still pushed.
		int topStack = LuaDLL.lua_gettop(L);

        List<int> callbackList = getCallbackList(eventName);
		bool found = false;

		if (callbackList != null)
		{
			for (int i = 0; i < callbackList.Count; ++i)
			{
				// Pushes the stored function, which puts it at -1 and the argument at -2 for the
				// raw comparison.
				LuaDLL.lua_rawgeti(L, LuaIndexes.LUA_REGISTRYINDEX, callbackList[i]);

				if (LuaDLL.lua_rawequal(L, -1, -2) != 0)
				{
					LuaDLL.lua_unref(L, callbackList[i]);
					callbackList[i] = LUAREF.LUA_NOREF;
					found = true;
					// Stops at the first match, so a function added twice needs two calls to drop
					// both entries. The pushed copy is left for settop to clear.
					break;
				}

				LuaDLL.lua_pop(L, 1);
			}
		}

		LuaDLL.lua_settop(L, topStack - 1);

		return found;
	}

	public void RemoveAllHandlers()
	{
		// Registry references are released only while a Lua state exists; the delegate
		// unsubscription below runs either way.
		if (wLua.L != null)
		{
			RemoveAllHandlers(wLua.L.L);
		}

        // Only the cached components are unsubscribed. In C#, removing a delegate that was never
        // added has no effect, so events that were never attached cause no trouble here.
        if(uiEventListener)
        {
            uiEventListener.onClick -= onClickHandler;
            uiEventListener.onSubmit -= onSubmitHandler;
            uiEventListener.onDoubleClick -= onDoubleClickHandler;
            uiEventListener.onHover -= onHoverHandler;
            uiEventListener.onPress -= onPressHandler;
            uiEventListener.onPressUp -= onPressUpHandler;
            uiEventListener.onSelect -= onSelectHandler;
            uiEventListener.onScroll -= onScrollHandler;
            uiEventListener.onDragStart -= onDragStartHandler;
            uiEventListener.onDrag -= onDragHandler;
            uiEventListener.onDragOver -= onDragOverHandler;
            uiEventListener.onDragOut -= onDragOutHandler;
            uiEventListener.onDragEnd -= onDragEndHandler;
            uiEventListener.onDrop -= onDropHandler;
            uiEventListener.onKey -= onKeyHandler;
            uiEventListener.onTooltip -= onTooltipHandler;
            uiEventListener.onLongPress -= onLongPressHandler;
        }

        if(kd)
        {
            kd.OnSubmitHandle -= onInputSubmitHandler;
            kd.OnChangeHandle -= onInputChangeHandler;
            kd.OnToggleHandle -= onToggleChangeHandler;
            kd.OnToggleExHandle -= onToggleExChangeHandler;
            kd.OnProgressBarHandle -= onProgressBarScrollHandler;
            kd.OnPopupListHandle -= onPopupListSelectHandler;
            kd.OnSpringPanelHandle -= onSpringPanelFinishHandler;
            kd.OnTweenerHandle -= onTweenerFinishHandler;
            kd.OnPlayTweenHandle -= onPlayTweenFinishHandler;
        }
	}

	/// <summary>
	/// Releases every live registry reference and sets each list to null. Because of this, the next
	/// AddHandler for any event sees a new list and subscribes its delegate again, which pairs with
	/// the unsubscription in the public overload.
	/// </summary>
	void RemoveAllHandlers(IntPtr L)
	{
		for (int i = 0; i < m_callbackListList.Length; ++i)
		{
			List<int> callbackList = m_callbackListList[i];
			if (callbackList != null)
			{
				for (int j = 0; j < callbackList.Count; ++j)
				{
					int callbackRef = callbackList[j];

					if (callbackRef != LUAREF.LUA_NOREF)
					{
						LuaDLL.lua_unref(L, callbackRef);
					}
				}

				m_callbackListList[i] = null;
			}
		}
	}

	/// <summary>
	/// Returns null both for an unknown name and for an event with no list yet.
	/// </summary>
	List<int> getCallbackList(string eventName)
	{
		int eventIndex;
		if (s_eventNameToIndexMap.TryGetValue(eventName, out eventIndex))
		{
			return m_callbackListList[eventIndex];
		}

		return null;
	}

	/// <summary>
	/// Creates the list on first use of a known name, and returns null only for an unknown name.
	/// </summary>
	List<int> requireCallbackList(string eventName)
	{
		int eventIndex;
		if (s_eventNameToIndexMap.TryGetValue(eventName, out eventIndex))
		{
			List<int> callbackList = m_callbackListList[eventIndex];
			if (callbackList == null)
			{
				callbackList = new List<int>();
				m_callbackListList[eventIndex] = callbackList;
			}

			return callbackList;
		}

		return null;
	}

    /// <summary>
    /// Counts cleared entries too, so a list holding only LUA_NOREF still triggers a dispatch, and
    /// that dispatch then compacts it. Handlers call this before pushing anything, so a false
    /// result leaves the stack untouched.
    /// </summary>
    bool NeedProcess(string eventName)
    {
        List<int> callbackList = getCallbackList(eventName);
        return (callbackList != null && callbackList.Count > 0);
    }

	/// <summary>
	/// Pops nothing when the list is missing. Handlers reach this only after NeedProcess has found
	/// a list, so their pushed arguments do get popped.
	/// </summary>
	void CallCallbackList(string eventName, int paramCount)
	{
        List<int> callbackList = getCallbackList(eventName);
		if (callbackList != null)
		{
            CallCallbackList(callbackList, paramCount);
		}
	}

	/// <summary>
	/// Entries cleared during the loop are skipped. Compaction waits until after the loop so the
	/// indices stay valid while callbacks run; then the paramCount arguments are popped.
	/// </summary>
	void CallCallbackList(List<int> callbackList, int paramCount)
	{
		IntPtr L = wLua.L.L;

		bool containNullRef = false;
		// Count is read on every pass. If a callback calls AddHandler for this same event, the
		// appended function is also called in this dispatch.
		for (int i = 0; i < callbackList.Count; ++i)
		{
			int callbackRef = callbackList[i];
			if (callbackRef != LUAREF.LUA_NOREF)
			{
				CallCallbackList(callbackRef, paramCount);
			}
			else
			{
				containNullRef = true;
			}
		}

		// remove invalid callback
		if (containNullRef)
		{
			callbackList.RemoveAll(delegate(int v) { return v == LUAREF.LUA_NOREF; });
		}

		// The event's arguments go once every callback has had them.
		LuaDLL.lua_pop(L, paramCount);
	}

	/// <summary>
	/// Calls one stored function with copies of the paramCount arguments on top of the stack. The
	/// originals stay in place for the next callback in the list.
	/// </summary>
	void CallCallbackList(int callbackRef, int paramCount)
	{
		IntPtr L = wLua.L.L;

		int topStack = LuaDLL.lua_gettop(L);

		// Makes room for the function, its copy and the copied arguments.
		LuaDLL.lua_checkstack(L, paramCount + 2);

		LuaDLL.lua_rawgeti(L, LuaIndexes.LUA_REGISTRYINDEX, callbackRef);	// retrieve self
		LuaDLL.lua_pushvalue(L, -1);											// self
		// Argument i is copied from index topStack - paramCount + i + 1. For example, with
		// topStack 5 and paramCount 2, the copies come from indices 4 and 5, which keeps the
		// original order.
		for (int i = 0; i < paramCount; ++i)
		{
			// param
			LuaDLL.lua_pushvalue(L, topStack - paramCount + i + 1);
		}

		// the callback return nothing
		if (!wLua.L.PCallWithFunctionInfo(paramCount, 0))
		{
			// On failure the error message is on top; it is read and logged. A failing callback
			// does not stop the rest of the list from running.
			string str = LuaDLL.lua_tostring(L, -1);
			LuaDLL.lua_pop(L, 1);

			Debug.LogError("GUIObjEventHandler failed to call callback: " + str);
		}

		// Restores the stack to its height on entry, which drops the leftover function copy and
		// anything the call left behind.
		LuaDLL.lua_settop(L, topStack);
	}

    // GUI Event Callback

    void onSubmitHandler(GameObject go)
    {
        // Each handler pushes its arguments and passes their count to CallCallbackList. The count
        // must match the number of pushes so that the final pop leaves the stack as it was.
        string name = "onSubmit";
        if(NeedProcess(name))
        {
            IntPtr L = wLua.L.L;
            LuaStatic.addGameObject2Lua(L, go, "GameObject");
            CallCallbackList(name, 1);
        }
    }

	void onClickHandler(GameObject go)
	{
        string name = "onClick";
        if(NeedProcess(name))
        {
            IntPtr L = wLua.L.L;
            LuaStatic.addGameObject2Lua(L, go, "GameObject");
            CallCallbackList(name, 1);
        }
	}
    
    void onDoubleClickHandler(GameObject go)
    {
        string name = "onDoubleClick";
        if(NeedProcess(name))
        {
            IntPtr L = wLua.L.L;
            LuaStatic.addGameObject2Lua(L, go, "GameObject");
            CallCallbackList(name, 1);
        }
    }

	void onHoverHandler(GameObject go, bool state)
	{
        string name = "onHover";
        if(NeedProcess(name))
        {
            IntPtr L = wLua.L.L;
            LuaStatic.addGameObject2Lua(L, go, "GameObject");
            LuaDLL.lua_pushboolean(L, state);
            CallCallbackList(name, 2);
        }
	}
    
    void onPressHandler(GameObject go, bool state)
    {
        string name = "onPress";
        if(NeedProcess(name))
        {
            IntPtr L = wLua.L.L;
            LuaStatic.addGameObject2Lua(L, go, "GameObject");
            LuaDLL.lua_pushboolean(L, state);
            CallCallbackList(name, 2);
        }
    }
    
    void onPressUpHandler(GameObject go)
    {
        string name = "onPressUp";
        if(NeedProcess(name))
        {
            IntPtr L = wLua.L.L;
            LuaStatic.addGameObject2Lua(L, go, "GameObject");
            CallCallbackList(name, 1);
        }
    }

    void onSelectHandler(GameObject go, bool state)
    {
        string name = "onSelect";
        if(NeedProcess(name))
        {
            IntPtr L = wLua.L.L;
            LuaStatic.addGameObject2Lua(L, go, "GameObject");
            LuaDLL.lua_pushboolean(L, state);
            CallCallbackList(name, 2);
        }
    }

    void onScrollHandler(GameObject go, float delta)
    {
        string name = "onScroll";
        if(NeedProcess(name))
        {
            IntPtr L = wLua.L.L;
            LuaStatic.addGameObject2Lua(L, go, "GameObject");
            LuaDLL.lua_pushnumber(L, delta);
            CallCallbackList(name, 2);
        }
    }

    void onDragStartHandler(GameObject go)
    {
        string name = "onDragStart";
        if(NeedProcess(name))
        {
            IntPtr L = wLua.L.L;
            LuaStatic.addGameObject2Lua(L, go, "GameObject");
            CallCallbackList(name, 1);
        }
    }

    void onDragHandler(GameObject go, Vector2 delta)
    {
        string name = "onDrag";
        if(NeedProcess(name))
        {
            IntPtr L = wLua.L.L;
            LuaStatic.addGameObject2Lua(L, go, "GameObject");
            // The drag delta goes to Lua as two numbers, x then y, which is why the count is 3.
            LuaDLL.lua_pushnumber(L, delta.x);
            LuaDLL.lua_pushnumber(L, delta.y);
            CallCallbackList(name, 3);
        }
    }

    void onDragOverHandler(GameObject go, GameObject obj)
    {
        string name = "onDragOver";
        if(NeedProcess(name))
        {
            IntPtr L = wLua.L.L;
            LuaStatic.addGameObject2Lua(L, go, "GameObject");
            LuaStatic.addGameObject2Lua(L, obj, "GameObject");
            CallCallbackList(name, 2);
        }
    }

    void onDragOutHandler(GameObject go, GameObject obj)
    {
        string name = "onDragOut";
        if(NeedProcess(name))
        {
            IntPtr L = wLua.L.L;
            LuaStatic.addGameObject2Lua(L, go, "GameObject");
            LuaStatic.addGameObject2Lua(L, obj, "GameObject");
            CallCallbackList(name, 2);
        }
    }

    void onDragEndHandler(GameObject go)
    {
        string name = "onDragEnd";
        if(NeedProcess(name))
        {
            IntPtr L = wLua.L.L;
            LuaStatic.addGameObject2Lua(L, go, "GameObject");
            CallCallbackList(name, 1);
        }
    }

    void onDropHandler(GameObject go, GameObject obj)
    {
        string name = "onDrop";
        if(NeedProcess(name))
        {
            IntPtr L = wLua.L.L;
            LuaStatic.addGameObject2Lua(L, go, "GameObject");
            LuaStatic.addGameObject2Lua(L, obj, "GameObject");
            CallCallbackList(name, 2);
        }
    }

    void onKeyHandler(GameObject go, KeyCode key)
    {
        string name = "onKey";
        if(NeedProcess(name))
        {
            IntPtr L = wLua.L.L;
            LuaStatic.addGameObject2Lua(L, go, "GameObject");
            // The KeyCode is passed as its integer value.
            LuaDLL.lua_pushinteger(L, (int)key);
            CallCallbackList(name, 2);
        }
    }

    void onTooltipHandler(GameObject go, bool state)
    {
        string name = "onTooltip";
        if(NeedProcess(name))
        {
            IntPtr L = wLua.L.L;
            LuaStatic.addGameObject2Lua(L, go, "GameObject");
            LuaDLL.lua_pushboolean(L, state);
            CallCallbackList(name, 2);
        }
    }

    void onLongPressHandler(GameObject go, bool state)
    {
        string name = "onLongPress";
        if(NeedProcess(name))
        {
            IntPtr L = wLua.L.L;
            LuaStatic.addGameObject2Lua(L, go, "GameObject");
            LuaDLL.lua_pushboolean(L, state);
            CallCallbackList(name, 2);
        }
    }

    void onInputSubmitHandler(UIInput textControl)
    {
        string name = "onInputSubmit";
        if(NeedProcess(name))
        {
            IntPtr L = wLua.L.L;
            LuaStatic.addGameObject2Lua(L, textControl.gameObject, "GameObject");
            LuaStatic.addGameObject2Lua(L, textControl, "UIInput");
            CallCallbackList(name, 2);
        }
    }

    void onInputChangeHandler(UIInput textControl)
    {
        string name = "onInputChange";
        if(NeedProcess(name))
        {
            IntPtr L = wLua.L.L;
            LuaStatic.addGameObject2Lua(L, textControl.gameObject, "GameObject");
            LuaStatic.addGameObject2Lua(L, textControl, "UIInput");
            // The input's current text is passed as the third argument.
            LuaDLL.lua_pushstring(L, textControl.value);
            CallCallbackList(name, 3);
        }
    }

    void onToggleChangeHandler(UIToggle toggle)
    {
        string name = "onToggleChange";
        if(NeedProcess(name))
        {
            IntPtr L = wLua.L.L;
            LuaStatic.addGameObject2Lua(L, toggle.gameObject, "GameObject");
            LuaStatic.addGameObject2Lua(L, toggle, "UIToggle");
            LuaDLL.lua_pushboolean(L, toggle.value);
            CallCallbackList(name, 3);
        }
    }

    void onToggleExChangeHandler(UIToggleEx toggle)
    {
        // Uses the onToggleChange list, the same one onToggleChangeHandler uses. Lua sees both
        // toggle kinds through one event, and they differ in the type given for the second
        // argument.
        string name = "onToggleChange";
        if(NeedProcess(name))
        {
            IntPtr L = wLua.L.L;
            LuaStatic.addGameObject2Lua(L, toggle.gameObject, "GameObject");
            LuaStatic.addGameObject2Lua(L, toggle, "UIToggleEx");
            LuaDLL.lua_pushboolean(L, toggle.value);
            CallCallbackList(name, 3);
        }
    }

    void onProgressBarScrollHandler(UIProgressBar progressBar)
    {
        string name = "onProgressBarScroll";
        if(NeedProcess(name))
        {
            IntPtr L = wLua.L.L;
            LuaStatic.addGameObject2Lua(L, progressBar.gameObject, "GameObject");
            LuaStatic.addGameObject2Lua(L, progressBar, "UIProgressBar");
            LuaDLL.lua_pushnumber(L, progressBar.value);
            CallCallbackList(name, 3);
        }
    }

    void onPopupListSelectHandler(UIPopupList list)
    {
        string name = "onPopupListSelect";
        if(NeedProcess(name))
        {
            IntPtr L = wLua.L.L;
            LuaStatic.addGameObject2Lua(L, list.gameObject, "GameObject");
            LuaStatic.addGameObject2Lua(L, list, "UIPopupList");
            // selectIndex goes to Lua as a number.
            LuaDLL.lua_pushnumber(L, list.selectIndex);
            CallCallbackList(name, 3);
        }
    }

    void onSpringPanelFinishHandler(SpringPanel spring, int type, Vector3 pos)
    {
        string name = "onSpringPanelFinish";
        if(NeedProcess(name))
        {
            IntPtr L = wLua.L.L;
            LuaStatic.addGameObject2Lua(L, spring.gameObject, "GameObject");
            LuaStatic.addGameObject2Lua(L, spring, "SpringPanel");
            LuaDLL.lua_pushnumber(L, type);
            LuaStatic.WriteVector3ToLua(L, pos);
            // The count of 4 takes whatever WriteVector3ToLua pushes as a single stack value.
            CallCallbackList(name, 4);
        }
    }

    void onTweenerFinishHandler(UITweener tweener)
    {
        string name = "onTweenerFinish";
        if(NeedProcess(name))
        {
            IntPtr L = wLua.L.L;
            LuaStatic.addGameObject2Lua(L, tweener.gameObject, "GameObject");
            LuaStatic.addGameObject2Lua(L, tweener, "UITweener");
            LuaDLL.lua_pushstring(L, tweener.identity);

            CallCallbackList(name, 3);
        }
    }

    void onPlayTweenFinishHandler(UIPlayTween playTween)
    {
        string name = "onPlayTweenFinish";
        if(NeedProcess(name))
        {
            IntPtr L = wLua.L.L;
            LuaStatic.addGameObject2Lua(L, playTween.gameObject, "GameObject");
            LuaStatic.addGameObject2Lua(L, playTween, "UIPlayTween");

            // Only the two objects are pushed, so the count is 2.
            CallCallbackList(name, 2);
        }
    }
}
