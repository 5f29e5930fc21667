/*
 * Holds one wave's pop-group names, split from a space-separated string. Repeated spaces give no
 * empty names, and duplicates are kept in order.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class WaveConfig {
    [SerializeField, ReadOnly]
    List<string> popGroups;
    public List<string> PopGroups {
        get { return popGroups; }
        private set { popGroups = value; }
    }

    // Pop-group names split by spaces.
    public WaveConfig(string groups) {
        popGroups = new List<string>(groups.Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries));
    }
}
