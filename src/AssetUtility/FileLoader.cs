using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;

namespace AssetUtility
{
    // Reads asset files under EntryPointParam.AssetsPath on a worker thread (or on the calling
    // thread with syncIO) and hands the bytes to ResourceLoader.
    public static class FileLoader
    {
        static object m_lock = new object();
        static Queue<ResourceLoader.LoadedFile> m_requests = new Queue<ResourceLoader.LoadedFile>();
        static Thread m_thread;
        static ThreadPriority m_priority = ThreadPriority.Normal;

        public static void SetThreadPriority(ThreadPriority priority)
        {
            lock (m_lock)
            {
                m_priority = priority;
                if (m_thread != null)
                {
                    m_thread.Priority = priority;
                }
            }
        }

        // Called on the main thread: the request is stamped with the current frame so that the
        // result is never handed back before the next frame.
        internal static void Load(string name, bool syncIO, bool createImmediate, Action<UnityEngine.Object> callback)
        {
            var file = new ResourceLoader.LoadedFile();
            file.name = name;
            file.createImmediate = createImmediate;
            file.callback = callback;
            file.frame = Time.frameCount;

            if (syncIO)
            {
                file.bytes = ReadFile(name, out file.path);
                ResourceLoader.OnFileLoaded(file);
                return;
            }

            lock (m_lock)
            {
                if (m_thread == null)
                {
                    // Background, so it never keeps the process alive.
                    m_thread = new Thread(Run);
                    m_thread.Name = "FileLoader";
                    m_thread.IsBackground = true;
                    m_thread.Priority = m_priority;
                    m_thread.Start();
                }
                m_requests.Enqueue(file);
                Monitor.Pulse(m_lock);
            }
        }

        // The name is tried as given, else the first file (ordinal order) named name.<extension>.
        internal static string FindFile(string name)
        {
            string path = Path.Combine(EntryPointParam.AssetsPath, name);
            if (File.Exists(path))
            {
                return path;
            }

            string dir = Path.GetDirectoryName(path);
            string stem = Path.GetFileName(path);
            if (!Directory.Exists(dir))
            {
                return null;
            }
            string[] files = Directory.GetFiles(dir, stem + ".*");
            Array.Sort(files, StringComparer.Ordinal);
            foreach (string file in files)
            {
                if (Path.GetFileNameWithoutExtension(file) == stem)
                {
                    return file;
                }
            }
            return null;
        }

        // The file's bytes, or null when it is missing or cannot be read.
        internal static byte[] ReadFile(string name, out string path)
        {
            path = null;
            try
            {
                path = FindFile(name);
                return path != null ? File.ReadAllBytes(path) : null;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return null;
            }
        }

        static void Run()
        {
            while (true)
            {
                ResourceLoader.LoadedFile file;
                lock (m_lock)
                {
                    while (m_requests.Count == 0)
                    {
                        Monitor.Wait(m_lock);
                    }
                    file = m_requests.Dequeue();
                }

                file.bytes = ReadFile(file.name, out file.path);
                ResourceLoader.OnFileLoaded(file);
            }
        }
    }
}
