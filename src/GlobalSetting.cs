public class GlobalSetting : ScriptableSingleton<GlobalSetting> {
    // A SystemLanguage number; 10 is English.
    public int DefaultLanguage = 10;
    public int InterstitialCount = 3;
    // The normal rows of stage.csv; the story ends with the last of them.
    public int NormalStageCount = 3;
    public int StoryEndStage = 3;
}
