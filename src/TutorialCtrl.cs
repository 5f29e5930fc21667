/*
 * Holds tutorial objects: Initial hides them all, and SetTutorialFlow shows only the first whose
 * name equals the key, returning false if none matches.
 */
using UnityEngine;
using System.Collections.Generic;

public class TutorialCtrl : MonoBehaviour {

    [SerializeField]
    private List<GameObject> flows = new List<GameObject>();

    public void Initial()
    {
        foreach (GameObject flow in flows)
            flow.SetActive(false);
    }

    public bool SetTutorialFlow(string key)
    {
        foreach (GameObject flow in flows)
        {
            if (flow.name == key)
            {
                flow.SetActive(true);
                return true;
            }
        }
        return false;
    }
}
