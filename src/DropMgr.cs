using UnityEngine;
using System.Collections.Generic;

public class DropMgr : MonoBehaviour {
    [SerializeField]
    float dropRate = 0.1f;
    [SerializeField]
    List<GameObject> dropPrefabs = new List<GameObject>();

    public void Drop(Vector3 position) {
        if (dropPrefabs.Count > 0 && Random.value < dropRate) {
            Instantiate(dropPrefabs[Random.Range(0, dropPrefabs.Count)], position, Quaternion.identity);
        }
    }
}
