using UnityEngine;
using System;

/// <summary>
/// Hooks the NGUI widgets on its own object and raises one C# event per widget callback, passing
/// the widget that fired (NGUI's static current).
/// </summary>
public class GUIKeyInputDeliver : MonoBehaviour
{
    public event Action<UIInput> OnSubmitHandle;
    public event Action<UIInput> OnChangeHandle;
    public event Action<UIToggle> OnToggleHandle;
    public event Action<UIToggleEx> OnToggleExHandle;
    public event Action<UIProgressBar> OnProgressBarHandle;
    public event Action<UIPopupList> OnPopupListHandle;
    public event Action<SpringPanel, int, Vector3> OnSpringPanelHandle;
    public event Action<UITweener> OnTweenerHandle;
    public event Action<UIPlayTween> OnPlayTweenHandle;

    private SpringPanel m_spring;

    void Awake()
    {
        Hook();
    }

    // Widgets that NGUI adds later (SpringPanel.Begin, UITweener.Begin) are hooked on the next
    // frame; EventDelegate.Add keeps a callback only once.
    void Update()
    {
        Hook();
    }

    void Hook()
    {
        UIInput input = GetComponent<UIInput>();
        if (input != null)
        {
            EventDelegate.Add(input.onSubmit, OnInputSubmit);
            EventDelegate.Add(input.onChange, OnInputChange);
        }

        // A UIToggleEx is found here too and is told apart when it fires.
        UIToggle toggle = GetComponent<UIToggle>();
        if (toggle != null)
        {
            EventDelegate.Add(toggle.onChange, OnToggleChange);
        }

        UIProgressBar progressBar = GetComponent<UIProgressBar>();
        if (progressBar != null)
        {
            EventDelegate.Add(progressBar.onChange, OnProgressBarChange);
        }

        UIPopupList popupList = GetComponent<UIPopupList>();
        if (popupList != null)
        {
            EventDelegate.Add(popupList.onChange, OnPopupListChange);
        }

        SpringPanel spring = GetComponent<SpringPanel>();
        if (spring != null && spring != m_spring)
        {
            spring.onFinished += OnSpringPanelFinished;
            m_spring = spring;
        }

        UITweener tweener = GetComponent<UITweener>();
        if (tweener != null)
        {
            EventDelegate.Add(tweener.onFinished, OnTweenerFinished);
        }

        UIPlayTween playTween = GetComponent<UIPlayTween>();
        if (playTween != null)
        {
            EventDelegate.Add(playTween.onFinished, OnPlayTweenFinished);
        }
    }

    void OnInputSubmit()
    {
        if (OnSubmitHandle != null)
        {
            OnSubmitHandle(UIInput.current);
        }
    }

    void OnInputChange()
    {
        if (OnChangeHandle != null)
        {
            OnChangeHandle(UIInput.current);
        }
    }

    // Exactly one of the two events is raised, since GUIObjEventHandler feeds both into one list.
    void OnToggleChange()
    {
        UIToggleEx toggleEx = UIToggle.current as UIToggleEx;
        if (toggleEx != null)
        {
            if (OnToggleExHandle != null)
            {
                OnToggleExHandle(toggleEx);
            }
        }
        else if (OnToggleHandle != null)
        {
            OnToggleHandle(UIToggle.current);
        }
    }

    void OnProgressBarChange()
    {
        if (OnProgressBarHandle != null)
        {
            OnProgressBarHandle(UIProgressBar.current);
        }
    }

    void OnPopupListChange()
    {
        if (OnPopupListHandle != null)
        {
            OnPopupListHandle(UIPopupList.current);
        }
    }

    void OnSpringPanelFinished()
    {
        if (OnSpringPanelHandle != null)
        {
            OnSpringPanelHandle(SpringPanel.current, 0, SpringPanel.current.target);
        }
    }

    void OnTweenerFinished()
    {
        if (OnTweenerHandle != null)
        {
            OnTweenerHandle(UITweener.current);
        }
    }

    void OnPlayTweenFinished()
    {
        if (OnPlayTweenHandle != null)
        {
            OnPlayTweenHandle(UIPlayTween.current);
        }
    }
}
