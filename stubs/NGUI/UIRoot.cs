// Stand-in for the NGUI widget library: UIRoot, which scales the UI so one unit is one virtual pixel.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
    public enum Scaling
    {
        PixelPerfect,
        FixedSize,
        FixedSizeOnMobiles,
    }

    public Scaling scalingStyle = Scaling.PixelPerfect;
    public int manualHeight = 720;

    // This stand-in runs as a desktop build, so only FixedSize uses manualHeight.
    public int activeHeight
    {
        get { return scalingStyle == Scaling.FixedSize ? manualHeight : Screen.height; }
    }

    // With a UI camera of orthographic size 1, a scale of 2 / height makes the screen activeHeight units tall.
    void Update()
    {
        if (activeHeight > 0)
        {
            float size = 2f / activeHeight;
            transform.localScale = new Vector3(size, size, size);
        }
    }
}
