/*
 * Shows one group of objects and hides the other, flipping both together through IsOn. The
 * serialized isOn is not applied to the objects until the setter runs.
 */
using UnityEngine;
using System.Collections.Generic;

public class ObjectSwitch : MonoBehaviour {
    [SerializeField]
    List<GameObject> onObjects = new List<GameObject>();
    [SerializeField]
    List<GameObject> offObjects = new List<GameObject>();
    [SerializeField]
    bool isOn = false;

    public bool IsOn {
        get { return isOn; }
        set {
            isOn = value;
            foreach (GameObject go in onObjects) {
                // Objects in onObjects follow the value, and objects in offObjects take the
                // opposite.
                go.SetActive(value);
            }
            foreach (GameObject go in offObjects) {
                go.SetActive(!value);
            }
        }
    }
}
