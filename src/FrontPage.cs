using UnityEngine;
using System.Collections.Generic;

public class FrontPage : MonoSingleton<FrontPage> {
    public Dictionary<string, WeaponData> allWeapons = new Dictionary<string, WeaponData>();

    void Awake() {
        InitialProxy.Instance.Initial();
        allWeapons = WeaponMgr.BuildWeapons();
        // Leaving the game scene turns the store's listener off; the coin rows here need it.
        IABManager.Instance.enabled = true;
    }

    public void OnUnlockWeapon(string weapon) {
        WeaponData data;
        if (allWeapons.TryGetValue(weapon, out data)) {
            data.unlock = true;
        } else {
            Log.W("OnUnlockWeapon error: " + weapon);
        }
    }
}
