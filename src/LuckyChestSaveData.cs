/// <summary>
/// Chest save data that also stores the lucky chest's reward array.
/// </summary>
public class LuckyChestSaveData:ChestSaveData{
    public LevelReward[] rewards;
}
