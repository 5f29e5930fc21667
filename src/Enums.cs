/// <summary>
/// Named sets shared across the game. The achievement and history record values also serve as list
/// indices in GameSaveData.
/// </summary>
public enum PlayMode {
    Normal,
    Challenge,
}

public enum AudioChannel {
    BGM,
    Sound,
    Any,
}

public enum RewardType {
    Normal,
    DropCoin,
    AmmoDiscount,
}

// The order of InGameMgr.UpdateAchieveHistory; GameSaveData maps each to its record by position.
public enum AchievementType {
    /// <summary>
    /// A new achievement also needs an entry at the same position in GameSaveData.relatedRecords.
    /// </summary>
    BigSpender,
    Thankyou,
    StarsCollector,
    Veteran,
    Survivor,
    RiseUp,
    Shootthemup,
    GrenadeDozer,
    NukeDozer,
    MineDozer,
    PistolMaster,
    ShotgunMaster,
    MachinegunMaster,
    MinigunMaster,
    GrenadeMaster,
    NukeMaster,
    TacticalmineMaster,
    GateHPMaster,
    Terminator,
    KillingMachine,
    HorseHunter,
    AlpacaHunter,
    BearHunter,
    RabbitHunter,
    IronBreaker,
}

// Saved by position: add new records at the end.
public enum HistoryRecordType {
    CoinSpend,
    IAPCount,
    StarCount,
    WinCount,
    /// <summary>
    /// No achievement maps to GameOverCount in GameSaveData.relatedRecords.
    /// </summary>
    GameOverCount,
    ChallengeWaveBest,
    UpgradeCount,
    WeaponUnlockCount,
    UseGrenadeCount,
    UseNukeCount,
    UseTacticalmineCount,
    PistolUpgradeLv,
    ShotgunUpgradeLv,
    MachinegunUpgradeLv,
    MinigunUpgradeLv,
    GrenadeUpgradeLv,
    NukeUpgradeLv,
    TacticalmineUpgradeLv,
    GateHPUpgradeLv,
    CriticalKillCount,
    MonsterKillCount,
    BigHorseKillCount,
    BigAlpacaKillCount,
    BigBearKillCount,
    BigRabbitKillCount,
    BigIronKillCount,
}
