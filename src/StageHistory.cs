/// <summary>
/// Serializable record of a score and star count, locked by default.
/// </summary>
[System.Serializable]
public class StageHistory {
    public int score;
    public int star;
    public bool locked = true;
}
