/*
 * Lends out copies of one prefab and takes them back. GetToUse reuses a waiting copy or makes a
 * new one, then registers it as in use under its GameObject's instance id. Discard and
 * DiscardByKey deactivate a copy and stack it for reuse. BulletFlyBeh, RemoteAttackBehaviour,
 * Spurting and CriticalKillUICtrl raise events carrying that same id, so a listener can pass it
 * straight to DiscardByKey.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Brivavan {
    /// <summary>
    /// Reuses copies of one prefab under a parent. Copies in use are keyed by their GameObject's
    /// instance id; discarded ones are made inactive and wait in a free list.
    /// </summary>
    public class AutoMonoPool {
        Object prefab;
        GameObject parent;
        Dictionary<int, GameObject> usingObjs = new Dictionary<int, GameObject>();
        Stack<GameObject> freeObjs = new Stack<GameObject>();

        public AutoMonoPool(Object prefab, GameObject parent) {
            this.prefab = prefab;
            this.parent = parent;
        }

        public T GetToUse<T>(bool active) where T : Component {
            // A waiting copy destroyed elsewhere compares equal to null under Unity's equality, so
            // it is dropped and a fresh copy is made below.
            GameObject go = freeObjs.Count > 0 ? freeObjs.Pop() : null;
            if (go == null) {
                // The prefab may be a GameObject or a component on one; the pool always tracks the
                // GameObject.
                Object copy = Object.Instantiate(prefab);
                go = copy as GameObject;
                if (go == null) {
                    go = ((Component)copy).gameObject;
                }
                // Only new copies are parented; a reused copy is already under parent.
                go.transform.SetParent(parent.transform);
            }
            go.SetActive(active);
            usingObjs[go.GetInstanceID()] = go;
            // Null when the copy has no T, though it stays registered as in use.
            return go.GetComponent<T>();
        }

        public T GetUsing<T>(int id) where T : Component {
            GameObject go;
            return usingObjs.TryGetValue(id, out go) ? go.GetComponent<T>() : null;
        }

        public void DiscardByKey(int id) {
            GameObject go;
            if (usingObjs.TryGetValue(id, out go)) {
                usingObjs.Remove(id);
                go.SetActive(false);
                freeObjs.Push(go);
            } else {
                // An unknown or already discarded id only logs, so discarding twice never stacks a
                // copy twice.
                Log.W("AutoMonoPool: no object in use with id " + id);
            }
        }

        public void Discard(GameObject go) {
            DiscardByKey(go.GetInstanceID());
        }
    }
}
