/*
 * Holds a language key and puts a given sprite on this object's Image.
 */
using UnityEngine;
using UnityEngine.UI;

public class LangImageCtrl : MonoBehaviour {

    public string langKey = string.Empty;

    public void SetSprite(Sprite sprite)
    {
        GetComponent<Image>().sprite = sprite;
    }
}
