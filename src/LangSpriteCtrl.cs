/*
 * Holds a language key and puts a given sprite on this object's SpriteRenderer.
 */
using UnityEngine;

public class LangSpriteCtrl : MonoBehaviour {

    public string langKey = string.Empty;

    public void SetSprite(Sprite sprite)
    {
        GetComponent<SpriteRenderer>().sprite = sprite;
    }
}
