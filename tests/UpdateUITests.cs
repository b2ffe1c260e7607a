/*
 * Checks the UI root and camera built when a Client starts, dialog creation from Resources, and
 * full-screen capture to PNG. A test that changes screen size or a global data path saves the old
 * value and restores it in finally, and any temp directory it makes is deleted there too, so one
 * test's settings never reach the next.
 */
using System;
using System.Buffers.Binary;
using System.IO;
using UnityEngine;
using Xunit;

public class UpdateUITests
{
    [Fact]
    public void BuildsTheUIRootForTheScreen()
    {
        using (Client client = new Client(""))
        {
            GameObject root = GUIRoot.GetUIRootObj();
            Camera cam = GUIRoot.GetCamera();
            Assert.Equal("UI Root(2D) 5 FixedSize 640", root.name + " " + root.layer + " "
                + GUIRoot.GetUIRoot().scalingStyle + " " + GUIRoot.GetUIRoot().manualHeight);
            Assert.Same(root.transform, cam.transform.parent);
            // The camera renders only layer 5, the root's layer, as the mask 1 << 5 = 32.
            Assert.Equal(1 << 5, cam.cullingMask);
            Assert.True(root.GetComponent<UIPanel>() != null);
            Assert.Same(cam, UICamera.mainCamera);
        }
        // manualHeight follows Screen.height: 640 in the first client, 768 in the second.
        int w = Screen.width, h = Screen.height;
        Screen.width = 1024;
        Screen.height = 768;
        try
        {
            // The old root was destroyed with the client, so this one is built for 1024x768.
            using (Client client = new Client(""))
            {
                Assert.Equal(768, GUIRoot.GetUIRoot().manualHeight);
            }
        }
        finally
        {
            Screen.width = w;
            Screen.height = h;
        }
    }

    [Fact]
    public void CreatesAndDestroysDialogsUnderTheRoot()
    {
        string saved = Application.dataPath;
        string dir = TempDir();
        Directory.CreateDirectory(Path.Combine(dir, "Resources", "ui"));
        File.WriteAllText(Path.Combine(dir, "Resources", "ui", "dlg.prefab"), "");
        Application.dataPath = dir;
        try
        {
            using (Client client = new Client(""))
            {
                ((GameObject)Resources.Load("ui/dlg")).AddComponent<UIWidget>();
                ECUpdateUIManager ui = new ECUpdateUIManager();
                GameObject a = ui.CreateDialog("ui/dlg");
                UIWidget b = ui.CreateDialog<UIWidget>("ui/dlg");
                UIWidget c = ui.CreateDialog<UIWidget>("ui/dlg");
                // An unknown path gives null rather than throwing.
                Assert.Null(ui.CreateDialog("ui/none"));
                Transform root = GUIRoot.GetUIRootObj().transform;
                Assert.Equal("dlg(Clone)", a.name);
                Assert.Same(root, a.transform.parent);
                Assert.Same(root, b.transform.parent);
                ui.DestroyDialog(b);
                // Unity's == reports destroyed objects as null, and destruction completes only
                // after a step, so Run(1) comes before each check.
                client.Run(1);
                Assert.True(b == null && a != null && c != null);
                // Destroy on the manager removes the dialogs it created that are still alive.
                ui.Destroy();
                client.Run(1);
                Assert.True(a == null && c == null);
            }
        }
        finally
        {
            Application.dataPath = saved;
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void SnapFullScreenWritesAPngOfTheScreenAndCallsBack()
    {
        string saved = Application.persistentDataPath;
        string dir = TempDir();
        Application.persistentDataPath = dir;
        try
        {
            using (Client client = new Client(@"
                G = GameLuaInterface
                G.SnapFullScreen('shot.png', function(ok, path) first = tostring(ok) .. ' ' .. path end)
                function again() G.SnapFullScreen('shot2.png', function(ok) second = ok end) return 0 end
                bad, err = pcall(G.SnapFullScreen, 'x.png', 5)"))
            {
                client.Run(2);
                string path = Path.Combine(dir, "shot.png");
                Assert.Equal("true " + path, client.Eval("first"));
                byte[] png = File.ReadAllBytes(path);
                // In a PNG the IHDR width and height are big-endian at bytes 16 and 20, so the
                // capture is 1136 by 640.
                Assert.Equal(1136, BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(16)));
                Assert.Equal(640, BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(20)));
                GameObject cam = UICamera.mainCamera.gameObject;
                Assert.False(cam.GetComponent<UIScreenShot>().enabled);
                Assert.Equal("false", client.Eval("bad"));
                Assert.StartsWith("SnapFullScreen: #2 param must be function", client.Eval("err"));

                // A second capture reuses the one UIScreenShot instead of adding another.
                client.Eval("again()");
                client.Run(2);
                Assert.Equal("true", client.Eval("second"));
                Assert.Single(cam.GetComponentsInChildren<UIScreenShot>(true));
            }
        }
        finally
        {
            Application.persistentDataPath = saved;
            Directory.Delete(dir, true);
        }
    }

    // A capture that cannot be written (the name is a folder) still calls back, with false.
    [Fact]
    public void SnapFullScreenReportsAFailedCapture()
    {
        string saved = Application.persistentDataPath;
        string dir = TempDir();
        Directory.CreateDirectory(Path.Combine(dir, "taken"));
        Application.persistentDataPath = dir;
        try
        {
            using (Client client = new Client(@"
                GameLuaInterface.SnapFullScreen('taken', function(ok) result = ok end)"))
            {
                client.Run(2);
                Assert.Equal("false", client.Eval("result"));
            }
        }
        finally
        {
            Application.persistentDataPath = saved;
            Directory.Delete(dir, true);
        }
    }

    /// <summary>
    /// Returns a new, empty directory under the system temp path, named with a 32-hex-digit GUID so
    /// tests never share one.
    /// </summary>
    static string TempDir()
    {
        string dir = Path.Combine(Path.GetTempPath(), "updateui-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }
}
