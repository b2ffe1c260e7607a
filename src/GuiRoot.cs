/*
 * Lazily builds one shared NGUI UI root and its orthographic camera on the UI layer. Every getter
 * calls PreCreate first, so the first call builds the whole hierarchy and later calls return the
 * same static objects.
 */
using UnityEngine;

public class GUIRoot
{
	private static GameObject m_uiRootObj;
	private static UIRoot m_uiRoot;
	private static GameObject m_cameraObj;
	private static Camera m_camera;
	private static UICamera m_uiCamera;

	private static void PreCreate()
	{
		// Unity objects compare equal to null once destroyed, so a destroyed UIRoot causes a
		// rebuild.
		if (m_uiRoot == null)
		{
			int uiLayer = LayerMask.NameToLayer("UI");

			m_uiRootObj = new GameObject("UI Root(2D)");
			m_uiRootObj.layer = uiLayer;
			UIRoot uiRoot = m_uiRootObj.AddComponent<UIRoot>();

			uiRoot.scalingStyle = UIRoot.Scaling.FixedSize;
			// For example, 1024x768 (ratio 1.33) gets height 768, and 1920x1080 (ratio 1.78) gets
			// 640.
			if ((double)Screen.width / Screen.height < 1.49)
			{
				uiRoot.manualHeight = 768;
			}
			else
			{
				uiRoot.manualHeight = 640;
			}
			m_cameraObj = new GameObject("Camera");
			m_cameraObj.transform.parent = m_uiRootObj.transform;
			m_camera = m_cameraObj.AddComponent<Camera>();
			m_camera.gameObject.layer = uiLayer;
			m_camera.depth = 0.0f;
			m_camera.backgroundColor = Color.black;

			m_camera.cullingMask = 1 << uiLayer;
			m_camera.orthographicSize = 1.0f;
			m_camera.orthographic = true;
			m_camera.nearClipPlane = -2;
			m_camera.farClipPlane = 2;
			m_uiCamera = m_cameraObj.AddComponent<UICamera>();

			m_uiRootObj.AddComponent<UIPanel>();

			// Set last because PreCreate tests it.
			m_uiRoot = uiRoot;
		}
	}

	public static GameObject GetUIRootObj()
	{
		PreCreate();
		return m_uiRootObj;
	}

	public static UIRoot GetUIRoot()
	{
		PreCreate();
		return m_uiRoot;
	}

	public static GameObject GetCameraObj()
	{
		PreCreate();
		return m_cameraObj;
	}

	public static Camera GetCamera()
	{
		PreCreate();
		return m_camera;
	}

	public static UICamera GetUICamera()
	{
		PreCreate();
		return m_uiCamera;
	}
}
