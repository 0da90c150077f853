/// <summary>
/// Keeps a lucky chest's id and rewards inside a LuckyChestSaveData. GetSaveData hands out that
/// same live object, and ApplySaveData replaces it with the given one rather than copying it. The
/// rewards property copies the array into a new list on get and turns the list back into an array
/// on set.
/// </summary>
public class LuckyChestData : ChestData {
    private LuckyChestSaveData _luckySaveData;
    public LuckyChestData() {
        _luckySaveData = new LuckyChestSaveData();
        rewards = new System.Collections.Generic.List<LevelReward>();
    }

    public LuckyChestData(LuckyChestSaveData save) {
        _luckySaveData = new LuckyChestSaveData();
        rewards = new System.Collections.Generic.List<LevelReward>();
        ApplySaveData(save);
    }

    public LuckyChestData(string id, System.Collections.Generic.List<int> rewQtys, System.Collections.Generic.List<string> rewStrId) {
        _luckySaveData = new LuckyChestSaveData();
        this.id = id;
        this.rewards = new System.Collections.Generic.List<LevelReward>();
        // Because the getter returns a copy, each reward is added to a fetched list that is then
        // assigned back. rewQtys and rewStrId are paired by index.
        for (int i = 0; i < rewQtys.Count; i++) {
            var list = this.rewards;
            list.Add(new LevelReward(rewQtys[i], rewStrId[i]));
            this.rewards = list;
        }
    }

    public override string id {
        get {
            return _luckySaveData.id;
        }
        set {
            _luckySaveData.id = value;
        }
    }

    public System.Collections.Generic.List<LevelReward> rewards {
        get {
            return new System.Collections.Generic.List<LevelReward>(_luckySaveData.rewards);
        }
        set {
            _luckySaveData.rewards = value.ToArray();
        }
    }

    public override ChestSaveData GetSaveData() {
        return _luckySaveData;
    }

    public override void ApplySaveData(ChestSaveData save) {
        if (save is LuckyChestSaveData) {
            _luckySaveData = save as LuckyChestSaveData;
        }
        else {
            // Any other save type throws, so a LuckyChestData never holds non-lucky save data.
            throw new UnityEngine.UnityException("LuckyChestData recieved wrong arguments in ApplySaveData: typeof(save) = " + save.GetType());
        }
    }
}
