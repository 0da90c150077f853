/// <summary>
/// Pairs a monster's current and maximum rarity; the int constructor casts raw numbers straight to
/// the enum with no range check.
/// </summary>
public struct RarityPair
{
    public MonsterData.Rarity cur_rarity;
    public MonsterData.Rarity max_rarity;

    public RarityPair(MonsterData.Rarity cur_rar, MonsterData.Rarity max_rar)
    {
        this.cur_rarity = cur_rar;
        this.max_rarity = max_rar;
    }

    public RarityPair(int cur_rar, int max_rar)
    {
        this.cur_rarity = (MonsterData.Rarity)cur_rar;
        this.max_rarity = (MonsterData.Rarity)max_rar;
    }

}
