/*
 * Reuses spawned objects by name. Spawn returns the first inactive instance listed under the name,
 * or instantiates the prefab, parents it here and lists it. Callers return objects by deactivating
 * them.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Optimize instantiate
/// </summary>
public class PoolManager : MonoBehaviour
{
	public static PoolManager SharedInstance;

	Dictionary<string, List<GameObject>> poolObjects = new Dictionary<string, List<GameObject>> ();

	void Awake()
	{
		SharedInstance = this;
	}

	/// <summary>
	/// The key is the name alone, so different prefabs spawned under one name share a list.
	/// </summary>
	public GameObject Spawn(string prefabName, GameObject prefab)
	{
		GameObject needSpawnObject = null;

		// Get available from pool
		if (poolObjects.ContainsKey (prefabName)) 
		{
			for (int i = 0; i < poolObjects [prefabName].Count; i++) 
			{
				if (poolObjects [prefabName] [i].activeSelf == false) 
				{
					needSpawnObject = poolObjects [prefabName] [i];
					break;
				}
			}
		}

		// Instantiate object
		if (needSpawnObject == null) 
		{
			needSpawnObject = Instantiate (prefab);
			needSpawnObject.transform.SetParent (this.transform);

			if (poolObjects.ContainsKey (prefabName) == false) 
			{
				poolObjects.Add (prefabName, new List<GameObject> ());
			}

			poolObjects [prefabName].Add (needSpawnObject);
		}

		needSpawnObject.SetActive (true);
		return needSpawnObject;
	}
}
