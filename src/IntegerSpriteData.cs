/*
 * Maps integer thresholds to sprites. Initial sorts the serialized list ascending or descending as
 * the flag says, and GetSprite returns the first entry whose threshold is at or above the queried
 * value.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class IntegerSprite {
    public int integer;
    public Sprite sprite;
}

[System.Serializable]
public class IntegerSpriteData {
    public bool ascending = true;
    [SerializeField]
    private List<IntegerSprite> spriteList = new List<IntegerSprite>();
    public void Initial(bool sort = true) {
        if (ascending) {
            spriteList.Sort(delegate(IntegerSprite a, IntegerSprite b) {
                return a.integer.CompareTo(b.integer);
            });
        } else {
            spriteList.Sort(delegate(IntegerSprite a, IntegerSprite b) {
                return -1 * a.integer.CompareTo(b.integer);
            });
        }
    }
    /// <summary>
    /// Walks the list in its current order, so Initial should run first; with ascending 10, 20, 30,
    /// a query of 15 gives 20's sprite, 35 falls back to the last entry (30), and an empty list
    /// gives null.
    /// </summary>
    public Sprite GetSprite(int integer) {
        foreach (IntegerSprite s in spriteList) {
            if (integer <= s.integer) {
                return s.sprite;
            }
        }
        if (spriteList.Count > 0) {
            return spriteList[spriteList.Count - 1].sprite;
        }
        return null;
    }
}
