[System.Serializable]
public class WeaponData {
    public WeaponConfig cfg;
    public int loadedBullet;
    public int remainBullet;
    public bool unlock;

    /// <summary>
    /// A weapon without a magazine (LoadedMax below 0) keeps all its ammo in loadedBullet.
    /// </summary>
    public void AddBullet(int count, bool toLoaded) {
        if (toLoaded || cfg.LoadedMax < 0) {
            loadedBullet += count;
        } else {
            remainBullet += count;
        }
    }
}
