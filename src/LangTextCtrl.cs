/*
 * Holds a language key and font size data, and writes a given string to this object's Text.
 */
using UnityEngine;
using UnityEngine.UI;

public class LangTextCtrl : MonoBehaviour {

    public string langKey = string.Empty;
    public LangTextFontSizeData fontSize = new LangTextFontSizeData();

    public void SetText(string text)
    {
        GetComponent<Text>().text = text;
    }
}
