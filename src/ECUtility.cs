using System;
using UnityEngine;

public static class ECUtility
{
    /// <summary>
    /// Height of the top of the first collider straight below pos, or defaultHeight when there is
    /// none.
    /// </summary>
    public static float GetSupportPlaneHeight(Vector3 pos, float defaultHeight = 0f)
    {
        RaycastHit hit;
        // Every layer but "Ignore Raycast" (2).
        if (Physics.Raycast(pos, Vector3.down, out hit, float.PositiveInfinity, Physics.DefaultRaycastLayers))
        {
            return hit.point.y;
        }
        return defaultHeight;
    }

    /// <summary>
    /// Heading of the flat direction (x, z), clockwise from +z seen from above, as 0..65535 for
    /// a full turn; +x gives 16384.
    /// </summary>
    public static uint CompressDirH2(float x, float z)
    {
        double a = Math.Atan2(x, z);
        if (a < 0)
        {
            a += 2 * Math.PI;
        }
        return (uint)(a / (2 * Math.PI) * 65536.0 + 0.5) & 0xFFFF;
    }

    /// <summary>
    /// Fixed point with 8 fraction bits: 2.5 gives 640.
    /// </summary>
    public static int FLOATTOFIX8(float v)
    {
        return (int)(v * 256f);
    }
}
