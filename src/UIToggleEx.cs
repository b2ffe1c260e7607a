using UnityEngine;

/// <summary>
/// A UIToggle that GUIKeyInputDeliver reports through its own event, OnToggleExHandle.
/// </summary>
public class UIToggleEx : UIToggle
{
}
