/*
 * Holds the current wave number for other code to read and set.
 */
using UnityEngine;

public class MonsterMgr : MonoBehaviour {
    public int NowWave { get; set; }
}
