/*
 * Sound and music switches stored under their own PlayerPrefs keys, outside the GameData JSON.
 * Each switch reads as on until first set. Any nonzero value counts as on, and each set writes to
 * storage at once.
 */
using UnityEngine;

public static class GamePrefs {
    public static bool SoundSwitch {
        get { return PlayerPrefs.GetInt("SoundSwitch", 1) != 0; }
        set { Set("SoundSwitch", value); }
    }

    public static bool MusicSwitch {
        get { return PlayerPrefs.GetInt("MusicSwitch", 1) != 0; }
        set { Set("MusicSwitch", value); }
    }

    static void Set(string key, bool on) {
        PlayerPrefs.SetInt(key, on ? 1 : 0);
        PlayerPrefs.Save();
    }
}
