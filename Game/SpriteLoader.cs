using System;
using UnityEngine;

public class SpriteLoader : MonoBehaviour
{
    [SerializeField] private string m_prefabName;

    private GameObject m_loadedInstance;

    private Action<GameObject> m_readyCallback;

    /// <summary>
    /// Load sprite if it is not loaded.
    /// Use readyCallback if you want to reload already loaded texture instance.
    /// </summary>
    /// <param name="readyCallback">Action that will be called when texture will be ready</param>
    /// <param name="force">Force download</param>
    public void Load(Action<GameObject> readyCallback = null, bool force = false)
    {
        if (force || m_loadedInstance == null)
        {
            m_readyCallback = readyCallback;
            GameManager.Instance.resourceManager.RegisterSpriteToUpdate(gameObject, m_prefabName, OnDownloaded);
        }
        else if (readyCallback != null)
        {
            readyCallback(m_loadedInstance);
        }
    }

    private void OnDownloaded(GameObject caller, GameObject prefab)
    {
        DeactivateChildren();
        m_loadedInstance = Instantiate(prefab) as GameObject;
        m_loadedInstance.transform.parent = transform;
        m_loadedInstance.transform.localPosition = Vector3.zero;
        m_loadedInstance.transform.localScale = Vector3.one;
        m_loadedInstance.transform.localRotation = Quaternion.identity;

        m_loadedInstance.SetLayerRecursively(gameObject.layer);

        if (m_readyCallback != null)
        {
            m_readyCallback(m_loadedInstance);
        }
    }

    private void DeactivateChildren()
    {
        for (int i = 0; i < transform.childCount; ++i)
        {
            transform.GetChild(i).gameObject.SetActive(false);
        }
    }
}
