/*
 * Tracks weapons for one game. InitialWeapon builds the weapon table from the global config and
 * save data, zeroes the usage counters and starts timing the first weapon. CalcEquipWeaponTime
 * then credits the elapsed time to the weapon being switched away from, and AddBullet forwards
 * ammo to one weapon.
 */
using UnityEngine;
using System.Collections.Generic;

public class WeaponMgr : MonoSingleton<WeaponMgr> {
    public Dictionary<string, WeaponData> allWeapons = new Dictionary<string, WeaponData>();
    public Dictionary<string, float> equipWeaponTime = new Dictionary<string, float>();
    public int useGrenadeCount, useNukeCount, useTacticalmineCount, hitWithCritical, hitWithNoCritical;

    [SerializeField, ReadOnly]
    string equipWeapon = string.Empty;
    [SerializeField, ReadOnly]
    float equipStartTime = 0;

    /// <summary>
    /// Unlock flags are set from GameData before LoadBullet fills in the ammo.
    /// </summary>
    public static Dictionary<string, WeaponData> BuildWeapons() {
        GameData gdata = GameData.Instance;
        var weapons = new Dictionary<string, WeaponData>();
        foreach (var kv in GlobalConfig.Instance.GetAllWeapon()) {
            weapons[kv.Key] = new WeaponData { cfg = kv.Value, unlock = gdata.IsWeaponUnlock(kv.Key) };
        }
        gdata.LoadBullet(weapons);
        return weapons;
    }

    public void InitialWeapon() {
        allWeapons = BuildWeapons();
        useGrenadeCount = useNukeCount = useTacticalmineCount = hitWithCritical = hitWithNoCritical = 0;
        equipWeaponTime.Clear();
        equipWeapon = string.Empty;
        foreach (string weapon in allWeapons.Keys) {
            // The first key in the dictionary's enumeration order becomes the starting weapon.
            // With no weapons, the name stays empty.
            if (equipWeapon.Length == 0) {
                equipWeapon = weapon;
            }
            equipWeaponTime[weapon] = 0;
        }
        equipStartTime = Time.time;
    }

    public void UpdateUnlockStatus() {
        foreach (var kv in allWeapons) {
            kv.Value.unlock = GameData.Instance.IsWeaponUnlock(kv.Key);
        }
    }

    public void CalcEquipWeaponTime(string next) {
        // Equipped at 10 s and switched at 25 s adds 15 s to the old weapon. An empty or unknown
        // current name records nothing, and Time.time is scaled, so time spent at timeScale 0
        // doesn't count.
        if (equipWeaponTime.ContainsKey(equipWeapon)) {
            equipWeaponTime[equipWeapon] += Time.time - equipStartTime;
        }
        equipWeapon = next;
        equipStartTime = Time.time;
    }

    public void AddBullet(string weapon, int count, bool toLoaded) {
        // Throws KeyNotFoundException for a weapon that is not in allWeapons.
        allWeapons[weapon].AddBullet(count, toLoaded);
    }
}
