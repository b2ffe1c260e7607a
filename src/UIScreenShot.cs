using UnityEngine;
using System;
using System.Collections;
using System.IO;

/// <summary>
/// Captures the screen at the end of the frame into Application.persistentDataPath and reports
/// the result, then switches itself off until the next request enables it again.
/// </summary>
public class UIScreenShot : MonoBehaviour
{
    public void SnapFullScreen(string fileName, int callbackRef, Action<int, bool, string> callback)
    {
        StartCoroutine(Capture(fileName, callbackRef, callback));
    }

    IEnumerator Capture(string fileName, int callbackRef, Action<int, bool, string> callback)
    {
        // The frame has to be rendered completely before it is captured.
        yield return new WaitForEndOfFrame();

        string path = Path.Combine(Application.persistentDataPath, fileName);
        Application.CaptureScreenshot(path);
        callback(callbackRef, File.Exists(path), path);

        enabled = false;
    }
}
