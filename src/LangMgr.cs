/*
 * Localizes UI text, sprites and fonts: a JSON TextAsset supplies the strings for each language,
 * and inspector lists supply the sprites and fonts for each language. LoadLangAssetAndUpdate
 * resolves the language, saves it to GameData, calls LoadLangData to fill the three lookup
 * dictionaries, then refreshes text, fonts and sprites in that order. Start runs this once with
 * the saved language, after adding the scene's "UI" object to the roots. The refresh methods find
 * LangTextCtrl, LangImageCtrl and LangSpriteCtrl components under the roots and feed them through
 * GetText and GetSprite, while fonts go to every loaded Text.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine.UI;

[System.Serializable]
public class LangSpriteData {
    public string key;
    public Sprite eng;
    public Sprite cht;
    public Sprite jap;
}

[System.Serializable]
public class LangFontData {
    public SystemLanguage lang;
    public Font font;
}

[System.Serializable]
public class LangTextFontSizeData {
    public int engFontSize = 12;
    public int chtFontSize = 12;
    public int japFontSize = 12;
    /// <summary>
    /// Only English, Chinese and Japanese have their own sizes; any other language gets the English
    /// size.
    /// </summary>
    public int GetFontSize(SystemLanguage lang) {
        switch (lang) {
            case SystemLanguage.English:
                return engFontSize;
            case SystemLanguage.Chinese:
                return chtFontSize;
            case SystemLanguage.Japanese:
                return japFontSize;
        }
        return engFontSize;
    }
}

public class LangMgr : MonoSingleton<LangMgr> {
    /// <summary>
    /// UpdateFont reads gdata.Lang directly, so gdata must be set through Start or Initial before a
    /// refresh runs.
    /// </summary>
    GameData gdata;
    [SerializeField]
    TextAsset langAsset;
    [SerializeField]
    List<GameObject> targetRoots = new List<GameObject>();

    /// <summary>
    /// Unlike the sprite and font maps, this map is not cleared on reload; each key from the new
    /// language overwrites the old entry.
    /// </summary>
    Dictionary<string, string> langData = new Dictionary<string, string>();
    [SerializeField]
    List<LangSpriteData> langSprite = new List<LangSpriteData>();
    Dictionary<string, Sprite> langSpriteData = new Dictionary<string, Sprite>();
    [SerializeField]
    List<LangFontData> langFont = new List<LangFontData>();
    Dictionary<SystemLanguage, Font> langFontData = new Dictionary<SystemLanguage, Font>();

    void Start() {
        gdata = GameData.Instance;
		// The inspector roots are extended with the scene's "UI" object before the first refresh.
		targetRoots.Add (GameObject.Find ("UI"));
		LoadLangAssetAndUpdate (gdata.Lang);
	}

    public override bool Initial() {
        gdata = GameData.Instance;
        return true;
    }

    public void LoadLangData(SystemLanguage lang) {
        langFontData.Clear();
        foreach (var d in langFont) {
            langFontData[d.lang] = d.font;
        }
        // The asset is a JSON object whose top-level keys are SystemLanguage names, each mapping
        // text keys to strings; a language with no block falls back to the "English" block.
        Dictionary<string, object> data = Json.Deserialize(langAsset.ToString()) as Dictionary<string, object>;
        string langstr = lang.ToString();
        if (data.ContainsKey(langstr) == false) {
            langstr = SystemLanguage.English.ToString();
        }
        var map = data[langstr] as Dictionary<string, object>;
        foreach (var kv in map) {
            // A literal two-character backslash-n left in a value becomes Environment.NewLine.
            langData[kv.Key] = kv.Value.ToString().Replace("\\n", System.Environment.NewLine);
        }

        langSpriteData.Clear();
        foreach (var d in langSprite) {
            // Entries with an empty key are skipped; languages other than Chinese and Japanese
            // take the English sprite.
            if (d.key.Length > 0) {
                switch (lang) {
                    case SystemLanguage.English:
                        langSpriteData[d.key] = d.eng;
                        break;
                    case SystemLanguage.Chinese:
                        langSpriteData[d.key] = d.cht;
                        break;
                    case SystemLanguage.Japanese:
                        langSpriteData[d.key] = d.jap;
                        break;
                    default:
                        langSpriteData[d.key] = d.eng;
                        break;
                }
            }
        }
    }

    public void LoadLangAssetAndUpdate(string langstr) {
        // Takes an enum name such as "Japanese"; Enum.Parse throws on a name it does not
        // recognize.
        LoadLangAssetAndUpdate((SystemLanguage)System.Enum.Parse(typeof(SystemLanguage), langstr));
    }

    public void LoadLangAssetAndUpdate(SystemLanguage lang) {
        // Unknown means no language has been chosen yet: it becomes Chinese when the
        // identification setting is Chinese-only, and otherwise the device language, with both
        // Chinese variants folded into plain Chinese so they match the three-way switches.
        if (lang == SystemLanguage.Unknown) {
            if (ScriptableSingleton<IdentificationSetting>.Instance.ChineseOnly == false) {
                lang = Application.systemLanguage;
                if (lang == SystemLanguage.ChineseTraditional || lang == SystemLanguage.ChineseSimplified) {
                    lang = SystemLanguage.Chinese;
                }
            } else {
                lang = SystemLanguage.Chinese;
            }
        }

        // The resolved language is stored before the refresh because UpdateFont reads it back from
        // gdata.
        if (gdata != null) {
            gdata.Lang = lang;
            gdata.Save();
        }
        LoadLangData(lang);
        // LoadLangData must come first, since it fills the dictionaries that the three refresh
        // calls read.
        UpdateLangText();
        UpdateFont();
        UpdateLangSprite();
    }

    public void UpdateLangText() {
        foreach (var root in targetRoots) {
            // The true argument includes inactive children, so hidden panels are localized as
            // well.
            var langTxtCtrls = root.GetComponentsInChildren<LangTextCtrl>(true);
            foreach (var txtctrl in langTxtCtrls) {
                txtctrl.SetText(GetText(txtctrl.langKey));
            }
        }
    }

    public void UpdateLangSprite() {
        foreach (var root in targetRoots) {
            var langImgCtrls = root.GetComponentsInChildren<LangImageCtrl>(true);
            foreach (var imgctrl in langImgCtrls) {
                imgctrl.SetSprite(GetSprite(imgctrl.langKey));
            }
            var langSpCtrls = root.GetComponentsInChildren<LangSpriteCtrl>(true);
            foreach (var spctrl in langSpCtrls) {
                spctrl.SetSprite(GetSprite(spctrl.langKey));
            }
        }
    }

    public void UpdateFont() {
        // FindObjectsOfTypeAll returns every loaded Text, including inactive ones and those
        // outside targetRoots, so all of them get the language font.
        var text = Resources.FindObjectsOfTypeAll(typeof(Text));
        foreach (Object t in text) {
            Text ttext = t as Text;
            ttext.font = GetFont(gdata.Lang);
            LangTextCtrl ctrl = ttext.GetComponent<LangTextCtrl>();
            if (ctrl != null) {
                // Only Texts carrying a LangTextCtrl get a size for the language; the others keep
                // their own size.
                ttext.fontSize = ctrl.fontSize.GetFontSize(gdata.Lang);
            }
        }
    }

    public string GetText(string key) {
        string text = string.Empty;
        // An empty key returns string.Empty with no warning; an unknown key logs a warning and
        // returns null, because TryGetValue sets its out value to null on failure.
        if (key != string.Empty) {
            if (langData.TryGetValue(key, out text) == false) {
                Debug.LogWarning("Lang Key is Wrong! " + key);
            }
        }
        return text;
    }

    public Sprite GetSprite(string key) {
        Sprite sprite = null;
        // Returns null both for an empty key and for an unknown key; only the unknown key logs a
        // warning.
        if (key != string.Empty) {
            if (langSpriteData.TryGetValue(key, out sprite) == false) {
                Debug.LogWarning("Lang Key is Wrong! " + key);
            }
        }
        return sprite;
    }

    public Font GetFont(SystemLanguage lang) {
        Font font;
        // Falls back to the English font, so langFont must hold an English entry or this indexer
        // throws KeyNotFoundException.
        if (langFontData.TryGetValue(lang, out font) == false) {
            font = langFontData[SystemLanguage.English];
        }
        return font;
    }
}
