/*
 * Builds one row of the popgroup table: a name and its sections, each section a list of monster
 * names.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class PopGroupConfig : IConfig {
    [SerializeField, ReadOnly]
    string name;
    public string Name {
        get { return name; }
        private set { name = value; }
    }

    [SerializeField, ReadOnly]
    List<List<string>> sections = new List<List<string>>();
    public List<List<string>> Sections {
        get { return sections; }
        private set { sections = value; }
    }

    public bool CheckField(string[] header) {
        return Common.ContainsAll(header, true, new string[] { "name", "sections" });
    }

    /// <summary>
    /// Sections are split by ';' and the monster names in one by spaces, since names hold '_':
    /// "horse horse;e_ironbearbig" gives two sections.
    /// </summary>
    public bool SetConfig(Dictionary<string, string> d) {
        name = Common.StringParse(d["name"], string.Empty);
        // A blank name rejects the row.
        if (name.Length > 0) {
            // Replaced, never appended to, so a config filled twice keeps only the second row's
            // sections.
            sections = new List<List<string>>();
            // Empty pieces are dropped, so "a;;b;" gives two sections.
            foreach (string section in Common.StringParse(d["sections"], string.Empty).Split(new char[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries)) {
                sections.Add(new List<string>(section.Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries)));
            }
            return true;
        }
        return false;
    }
}
