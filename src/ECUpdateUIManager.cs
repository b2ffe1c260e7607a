/*
 * Creates dialog GameObjects from prefabs under one UI root, keeps each dialog it made in a set,
 * and destroys them one at a time or all at once. A static holder supplies one shared manager,
 * created when that holder is first used. Dialogs are instantiated through NGUITools.AddChild
 * under the root from GUIRoot.GetUIRootObj, and Destroy tears down whatever the set still holds.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using Downloader;


public class ECUpdateUIManager
{
    public ECUpdateUIManager() : this("UpdateUIRoot")
    {
    }

    public ECUpdateUIManager(string rootName)
    {
        CreateUIRoot(rootName);
    }

    private void CreateUIRoot(string rootName)
    {
        m_rootObject = GUIRoot.GetUIRootObj();
    }

    public void Destroy()
    {
        // The set is copied first because DestroyDialog removes from m_dialogSet, and a HashSet
        // can't change while it is being enumerated.
        GameObject[] dialogs = new GameObject[m_dialogSet.Count];
        m_dialogSet.CopyTo(dialogs);
        foreach (var d in dialogs) {
            DestroyDialog(d);
        }

        m_dialogSet = null;

        m_rootObject = null;
    }

    public GameObject CreateDialog(string prefabName)
    {
        GameObject prefab = Resources.Load(prefabName) as GameObject;
        if (prefab == null) {
            return null;
        }

        GameObject newObj = NGUITools.AddChild(m_rootObject, prefab);
        if (newObj == null) {
            return null;
        }

        m_dialogSet.Add(newObj);
        return newObj;
    }

    public TComponent CreateDialog<TComponent>(string prefabName) where TComponent : Component
    {
        GameObject newObj = CreateDialog(prefabName);
        if (newObj == null) {
            return null;
        }

        // If the prefab lacks the component this returns null, but the dialog is still created and
        // tracked, so the caller can't reach it to destroy it.
        return newObj.GetComponent<TComponent>();
    }

    public void DestroyDialog(GameObject dialog)
    {
        m_dialogSet.Remove(dialog);
        UnityEngine.Object.Destroy(dialog);
    }

    public void DestroyDialog(Component dialog)
    {
        DestroyDialog(dialog.gameObject);
    }

    private GameObject m_rootObject = null;
    private HashSet<GameObject> m_dialogSet = new HashSet<GameObject>();
}

public static class ECUpdateUIManagerInstance
{
    /// <summary>
    /// 全局唯一实例
    /// </summary>
    public static ECUpdateUIManager Value
    {
        get { return m_instance; }
    }

    private static ECUpdateUIManager m_instance = new ECUpdateUIManager();
}
