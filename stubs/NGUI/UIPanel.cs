// Stand-in for the NGUI widget library: UIPanel, a widget group with an optional clip region in its local space.
using UnityEngine;

public class UIDrawCall : MonoBehaviour
{
    public enum Clipping
    {
        None = 0,
        TextureMask = 1,
        SoftClip = 3,
        ConstrainButDontClip = 4,
    }
}

public class UIPanel : MonoBehaviour
{
    public delegate void OnClippingMoved(UIPanel panel);

    // Called whenever baseClipRegion or clipOffset changes (a SpringPanel moving the panel changes clipOffset).
    public OnClippingMoved onClipMove;
    public UIDrawCall.Clipping clipping = UIDrawCall.Clipping.None;

    Vector4 mClipRange = new Vector4(0f, 0f, 300f, 200f);
    Vector2 mClipOffset = Vector2.zero;

    // Centre (x, y) and size (z, w) of the clip region in local space, before clipOffset.
    public Vector4 baseClipRegion
    {
        get
        {
            return mClipRange;
        }
        set
        {
            if (mClipRange.x != value.x || mClipRange.y != value.y || mClipRange.z != value.z || mClipRange.w != value.w)
            {
                mClipRange = value;
                if (onClipMove != null)
                {
                    onClipMove(this);
                }
            }
        }
    }

    public Vector2 clipOffset
    {
        get
        {
            return mClipOffset;
        }
        set
        {
            if (mClipOffset.x != value.x || mClipOffset.y != value.y)
            {
                mClipOffset = value;
                if (onClipMove != null)
                {
                    onClipMove(this);
                }
            }
        }
    }

    // The clip region in use: baseClipRegion moved by clipOffset, or the screen around the origin without clipping.
    public Vector4 finalClipRegion
    {
        get
        {
            if (clipping != UIDrawCall.Clipping.None)
            {
                return new Vector4(mClipRange.x + mClipOffset.x, mClipRange.y + mClipOffset.y, mClipRange.z, mClipRange.w);
            }
            return new Vector4(0f, 0f, Screen.width, Screen.height);
        }
    }

    // True when the world point lies inside the clip region (edges included); always true without clipping.
    public bool IsVisible(Vector3 worldPos)
    {
        if (clipping == UIDrawCall.Clipping.None || clipping == UIDrawCall.Clipping.ConstrainButDontClip)
        {
            return true;
        }
        Vector3 pos = transform.InverseTransformPoint(worldPos);
        Vector4 cr = finalClipRegion;
        return Mathf.Abs(pos.x - cr.x) <= cr.z * 0.5f && Mathf.Abs(pos.y - cr.y) <= cr.w * 0.5f;
    }
}
