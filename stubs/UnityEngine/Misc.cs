// Stand-in for the game engine's services (UnityEngine): Debug, Screen, Camera, KeyCode, Resources, Application, assets, yield instructions, attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Out.WriteLine("[Log] " + (message ?? "Null"));
        }

        public static void LogWarning(object message)
        {
            Console.Out.WriteLine("[Warning] " + (message ?? "Null"));
        }

        public static void LogError(object message)
        {
            Console.Out.WriteLine("[Error] " + (message ?? "Null"));
        }

        public static void LogException(Exception exception)
        {
            // This stub writes only the exception's type name and message, with no stack trace or
            // inner exception; Unity's LogException logs the full exception.
            Console.Out.WriteLine("[Error] " + exception.GetType().Name + ": " + exception.Message);
        }
    }

    public static class Screen
    {
        /// <summary>
        /// The size stays 1136 by 640 unless code assigns it; in Unity, Screen.width and
        /// Screen.height are read-only and follow the real window size.
        /// </summary>
        public static int width { get; set; } = 1136;

        public static int height { get; set; } = 640;
    }

    public class Camera : Behaviour
    {
        public float depth { get; set; }
        public Color backgroundColor { get; set; } = new Color(0.192f, 0.302f, 0.475f, 0f);
        public int cullingMask { get; set; } = -1;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float fieldOfView { get; set; } = 60f;

        // The first enabled camera on an active object tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (GameObject go in GameObject.s_All)
                {
                    Camera cam = go.tag == "MainCamera" && go.activeInHierarchy ? go.GetComponent<Camera>() : null;
                    if ((object)cam != null && cam.enabled)
                    {
                        return cam;
                    }
                }
                return null;
            }
        }

        // The camera covers the whole screen; the ray starts on the near plane.
        public Ray ScreenPointToRay(Vector3 position)
        {
            float aspect = (float)Screen.width / Screen.height;
            float nx = position.x / Screen.width * 2f - 1f;
            float ny = position.y / Screen.height * 2f - 1f;
            Transform t = transform;
            if (orthographic)
            {
                Vector3 origin = t.position + t.right * (nx * orthographicSize * aspect) + t.up * (ny * orthographicSize) + t.forward * nearClipPlane;
                return new Ray(origin, t.forward);
            }
            float h = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            Vector3 dir = t.forward + t.right * (nx * h * aspect) + t.up * (ny * h);
            return new Ray(t.position + dir * nearClipPlane, dir);
        }
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Clear = 12,
        Return = 13,
        Pause = 19,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadEnter = 271,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2
    }

    // Files under <Application.dataPath>/Resources, path without extension: ".prefab" gives a blank
    // prefab GameObject, ".png"/".jpg" a Texture2D, anything else a TextAsset. Loaded once per file.
    public static class Resources
    {
        private static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>();

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            string full = Path.Combine(Application.dataPath, "Resources", path);
            string folder = Path.GetDirectoryName(full);
            string stem = Path.GetFileName(full);
            if (!Directory.Exists(folder))
            {
                return null;
            }
            string[] files = Directory.GetFiles(folder, stem + ".*");
            Array.Sort(files, StringComparer.Ordinal);
            foreach (string file in files)
            {
                if (Path.GetFileNameWithoutExtension(file) != stem || file.EndsWith(".meta"))
                {
                    continue;
                }
                Object asset;
                if (!s_Loaded.TryGetValue(file, out asset) || !asset)
                {
                    asset = Create(file, stem);
                    s_Loaded[file] = asset;
                }
                if (systemTypeInstance.IsInstanceOfType(asset))
                {
                    return asset;
                }
            }
            return null;
        }

        private static Object Create(string file, string name)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            Object asset;
            if (ext == ".prefab")
            {
                return new GameObject(name, true);
            }
            if (ext == ".png" || ext == ".jpg")
            {
                Texture2D tex = new Texture2D(2, 2);
                tex.LoadImage(File.ReadAllBytes(file));
                asset = tex;
            }
            else
            {
                asset = new TextAsset(File.ReadAllBytes(file));
            }
            asset.name = name;
            return asset;
        }
    }

    public static class Application
    {
        public static string dataPath { get; set; } = Directory.GetCurrentDirectory();

        public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "GameClient");

        // Writes at once a blank (black) PNG of the screen's size; a relative name goes under
        // persistentDataPath.
        public static void CaptureScreenshot(string filename)
        {
            string path = Path.IsPathRooted(filename) ? filename : Path.Combine(persistentDataPath, filename);
            // Like the engine, a capture that cannot be written is logged, not thrown.
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, BlankPng(Screen.width, Screen.height));
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private static byte[] BlankPng(int width, int height)
        {
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
            byte[] header = new byte[13];
            WriteBigEndian(header, 0, width);
            WriteBigEndian(header, 4, height);
            header[8] = 8;  // bit depth
            header[9] = 2;  // RGB
            WriteChunk(png, "IHDR", header);
            MemoryStream pixels = new MemoryStream();
            using (ZLibStream z = new ZLibStream(pixels, CompressionLevel.Optimal, true))
            {
                z.Write(new byte[(width * 3 + 1) * height]);
            }
            WriteChunk(png, "IDAT", pixels.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static void WriteChunk(Stream s, string type, byte[] data)
        {
            byte[] chunk = new byte[data.Length + 12];
            WriteBigEndian(chunk, 0, data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, chunk, 4);
            data.CopyTo(chunk, 8);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < data.Length + 8; i++)
            {
                crc ^= chunk[i];
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
                }
            }
            WriteBigEndian(chunk, data.Length + 8, (int)~crc);
            s.Write(chunk);
        }

        private static void WriteBigEndian(byte[] b, int at, int v)
        {
            b[at] = (byte)(v >> 24);
            b[at + 1] = (byte)(v >> 16);
            b[at + 2] = (byte)(v >> 8);
            b[at + 3] = (byte)v;
        }
    }

    public class TextAsset : Object
    {
        private readonly byte[] m_Bytes;

        public TextAsset(string text)
        {
            m_Bytes = Encoding.UTF8.GetBytes(text);
        }

        public TextAsset(ReadOnlySpan<byte> bytes)
        {
            m_Bytes = bytes.ToArray();
        }

        // Decoded as UTF-8 unless a byte order mark says otherwise.
        public string text
        {
            get { return new StreamReader(new MemoryStream(m_Bytes), Encoding.UTF8, true).ReadToEnd(); }
        }

        public byte[] bytes
        {
            get { return (byte[])m_Bytes.Clone(); }
        }
    }

    public class Texture2D : Object
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public int width { get; private set; }

        public int height { get; private set; }

        // Reads the size from PNG or JPEG data; anything else fails and leaves an 8x8 texture.
        public bool LoadImage(byte[] data)
        {
            // This stub reads only the image size and never decodes or keeps pixels; Unity decodes
            // the whole image into the texture.
            if (data.Length >= 24 && data[0] == 0x89 && data[1] == 0x50 && data[2] == 0x4E && data[3] == 0x47)
            {
                width = ReadBigEndian(data, 16, 4);
                height = ReadBigEndian(data, 20, 4);
                return true;
            }
            for (int i = 2; data.Length > 3 && data[0] == 0xFF && data[1] == 0xD8 && i + 9 < data.Length && data[i] == 0xFF; )
            {
                int marker = data[i + 1];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    height = ReadBigEndian(data, i + 5, 2);
                    width = ReadBigEndian(data, i + 7, 2);
                    return true;
                }
                i += 2 + ReadBigEndian(data, i + 2, 2);
            }
            width = 8;
            height = 8;
            return false;
        }

        private static int ReadBigEndian(byte[] b, int at, int count)
        {
            int v = 0;
            for (int i = 0; i < count; i++)
            {
                v = (v << 8) | b[at + i];
            }
            return v;
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        /// <summary>
        /// This stub ignores the menu name; Unity uses it to place the component in the editor's
        /// Add Component menu.
        /// </summary>
        public AddComponentMenu(string menuName)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute
    {
    }

    // AddComponent adds the required components first when they are missing.
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public Type m_Type1;
        public Type m_Type2;

        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }

        public RequireComponent(Type requiredComponent, Type requiredComponent2)
        {
            m_Type0 = requiredComponent;
            m_Type1 = requiredComponent2;
        }
    }
}

// Holds nothing the code needs; a type is required for the namespace to exist in the assembly.
namespace UnityEngine.UI
{
    internal static class NamespaceMarker
    {
    }
}
