/*
 * Spawns one randomly chosen prefab at a world position, with no rotation and no parent.
 */
using UnityEngine;
using System.Collections.Generic;

public class DropMgr : MonoBehaviour {
    [SerializeField]
    List<GameObject> dropPrefabs = new List<GameObject>();

    public void Drop(Vector3 position) {
        // The integer Random.Range excludes its upper bound, so indices run from 0 to Count - 1.
        Instantiate(dropPrefabs[Random.Range(0, dropPrefabs.Count)], position, Quaternion.identity);
    }
}
