// Stand-in for the NGUI widget library: UIWrapContent, which lines up its children every itemSize along the
// scroll axis and wraps the ones that leave the panel's view to the other end.
using System.Collections.Generic;
using UnityEngine;

public class UIWrapContent : MonoBehaviour
{
    public int itemSize = 100;
    // Deactivates children more than one item outside the clip region.
    public bool cullContent = true;

    UIPanel mPanel;
    bool mHorizontal;
    List<Transform> mChildren = new List<Transform>();

    protected virtual void Start()
    {
        SortBasedOnScrollMovement();
        WrapContent();
        if (mPanel != null)
        {
            mPanel.onClipMove += OnMove;
        }
    }

    protected virtual void OnMove(UIPanel panel)
    {
        WrapContent();
    }

    // Orders the children left to right (horizontal) or top to bottom (vertical), then lines them up.
    public void SortBasedOnScrollMovement()
    {
        if (!CachePanel())
        {
            return;
        }
        if (mHorizontal)
        {
            mChildren.Sort((a, b) => a.localPosition.x.CompareTo(b.localPosition.x));
        }
        else
        {
            mChildren.Sort((a, b) => b.localPosition.y.CompareTo(a.localPosition.y));
        }
        ResetChildPositions();
    }

    public void SortAlphabetically()
    {
        if (!CachePanel())
        {
            return;
        }
        mChildren.Sort((a, b) => string.Compare(a.name, b.name));
        ResetChildPositions();
    }

    // A child further than half the span (itemSize * count) from the view centre moves by the whole span.
    public void WrapContent()
    {
        if (mPanel == null)
        {
            return;
        }
        Vector4 cr = mPanel.finalClipRegion;
        Transform pt = mPanel.transform;
        Vector3 min = transform.InverseTransformPoint(pt.TransformPoint(new Vector3(cr.x - cr.z * 0.5f, cr.y - cr.w * 0.5f, 0f)));
        Vector3 max = transform.InverseTransformPoint(pt.TransformPoint(new Vector3(cr.x + cr.z * 0.5f, cr.y + cr.w * 0.5f, 0f)));
        float lo = mHorizontal ? Mathf.Min(min.x, max.x) : Mathf.Min(min.y, max.y);
        float hi = mHorizontal ? Mathf.Max(min.x, max.x) : Mathf.Max(min.y, max.y);
        float center = (lo + hi) * 0.5f;
        float extents = itemSize * mChildren.Count * 0.5f;

        foreach (Transform t in mChildren)
        {
            Vector3 pos = t.localPosition;
            float p = mHorizontal ? pos.x : pos.y;
            if (p - center < -extents)
            {
                p += extents * 2f;
            }
            else if (p - center > extents)
            {
                p -= extents * 2f;
            }
            if (mHorizontal)
            {
                pos.x = p;
            }
            else
            {
                pos.y = p;
            }
            t.localPosition = pos;
            if (cullContent)
            {
                t.gameObject.SetActive(p > lo - itemSize && p < hi + itemSize);
            }
        }
    }

    // Finds the panel on this object or above and gathers the children. The scroll axis is the longer side of
    // the panel's clip region.
    bool CachePanel()
    {
        mPanel = null;
        for (Transform t = transform; t != null && mPanel == null; t = t.parent)
        {
            mPanel = t.GetComponent<UIPanel>();
        }
        if (mPanel == null)
        {
            return false;
        }
        Vector4 cr = mPanel.finalClipRegion;
        mHorizontal = cr.z > cr.w;

        mChildren.Clear();
        for (int i = 0; i < transform.childCount; ++i)
        {
            mChildren.Add(transform.GetChild(i));
        }
        return true;
    }

    void ResetChildPositions()
    {
        for (int i = 0; i < mChildren.Count; ++i)
        {
            mChildren[i].localPosition = mHorizontal ? new Vector3(i * itemSize, 0f, 0f) : new Vector3(0f, -i * itemSize, 0f);
        }
    }
}
