/// <summary>
/// Holds build flags and a version string in one ScriptableObject created on demand.
/// </summary>
public class IdentificationSetting : ScriptableSingleton<IdentificationSetting> {
    public bool IsTest = false;
    public bool ChineseOnly = false;
    public string version = "1.0.0";

    public string GetVersion() {
        return version;
    }
}
