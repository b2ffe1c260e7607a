// Stand-in for the NGUI widget library: UISnapshotPoint, the camera settings for a prefab's preview snapshot.
using UnityEngine;

public class UISnapshotPoint : MonoBehaviour
{
    public bool isOrthographic = true;
    public float nearClip = -100f;
    public float farClip = 100f;
    public int fieldOfView = 35;
    public float orthoSize = 30f;
}
