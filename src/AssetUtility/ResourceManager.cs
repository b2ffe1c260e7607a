using System;
using System.Collections.Generic;
using UnityEngine;

namespace AssetUtility
{
    // Loads assets by name and keeps them in a cache; the AndCleanUp variants keep nothing.
    // Every member is called on the main thread.
    public static class ResourceManager
    {
        static Dictionary<string, UnityEngine.Object> m_cache = new Dictionary<string, UnityEngine.Object>();

        public static UnityEngine.Object LoadResource(string name)
        {
            return Load(name, true);
        }

        public static UnityEngine.Object LoadResourceAndCleanUp(string name)
        {
            return Load(name, false);
        }

        // A cache hit calls back at once, inside this call; otherwise the callback comes from
        // ResourceLoader.Tick on a later frame, with null for a missing file.
        public static void AsyncLoadResource(string name, bool syncIO, bool createImmediate, Action<UnityEngine.Object> callback)
        {
            AsyncLoad(name, syncIO, createImmediate, callback, true);
        }

        public static void AsyncLoadResourceAndCleanUp(string name, bool syncIO, bool createImmediate, Action<UnityEngine.Object> callback)
        {
            AsyncLoad(name, syncIO, createImmediate, callback, false);
        }

        public static void PrintAllResources()
        {
            Debug.Log("Resource cache: " + m_cache.Count + " assets");
            foreach (string name in m_cache.Keys)
            {
                Debug.Log(name);
            }
        }

        public static void UnloadAllResources()
        {
            m_cache.Clear();
        }

        static bool TryGetCached(string name, out UnityEngine.Object asset)
        {
            // A destroyed asset reads as null and counts as a miss.
            return m_cache.TryGetValue(name, out asset) && asset != null;
        }

        static UnityEngine.Object Load(string name, bool bKeep)
        {
            UnityEngine.Object asset;
            if (TryGetCached(name, out asset))
            {
                return asset;
            }

            string path;
            byte[] bytes = FileLoader.ReadFile(name, out path);
            if (bytes == null)
            {
                return null;
            }

            asset = ResourceLoader.CreateAsset(path, bytes);
            if (bKeep)
            {
                m_cache[name] = asset;
            }
            return asset;
        }

        static void AsyncLoad(string name, bool syncIO, bool createImmediate, Action<UnityEngine.Object> callback, bool bKeep)
        {
            UnityEngine.Object cached;
            if (TryGetCached(name, out cached))
            {
                callback(cached);
                return;
            }

            FileLoader.Load(name, syncIO, createImmediate, delegate(UnityEngine.Object asset)
            {
                if (bKeep && asset != null)
                {
                    m_cache[name] = asset;
                }
                callback(asset);
            });
        }
    }
}
