/*
 * Keeps a list of idle instances of one prefab component: the constructor can pre-create them, Get
 * hands out the first idle one or instantiates a new one when the list is empty, and Add returns
 * instances to the list.
 */
using System.Collections.Generic;
using UnityEngine;

class PrefabPool<T> where T : Component
{
    T m_prefab;
    List<T> m_pooledObjects = new List<T>();

    public PrefabPool(T prefab, int size = 0)
    {
        m_prefab = prefab;
        for (int i = 0; i < size; i++)
        {
            Create();
        }
    }

    void Create()
    {
        Add(Object.Instantiate(m_prefab) as T);
    }

    public void Add(T objectToPool)
    {
        m_pooledObjects.Add(objectToPool);
    }

    public T Get()
    {
        if (m_pooledObjects.Count == 0)
            Create();

        T ret = m_pooledObjects[0];
        m_pooledObjects.RemoveAt(0);
        return ret;
    }
} 
