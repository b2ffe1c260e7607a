// Stand-in for the game engine's physics queries (UnityEngine): box colliders, ray casts against them, layer names and masks.
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    // Treated as axis-aligned: centre = transform.TransformPoint(center), extents = size * lossyScale.
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }

        public Vector3 size { get; set; } = Vector3.one;
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }

        public float distance { get; internal set; }

        public Collider collider { get; internal set; }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit hit;
            return Raycast(origin, direction, out hit, maxDistance, layerMask);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
        }

        // Nearest enabled BoxCollider of an active object whose layer is in layerMask; a box that
        // contains the origin is not hit, as in the engine.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default(RaycastHit);
            Vector3 dir = direction.normalized;
            if (dir == Vector3.zero)
            {
                return false;
            }
            float best = maxDistance;
            BoxCollider bestBox = null;
            foreach (GameObject go in GameObject.s_All)
            {
                if (((1 << go.layer) & layerMask) == 0 || !go.activeInHierarchy)
                {
                    continue;
                }
                // Only BoxCollider components count here, so an object with a sphere, capsule or
                // mesh collider is never hit, whereas Unity's Raycast tests every enabled
                // collider.
                foreach (Component c in go.m_Components)
                {
                    BoxCollider box = c as BoxCollider;
                    if ((object)box == null || !box.enabled)
                    {
                        continue;
                    }
                    Vector3 centre = go.transform.TransformPoint(box.center);
                    Vector3 s = Vector3.Scale(box.size, go.transform.lossyScale);
                    Vector3 half = new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)) * 0.5f;
                    float t;
                    if (Intersect(origin, dir, centre - half, centre + half, out t) && t <= best)
                    {
                        best = t;
                        bestBox = box;
                    }
                }
            }
            if ((object)bestBox == null)
            {
                return false;
            }
            hitInfo.point = origin + dir * best;
            hitInfo.distance = best;
            hitInfo.collider = bestBox;
            return true;
        }

        // Slab test; t is the entry distance, which must not be behind the origin.
        private static bool Intersect(Vector3 o, Vector3 d, Vector3 min, Vector3 max, out float t)
        {
            float tmin = float.NegativeInfinity;
            float tmax = float.PositiveInfinity;
            t = 0f;
            for (int i = 0; i < 3; i++)
            {
                float oi = i == 0 ? o.x : i == 1 ? o.y : o.z;
                float di = i == 0 ? d.x : i == 1 ? d.y : d.z;
                float lo = i == 0 ? min.x : i == 1 ? min.y : min.z;
                float hi = i == 0 ? max.x : i == 1 ? max.y : max.z;
                if (Math.Abs(di) < 1E-9f)
                {
                    if (oi < lo || oi > hi)
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (lo - oi) / di;
                float t2 = (hi - oi) / di;
                tmin = Math.Max(tmin, Math.Min(t1, t2));
                tmax = Math.Min(tmax, Math.Max(t1, t2));
            }
            if (tmin > tmax || tmin < 0f)
            {
                return false;
            }
            t = tmin;
            return true;
        }
    }

    public struct LayerMask
    {
        // The engine's built-in layers plus the project's user layer 8.
        private static readonly string[] s_Names = new string[32];

        static LayerMask()
        {
            s_Names[0] = "Default";
            s_Names[1] = "TransparentFX";
            s_Names[2] = "Ignore Raycast";
            s_Names[4] = "Water";
            s_Names[5] = "UI";
            s_Names[8] = "Building";
        }

        public int value { get; set; }

        public static implicit operator int(LayerMask mask)
        {
            return mask.value;
        }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask mask = new LayerMask();
            mask.value = intVal;
            return mask;
        }

        public static int NameToLayer(string layerName)
        {
            return layerName == null ? -1 : Array.IndexOf(s_Names, layerName);
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer >= 0)
                {
                    mask |= 1 << layer;
                }
            }
            return mask;
        }
    }
}
