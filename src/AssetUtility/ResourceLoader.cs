using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using UnityEngine;

namespace AssetUtility
{
    // Creates assets from the bytes FileLoader read, on the main thread in Tick.
    public static class ResourceLoader
    {
        // Seconds of asset creation allowed per frame (at least one asset is created per frame).
        public static float LoadTimeLimit = 0.01f;
        // Files smaller than this many bytes are created as soon as they arrive.
        public static int CreateImmidiateThreshold = 10 * 1024;

        internal class LoadedFile
        {
            public string name;
            public string path;
            public byte[] bytes;    // null: missing file
            public bool createImmediate;
            public int frame;       // frame of the request
            public Action<UnityEngine.Object> callback;
        }

        static object m_lock = new object();
        // Handed over by FileLoader, from any thread.
        static List<LoadedFile> m_arrived = new List<LoadedFile>();
        // Main thread only: arrived files from earlier frames, then the time-limited queue.
        static Queue<LoadedFile> m_ready = new Queue<LoadedFile>();
        static Queue<LoadedFile> m_pending = new Queue<LoadedFile>();

        internal static void OnFileLoaded(LoadedFile file)
        {
            lock (m_lock)
            {
                m_arrived.Add(file);
            }
        }

        // Called once per frame by EntryPoint.Update. Items are dequeued before their callback
        // runs, so a throwing callback loses nothing else: the rest waits for the next frame.
        public static void Tick()
        {
            int frame = Time.frameCount;
            lock (m_lock)
            {
                foreach (LoadedFile file in m_arrived)
                {
                    if (file.frame < frame)
                    {
                        m_ready.Enqueue(file);
                    }
                }
                m_arrived.RemoveAll(file => file.frame < frame);
            }

            while (m_ready.Count > 0)
            {
                LoadedFile file = m_ready.Dequeue();
                if (file.bytes == null)
                {
                    file.callback(null);
                }
                else if (file.createImmediate || file.bytes.Length < CreateImmidiateThreshold)
                {
                    file.callback(CreateAsset(file.path, file.bytes));
                }
                else
                {
                    m_pending.Enqueue(file);
                }
            }

            Stopwatch watch = Stopwatch.StartNew();
            do
            {
                if (m_pending.Count == 0)
                {
                    break;
                }
                LoadedFile file = m_pending.Dequeue();
                file.callback(CreateAsset(file.path, file.bytes));
            } while (watch.Elapsed.TotalSeconds < LoadTimeLimit);
        }

        // ".png" -> Texture2D, ".prefab" -> blank GameObject, anything else -> TextAsset.
        internal static UnityEngine.Object CreateAsset(string path, byte[] bytes)
        {
            string name = Path.GetFileNameWithoutExtension(path);
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
            case ".png":
                Texture2D tex = new Texture2D(2, 2);
                tex.LoadImage(bytes);
                tex.name = name;
                return tex;
            case ".prefab":
                return new GameObject(name);
            default:
                TextAsset text = new TextAsset(bytes);
                text.name = name;
                return text;
            }
        }
    }
}
