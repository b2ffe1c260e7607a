/*
 * Pools released behaviours in one last-in, first-out list per BehaviorType, indexed by the enum's
 * integer value. The Create methods call GetBehavior and build a new object when it returns null.
 * CacheBehavior resets ECObj and IsValid, then keeps the object only while its list is below that
 * type's MaxCacheNum limit.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ECBehaviorCache
{
    private ECBehaviorCache()
    {
        if (MaxCacheNum.Length != 11)
        {
            throw new Exception("MaxCacheNum");
        }
        for (int i = 0; i < 11; ++i )
        {
            m_cache[i] = new LinkedList<ECBehavior>();
        }
    }

    /// <summary>
    /// Limits by type index; a zero limit means objects of that type are never kept.
    /// </summary>
    private static int[] MaxCacheNum = { 100, 2, 2, 0, 0, 0,0,0,0,0,0 };

    /// <summary>
    /// Must stay below MaxCacheNum, because static initializers run in text order and the
    /// constructor reads MaxCacheNum.
    /// </summary>
    public static ECBehaviorCache Instance = new ECBehaviorCache();

    LinkedList<ECBehavior>[] m_cache = new LinkedList<ECBehavior>[11];

    public ECBehavior GetBehavior( BehaviorType tp )
    {
        LinkedList<ECBehavior> bhs = m_cache[(int)tp];
        if ( bhs.Count > 0 )
        {
            ECBehavior obj = bhs.Last.Value;
            bhs.RemoveLast();
            return obj;
        }
        else
        {
            return null;

        }
    }

    public void CacheBehavior( ECBehavior beh )
    {
        beh.ECObj = null;
        beh.IsValid = true;
        LinkedList<ECBehavior> bhs = m_cache[(int)beh.Type];
        if (bhs.Count < MaxCacheNum[(int)beh.Type])
        {
            bhs.AddLast(beh);
        }
    }

    public void Clear()
    {
        for ( int i = 0; i < 11; i++ )
        {
            m_cache[i].Clear();
        }
    }

}
