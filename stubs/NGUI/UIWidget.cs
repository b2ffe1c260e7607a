// Stand-in for the NGUI widget library: UIWidget (the drawn element, here only its colour) and UIWidgetContainer.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    Color mColor = Color.white;

    public Color color
    {
        get { return mColor; }
        set { mColor = value; }
    }
}

public class UIWidgetContainer : MonoBehaviour
{
}
