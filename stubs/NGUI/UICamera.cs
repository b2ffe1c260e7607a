// Stand-in for the NGUI widget library: UICamera, the event camera; the host delivers touches through Notify.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
    // Enabled UICameras in the order they were enabled.
    static List<UICamera> list = new List<UICamera>();

    public static UICamera current;
    public static Camera currentCamera;
    public static Vector2 lastTouchPosition = Vector2.zero;
    public static GameObject hoveredObject;

    // Camera of the first enabled UICamera.
    public static Camera mainCamera
    {
        get { return list.Count > 0 ? list[0].GetComponent<Camera>() : null; }
    }

    void OnEnable()
    {
        list.Add(this);
    }

    void OnDisable()
    {
        list.Remove(this);
    }

    // Casts from the screen position through each event camera against the colliders of the layers it renders;
    // the object hit becomes hoveredObject.
    public static bool Raycast(Vector3 inPos)
    {
        foreach (UICamera uc in list)
        {
            Camera cam = uc.GetComponent<Camera>();
            if (cam == null)
            {
                continue;
            }
            Ray ray = cam.ScreenPointToRay(inPos);
            RaycastHit hit;
            if (Physics.Raycast(ray.origin, ray.direction, out hit, cam.farClipPlane - cam.nearClipPlane, cam.cullingMask))
            {
                hoveredObject = hit.collider.gameObject;
                return true;
            }
        }
        hoveredObject = null;
        return false;
    }

    // Sends the message to every component of an active object, e.g. Notify(go, "OnPress", true).
    public static void Notify(GameObject go, string funcName, object obj)
    {
        if (go == null || !go.activeInHierarchy)
        {
            return;
        }
        if (current == null && list.Count > 0)
        {
            current = list[0];
        }
        if (currentCamera == null)
        {
            currentCamera = mainCamera;
        }
        go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
    }
}
