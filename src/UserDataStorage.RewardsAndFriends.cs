/*
 * Credits and debits the static player balances from level results, unlocks, daily, tournament and
 * PvP rewards, and keeps lists of friend ids. ApplyReward is the hub: unlock, daily, level and
 * tournament paths all end in it, while ApplyResource and SpendResource change the same balances
 * keyed by ResourceType. End-of-level checks compare ArmyInBeginLevel, a list of monster copies
 * with stored level, Exp and health, against GetCurrentArmy() by real_id to judge losses and roll
 * back experience. Server rewards are read from lists on dataobj, and RemoveRemoteReward trims
 * those lists and queues copies in RewardsWaitingForAccept. When GameSettings.USE_SERVER is off,
 * locally built lists are returned instead.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using Ionic.Zlib;
using System.Collections.Generic;
#pragma warning disable 618

public partial class UserDataStorage
{
    public static void ResetBuffsAndHealth()
    {
		List<MonsterData> army = GetCurrentArmy();
        for (int i = 0; i < army.Count; i++)
        {
            army[i].ResetBuffsAndHealth();
        }
    }

    /// <summary>
    /// Rolls back every monster listed in ArmyInBeginLevel, survivors included, to its stored level
    /// and Exp; ResetDeadMonstersExpOnLevelEnd does the same only for monsters that are gone.
    /// </summary>
    public static void ResetAllMonstersLevelExp()
    {
        // Restore former levels and exp to monsters
        for (int i = 0; i < UserDataStorage.ArmyInBeginLevel.Count; i++)
        {
            UserDataStorage.ResetMonsterLevelExp(UserDataStorage.ArmyInBeginLevel[i]);
        }
    }

    /// <summary>
    /// A monster counts as dead when its real_id from ArmyInBeginLevel no longer appears in
    /// GetCurrentArmy(); only those are rolled back, so survivors keep the level and Exp they
    /// earned.
    /// </summary>
    public static void ResetDeadMonstersExpOnLevelEnd()
    {
		List<MonsterData> lastArmy = UserDataStorage.GetCurrentArmy();
        for (int i = 0; i < UserDataStorage.ArmyInBeginLevel.Count; i++)
        {
            MonsterData mon = UserDataStorage.ArmyInBeginLevel[i];
            // Find returns null when nothing matches, and that null is the dead test.
            bool wasDead = lastArmy.Find(army_mon => army_mon.real_id == mon.real_id) == null;
            if (wasDead)
            {
                UserDataStorage.ResetMonsterLevelExp(mon);
            }
        }
    }

    /// <summary>
    /// Multiplayer levels are never counted as lost. Otherwise the level is lost when the surviving
    /// share of starting health is at or below Constants.ARMY_HEALTH_FOR_LOST, boundary included.
    /// </summary>
    public static bool ShouldCountLevelAsLost()
    {
        if(FieldController.isMultiplayer)
            return false;
        
		float armyHealth = GetArmyHPProcent();
        return armyHealth <= Constants.ARMY_HEALTH_FOR_LOST;
    }

    /// <summary>
    /// Returns surviving health over starting health as a fraction, not a percentage. Each monster
    /// in ArmyInBeginLevel adds its stored health to the denominator; its live counterpart, matched
    /// by real_id, adds its current health to the numerator only if still in the army. Both values
    /// are truncated to int first. Example: starting 100 and 50, one survivor at 30.7 gives 30 /
    /// 150 = 0.2.
    /// </summary>
    public static float GetArmyHPProcent()
    {
        float armyHP = 0;
        float armyHPInSessionEnd = 0;
		List<MonsterData> lastArmy = UserDataStorage.GetCurrentArmy();
        for (int i = 0; i < UserDataStorage.ArmyInBeginLevel.Count; i++)
        {
            MonsterData startMon = ArmyInBeginLevel[i];

            armyHP += (int)startMon.health;
            MonsterData lastMon = lastArmy.Find(mon => mon.real_id == startMon.real_id);
            if (lastMon != null)
            {
                float lastMonHealth = (int)lastMon.health;
                armyHPInSessionEnd += lastMonHealth;
            }
        }
        return armyHPInSessionEnd / armyHP;
    }

    /// <summary>
    /// Looks up the live monster by real_id and copies level and Exp from the given copy onto it;
    /// when no live monster has that id nothing changes. UpdateForNewLevel runs after both fields
    /// are set so it sees the restored values.
    /// </summary>
    public static void ResetMonsterLevelExp(MonsterData monsterInBeginLevel)
    {
        MonsterData mon = GetMonsterByRealId(monsterInBeginLevel.real_id);
        if (mon != null)
        {
            mon.level = monsterInBeginLevel.level;
            mon.Exp = monsterInBeginLevel.Exp;
            mon.UpdateForNewLevel();
        }
    }

    /// <summary>
    /// Returns a reward only once the level MapLevelDataObscured.UNLOCK_FIRST_VICTORY_OF_DAY_LEVEL
    /// is completed and the last victory was on an earlier local calendar day or at least 24 hours
    /// ago; otherwise null. It reads lastVictoryTime but does not update it, so repeated calls keep
    /// returning a reward until that field changes elsewhere.
    /// </summary>
    public static LevelReward TryGetFirstVictoryOfDayReward()
    {
        LevelReward firstWinReward = null;
        System.TimeSpan timeSinceLastVictory = System.DateTime.Now - UserDataStorage.dataobj.lastVictoryTime;
        bool firstVictoryOfDayLevelCompleted = LevelCompleted(MapLevelDataObscured.UNLOCK_FIRST_VICTORY_OF_DAY_LEVEL);
        bool hasPassedRms24hour = timeSinceLastVictory.TotalHours >= 24;
        // Comparing dates means a victory at 23:00 yesterday already allows the reward at 01:00
        // today, only two hours later.
        bool isLastVictoryOlderThanToday = UserDataStorage.dataobj.lastVictoryTime.Date != System.DateTime.Today;
        if (firstVictoryOfDayLevelCompleted)
        {
            if (isLastVictoryOlderThanToday || hasPassedRms24hour)
            {
                firstWinReward = new LevelReward(
                    Constants.FIRST_VICTORY_REWARD_COUNT,
                    Constants.FIRST_VICTORY_REWARD_TYPE,
                    false
                );
                firstWinReward.description = Localization.instance.Get("#first_victory_of_day_descr");
                firstWinReward.title = Localization.instance.Get("#first_victory_of_day_title");
            }

        }
        return firstWinReward;

    }

    /// <summary>
    /// Takes each chest's reward.quantity back off the matching balance; only GOLD, GEMS, ENERGY,
    /// ESSENCE and RAGE are handled, and every other type is left alone.
    /// </summary>
    public static void ResetChestRewards(List<ChestData> chests)
    {
        for (int i = 0; i < chests.Count; i++)
        {
            LevelReward reward = chests[i].reward;
            switch (reward.Type)
            {
                case LevelReward.RewardType.GOLD:
                    Gold = Gold - reward.quantity;
                    break;
                case LevelReward.RewardType.GEMS:
                    Gems = Gems - reward.quantity;
                    break;
                case LevelReward.RewardType.ENERGY:
                    Energy = Energy - reward.quantity;
                    break;
                case LevelReward.RewardType.ESSENCE:
                    Essence = Essence - reward.quantity;
                    break;
                case LevelReward.RewardType.RAGE:
                    Rage = Rage - reward.quantity;
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Carries out one unlock according to its type. The meaning of unlocked.id depends on that
    /// type: a tile id for ARMY_SLOT, the new maximum for MAX_ENERGY and an increment for
    /// MAX_FRIENDS_COUNT. FRIENDS_SLOT changes nothing here.
    /// </summary>
    public static void ApplyUnlockItem(UnlockItem unlocked)
    {
        switch (unlocked.type)
        {
            case UnlockItem.UnlockType.ARMY_SLOT:

                // The tile position is resolved from unlocked.id among ArmyTiles before that tile
                // is unlocked.
                Vector2 unlock_tile = UnlockTilesDataHelper.GetUnlockTileById(unlocked.id, ArmyTiles);

                UnlockNewTile(unlock_tile);
                break;
            case UnlockItem.UnlockType.FRIENDS_SLOT:
                break;
            case UnlockItem.UnlockType.RESERVE_COLUMN:
                // Each unlocked column adds Constants.ITEMS_IN_COLUMN backpack slots.
                UserDataStorage.BackPackMaxCount += Constants.ITEMS_IN_COLUMN;
                break;
            case UnlockItem.UnlockType.REWARD:
                // Gem rewards are reported with the RANK_UP reason and the unlock level before
                // ApplyReward changes the balance.
                if(unlocked.reward.Type == LevelReward.RewardType.GEMS)
                {
                    int gems_to_add = unlocked.reward.quantity;
                    string gems_amount = gems_to_add.ToString();
                    JalviRo.changeGemsAddNew(GemsCommitReasons.RANK_UP, unlocked.level.ToString(), string.Empty, gems_amount, string.Empty);
                }
                UserDataStorage.ApplyReward(unlocked.reward, true);
                break;
            case UnlockItem.UnlockType.MAX_ENERGY:
                // Sets rather than adds: id becomes the new maximum.
                UserDataStorage.SetMaxEnergy(unlocked.id);
                break;
            case UnlockItem.UnlockType.UNLOCK_ITEM:
                foreach (ItemData item in unlocked.unlockItems)
                {
                    UserDataStorage.ItemUnlock(item);
                }
                break;
            case UnlockItem.UnlockType.UPGRADE_ITEM:
                foreach (ItemData item in unlocked.unlockItems)
                {
                    // price is truncated to int and passed as the buy-count change for every
                    // listed item.
                    UserDataStorage.ItemBuyCountChange(item, (int)unlocked.price);
                }
                break;
            case UnlockItem.UnlockType.MAX_FRIENDS_COUNT:
                // Adds id as a count, unlike MAX_ENERGY, which replaces its value.
                UserDataStorage.MaxFriendsCount += unlocked.id;
                break;
        }
    }

    /// <summary>
    /// Set a new max amount of Energy available for player.
    /// </summary>
    public static void SetMaxEnergy(float newMaxEnergy)
    {
        UserDataStorage.MaxEnergy = newMaxEnergy;
    }

    /// <summary>
    /// Applies one daily reward, drops it and every other queued daily reward with the same
    /// count_days, then saves. The received flag is cleared first, gems are reported before being
    /// credited, and the server acceptance call is made only when USE_SERVER is on.
    /// </summary>
    public static void ApplyDailyReward(RemoteRewardData reward)
    {
        UserDataStorage.HasDailyBonusRecievedFromServer = false;

        if (reward.reward.Type == LevelReward.RewardType.GEMS)
        {
            int gems_to_add = reward.reward.quantity;
            string gems_amount = gems_to_add.ToString();
            JalviRo.changeGemsAddNew(GemsCommitReasons.REWARDS, reward.id.ToString(), string.Empty, gems_amount, string.Empty);
        }

        UserDataStorage.ApplyReward(reward.reward, true);

        if (GameSettings.USE_SERVER)
        {
            JalviRo.AcceptReward(reward);
        }

        int i;
        // Walks backwards so RemoveAt never shifts an unvisited entry into the current index; a
        // forward loop would skip the entry after each removal.
        for (i = dataobj.daily_rewards.Count - 1; i > -1; i--)
        {
            if (dataobj.daily_rewards[i].count_days == reward.count_days)
            {
                dataobj.daily_rewards.RemoveAt(i);
            }
        }
        // Saving last means the stored data holds both the credit and the trimmed list.
        SaveCurrentUserData(null, true, false);
    }

    /// <summary>
    /// Records the reward in CollectedAfterLevelRewards before crediting it, so that list holds
    /// every level reward applied through here.
    /// </summary>
    public static void ApplyLevelReward(LevelReward reward)
    {
        Debug.LogWarning("ApplyLevelReward " + reward.ToString());
        CollectedAfterLevelRewards.Add(reward);
        UserDataStorage.ApplyReward(reward, true);  
    }
    
    /// <summary>
    /// Only records the monster; nothing is credited or placed in the army or backpack here.
    /// </summary>
    public static void AddCapturedMonster(MonsterData monData)
    {
        CapturedAfterLevelMonsters.Add(monData);
    }

    /// <summary>
    /// Reads reward.RewardQuantity once and adds it to the balance or collection that matches
    /// reward.Type. A zero count is logged with sector, location and level when a current level is
    /// known, but processing goes on, so types such as RECIPE that ignore the count still take
    /// effect. sendQuest is passed only to AddItemCount. Types without a case, such as INFLUENCE,
    /// change nothing here.
    /// </summary>
    public static void ApplyReward(LevelReward reward, bool sendQuest = true)
    {
        int rew_count = reward.RewardQuantity;

        if(rew_count == 0)
        {
            if(UserDataStorage.currentLevel != null && UserDataStorage.currentLevel.mapLevel != null)
            {
                MapLevelDataObscured level_data = UserDataStorage.currentLevel.mapLevel;
                Debug.LogError("Reward quantity " + reward.reward_id + " is 0! Sector: " + level_data.sector_id + ", Location: " + level_data.location_id + ", Level: " + level_data.level_id);
            }
        }

        switch (reward.Type)
        {
            case LevelReward.RewardType.GOLD:
                Gold += rew_count;
                break;
            case LevelReward.RewardType.STATUE:
                // Statue rewards pick their counter by reward_id compared in lower case, so
                // "Statue_1" also matches; any id other than statue_1 to statue_5 credits nothing.
                switch (reward.reward_id.ToLower())
                {
                    case "statue_1":
                        Statue_1 += rew_count;
                        break;
                    case "statue_2":
                        Statue_2 += rew_count;
                        break;
                    case "statue_3":
                        Statue_3 += rew_count;
                        break;
                    case "statue_4":
                        Statue_4 += rew_count;
                        break;
                    case "statue_5":
                        Statue_5 += rew_count;
                        break;
                }
                break;
            // COIN and GOLD both credit Gold.
            case LevelReward.RewardType.COIN:
                Gold += rew_count;
                break;
            case LevelReward.RewardType.GEMS:
                Gems += rew_count;
                Debug.LogError("ApplyReward gems " + rew_count);
                break;
            case LevelReward.RewardType.ENERGY:
                Energy += rew_count;
                break;
            case LevelReward.RewardType.ESSENCE:
                Essence += rew_count;
                break;
            case LevelReward.RewardType.ESSENCE_BLUE:
                EssenceBlue += rew_count;
                break;
            case LevelReward.RewardType.ESSENCE_GOLD:
                EssenceGold += rew_count;
                break;
            case LevelReward.RewardType.ESSENCE_GREEN:
                EssenceGreen += rew_count;
                break;
            case LevelReward.RewardType.ESSENCE_RED:
                EssenceRed += rew_count;
                break;
            case LevelReward.RewardType.LUCKY_GEMS:
                LuckyGems += rew_count;
                break;
            case LevelReward.RewardType.RAGE:
                Rage += rew_count;
                break;
            case LevelReward.RewardType.EXP:
                Exp += rew_count;
                break;
            case LevelReward.RewardType.PALPOINTS:
                PallPoints += rew_count;
                break;
            case LevelReward.RewardType.WOOD:
                Wood += rew_count;
                break;
            case LevelReward.RewardType.CONTRIBUTION:
                Contribution += rew_count;
                break;
            case LevelReward.RewardType.STONE:
                Stones += rew_count;
                break;
            case LevelReward.RewardType.GLORY:
                Glory += rew_count;
                break;
            case LevelReward.RewardType.ITEM:
                // Items are keyed by item_reward_id; the count and sendQuest are passed through.
                AddItemCount(reward.item_reward_id, rew_count, false, sendQuest);
                break;
                
			case LevelReward.RewardType.MONSTER:
                // One monster per unit of the count, each fetched by item_reward_id and given
                // inborn modifiers before going to the backpack; a count of 3 places three
                // monsters.
                for (int i = 1; i <= rew_count; i++)
                {
                    MonsterData monster = MonsterDataHelper.GetMonsterDataById(reward.item_reward_id);
                    // is_elite takes precedence over is_megaevolve: elite rewards build the full
                    // modifier with elite mods and without mega mods, mega-evolve rewards use the
                    // defaults.
                    if (reward.is_elite)
                    {
                        InbornModifierObscured inbornMegaFull = monster.CreateFullMegaEvolveInbornModifier(includeMegaMods: false, includeEliteMods: true);
                        monster.ApplyInbornModifiers(inbornMegaFull);
                    }
                    else if (reward.is_megaevolve)
                    {
                        InbornModifierObscured inbornMegaFull = monster.CreateFullMegaEvolveInbornModifier();
                        monster.ApplyInbornModifiers(inbornMegaFull);
                    }
                    PlaceMonsterToBackpack(monster);
                }
                // The check, sort and save run once after the loop, not once per monster.
                JalviRo.CheckLostAndClonnedMonsters(rew_count);

                SortMonstersInBackpack();
                SaveUserMonstersToSaveData();
                break;
            case LevelReward.RewardType.RECIPE:
			case LevelReward.RewardType.WARLORD_RECIPE:
                // The recipe is taken from the reward itself; the count is not used.
                AddMonsterRecipe(reward.GetRecipedMonsterId());
                break;
            case LevelReward.RewardType.FRIENDSLOT:
                UserDataStorage.MaxFriendsCount += rew_count;
                break;

            case LevelReward.RewardType.holiday_resource:
                UserDataStorage.holidayResource += rew_count;
            break;
        }
        // Each type credited with a nonzero count is recorded once; zero-count rewards are not
        // recorded.
        if (rew_count != 0 && !AcceptedRewardTypes.Contains(reward.Type))
        {
            AcceptedRewardTypes.Add(reward.Type);
        }
    }
    
    /// <summary>
    /// Maps a reward type to a resource type. COIN and GOLD both map to COINS, and every type
    /// without a case, including EXP, ITEM, MONSTER, STATUE and PALPOINTS, gives NO_TYPE.
    /// </summary>
    public static ResourceType GetResourceByRewardType(LevelReward.RewardType reward)
    {
        switch (reward)
        {
            case LevelReward.RewardType.ENERGY:
                return ResourceType.ENERGY;
            case LevelReward.RewardType.ESSENCE:
                return ResourceType.ESSENCE;
            case LevelReward.RewardType.ESSENCE_BLUE:
                return ResourceType.ESSENCE_BLUE;
            case LevelReward.RewardType.ESSENCE_GOLD:
                return ResourceType.ESSENCE_GOLD;
            case LevelReward.RewardType.ESSENCE_GREEN:
                return ResourceType.ESSENCE_GREEN;
            case LevelReward.RewardType.ESSENCE_RED:
                return ResourceType.ESSENCE_RED;
            case LevelReward.RewardType.LUCKY_GEMS:
                return ResourceType.LUCKY_GEMS;
            case LevelReward.RewardType.COIN:
                return ResourceType.COINS;
            case LevelReward.RewardType.GOLD:
                return ResourceType.COINS;
            case LevelReward.RewardType.GEMS:
                return ResourceType.GEMS;
            case LevelReward.RewardType.RAGE:
                return ResourceType.RAGE;
            case LevelReward.RewardType.WOOD:
                return ResourceType.WOOD;
            case LevelReward.RewardType.STONE:
                return ResourceType.STONE;
            case LevelReward.RewardType.GLORY:
                return ResourceType.GLORY;
            case LevelReward.RewardType.INFLUENCE:
                return ResourceType.INFLUENCE;
            case LevelReward.RewardType.CONTRIBUTION:
                return ResourceType.CONTRIBUTION;
            case LevelReward.RewardType.holiday_resource:
                return ResourceType.holiday_resource;
            default:
                return ResourceType.NO_TYPE;
        }
    }

    /// <summary>
    /// Adds count to the balance for type, with COINS crediting Gold. LUCKY_GEMS, INFLUENCE and
    /// NO_TYPE have no case and change nothing.
    /// </summary>
    public static void ApplyResource(ResourceType type, int count) 
	{
        switch (type)
        {
            case ResourceType.COINS:
                Gold += count;
                break;
            case ResourceType.GEMS:
                Gems += count;
                Debug.Log("ApplyResource gems " + count);
                break;
            case ResourceType.ENERGY:
                Energy += count;
                break;
            case ResourceType.ESSENCE:
                Essence += count;
                break;
            case ResourceType.ESSENCE_BLUE:
                EssenceBlue += count;
                break;
            case ResourceType.ESSENCE_GOLD:
                EssenceGold += count;
                break;
            case ResourceType.ESSENCE_GREEN:
                EssenceGreen += count;
                break;
            case ResourceType.ESSENCE_RED:
                EssenceRed += count;
                break;
            case ResourceType.RAGE:
                Rage += count;
                break;
            case ResourceType.PAL_POINTS:
                PallPoints += count;
                break;
            case ResourceType.WOOD:
                Wood += count;
                break;
            case ResourceType.STONE:
                Stones += count;
                break;
            case ResourceType.GLORY:
                Glory += count;
                break;
            case ResourceType.STATUE_1:
                Statue_1 += count;
                break;
            case ResourceType.STATUE_2:
                Statue_2 += count;
                break;
            case ResourceType.STATUE_3:
                Statue_3 += count;
                break;
            case ResourceType.STATUE_4:
                Statue_4 += count;
                break;
            case ResourceType.STATUE_5:
                Statue_5 += count;
                break;
            case ResourceType.CONTRIBUTION:
                UserDataStorage.Contribution += count;
                break;
            case ResourceType.holiday_resource:
                UserDataStorage.holidayResource += count;
                break;
        }

    }

    /// <summary>
    /// Subtracts count from the balance for type with no check of its own that the balance covers
    /// it, so a negative count adds. Types without a case, such as INFLUENCE, are ignored.
    /// </summary>
    public static void SpendResource(ResourceType type, int count)
    {
        switch (type)
        {
            case ResourceType.COINS:
                Gold -= count;
                break;
            case ResourceType.GEMS:
                Gems -= count;
                break;
            case ResourceType.ENERGY:
                Energy -= count;
                break;
            case ResourceType.ESSENCE:
                Essence -= count;
                break;
            case ResourceType.ESSENCE_BLUE:
                EssenceBlue -= count;
                break;
            case ResourceType.ESSENCE_GOLD:
                EssenceGold -= count;
                break;
            case ResourceType.ESSENCE_GREEN:
                EssenceGreen -= count;
                break;
            case ResourceType.ESSENCE_RED:
                EssenceRed -= count;
                break;
            case ResourceType.LUCKY_GEMS:
                LuckyGems -= count;
                break;
            case ResourceType.STATUE_1:
                Statue_1 -= count;
                break;
            case ResourceType.STATUE_2:
                Statue_2 -= count;
                break;
            case ResourceType.STATUE_3:
                Statue_3 -= count;
                break;
            case ResourceType.STATUE_4:
                Statue_4 -= count;
                break;
            case ResourceType.STATUE_5:
                Statue_5 -= count;
                break;
            case ResourceType.CONTRIBUTION:
                UserDataStorage.Contribution -= count;
                break;
            case ResourceType.RAGE:
                Rage -= count;
                break;
            case ResourceType.PAL_POINTS:
                PallPoints -= count;
                break;
            case ResourceType.WOOD:
                Wood -= count;
                break;
            case ResourceType.STONE:
                Stones -= count;
                break;
            case ResourceType.GLORY:
                Glory -= count;
                break;
            case ResourceType.holiday_resource:
                UserDataStorage.holidayResource -= count;
                break;
        }
    }


#region Rewards from server
    /// <summary>
    /// With USE_SERVER on, merges social, rating, vip and custom rewards from dataobj, skipping
    /// null lists, then reverses the whole list so the last custom entry comes first and the first
    /// social entry last. Entries for which JalviRo.RewardIsAccepting returns true are dropped. The
    /// result is a new list, so removing from it leaves the dataobj lists as they are. With
    /// USE_SERVER off, FakeRewards() is returned.
    /// </summary>
    public static List<RemoteRewardData> GetRewardsFromServer()
    {
        if (GameSettings.USE_SERVER)
        {
            List<RemoteRewardData> rewards = new List<RemoteRewardData>();
            if (UserDataStorage.dataobj.social_rewards != null)
            {
                rewards.AddRange(UserDataStorage.dataobj.social_rewards);
            }
            if (UserDataStorage.dataobj.rating_rewards != null)
            {
                rewards.AddRange(UserDataStorage.dataobj.rating_rewards);
            }
            if (UserDataStorage.dataobj.vip_rewards != null)
            {
                rewards.AddRange(UserDataStorage.dataobj.vip_rewards);
            }
            if (UserDataStorage.dataobj.custom_rewards != null)
            {
                rewards.AddRange(UserDataStorage.dataobj.custom_rewards);
            }

            rewards.Reverse();
            rewards.RemoveAll(rew => JalviRo.RewardIsAccepting(rew));
            return rewards;
        }
        else
        {
            return FakeRewards();
        }

    }

    /// <summary>
    /// Records that remote_reward was applied and reports whether it is finished. For rewards that
    /// accept part payment, RewardQuantity is subtracted from quantity: quantity 10 with
    /// RewardQuantity 4 leaves 6, not fully applied, so the entry stays listed. Other rewards count
    /// as fully applied at once. Finished entries are removed from the dataobj list for their type.
    /// </summary>
    public static bool RemoveRemoteReward(RemoteRewardData remote_reward)
    {
        // The clone is taken before quantity is reduced, so copies queued in
        // RewardsWaitingForAccept keep the quantity the reward had on entry.
        RemoteRewardData remoteReward = remote_reward.Clone();
        bool fullyApplied = true;
        if (remote_reward.reward.CanAcceptPartReward())
        {
            remote_reward.reward.quantity -= remote_reward.reward.RewardQuantity;
            fullyApplied = remote_reward.reward.quantity <= 0;
        }

        switch (remote_reward.type)
        {
            case RemoteRewardType.rating:
                if (fullyApplied)
                {
                    UserDataStorage.dataobj.rating_rewards.Remove(remote_reward);
                }
                break;
            case RemoteRewardType.vip:
            case RemoteRewardType.redeem:
                if (fullyApplied)
                {
                    UserDataStorage.dataobj.vip_rewards.Remove(remote_reward);
                }
                break;
            case RemoteRewardType.custom:
                // A custom reward found in vip_rewards is handled like a vip one and is not
                // queued; otherwise it leaves custom_rewards when finished and is queued even when
                // only partly applied.
                if (UserDataStorage.dataobj.vip_rewards.Contains(remote_reward))
                {
                    if (fullyApplied)
                    {
                        UserDataStorage.dataobj.vip_rewards.Remove(remote_reward);
                    }
                }
                else
                {
                    if (fullyApplied)
                    {
                        UserDataStorage.dataobj.custom_rewards.Remove(remote_reward);
                    }
                    RewardsWaitingForAccept.Add(remoteReward);
                }
                break;
            case RemoteRewardType.social:
                if (fullyApplied)
                {
                    UserDataStorage.dataobj.social_rewards.Remove(remote_reward);
                }
                // Social rewards are queued on every call, partial or not; rating, vip and redeem
                // rewards never are.
                RewardsWaitingForAccept.Add(remoteReward);
                break;
        }

        return fullyApplied;
    }

    /// <summary>
    /// Wraps a single reward in a one-element list for the list overload.
    /// </summary>
    private static void ValidateRatingReward(RemoteRewardData remote_reward)
    {
        List<RemoteRewardData> remote_reward_list = new List<RemoteRewardData> { remote_reward };
        ValidateRatingReward(remote_reward_list);
    }

    /// <summary>
    /// Serializes the list in the format chosen by JalviRo.UseJsonFormat() and sends it under the
    /// key list_rewards_xml_b64, together with the user data, as a RatingRewards action.
    /// </summary>
    private static void ValidateRatingReward(List<RemoteRewardData> remote_reward_list)
    {
        string rewards_in_string = MyUtil.GetObjectString(remote_reward_list.ToArray(), JalviRo.UseJsonFormat());
        Dictionary<string, object> extra = new Dictionary<string, object>();
        extra.Add("list_rewards_xml_b64", rewards_in_string);
        JalviRo.ValidateAction(ActionType.RatingRewards, UserDataStorage.dataobj.user_data, extra);
    }

    /// <summary>
    /// Applies each tournament reward with is_elite forced on, so monster rewards get elite
    /// modifiers, then reports the whole list when USE_SERVER is on, empties it and calls
    /// CheckForAcceptedRewardsAndCommit. A null list is only logged.
    /// </summary>
    public static void ApplyAllRemoteTournamentRewards()
    {

        if (UserDataStorage.dataobj.tournament_rewards != null)
        {
            foreach (RemoteRewardData remote_reward in UserDataStorage.dataobj.tournament_rewards)
            {
                remote_reward.reward.is_elite = true;
                UserDataStorage.ApplyReward(remote_reward.reward);
            }
            if (GameSettings.USE_SERVER)
            {
                JalviRo.AcceptRewardsList(UserDataStorage.dataobj.tournament_rewards);
            }
            // Clearing comes after the report, so the list handed to AcceptRewardsList still holds
            // the rewards at the time of that call.
            UserDataStorage.dataobj.tournament_rewards.Clear();
            CheckForAcceptedRewardsAndCommit();
        }
        else
        {
            Debug.LogError("dataobj.tournament_rewards == null");
        }
    }

    public static void EmptyRecievedPvP_Rewards()
    {
        RecievedPvP_Rewards = new List<RemoteRewardData>();
    }
    public static LevelReward GetRewardForUseFriensWarlord()
    {
        return new LevelReward(LevelReward.RewardType.PALPOINTS, Constants.PAL_POINTS_PER_USE_FROM);
    }

    /// <summary>
    /// With USE_SERVER on, hands out the rewards gathered in RecievedPvP_Rewards, copying each
    /// entry's subtype onto its LevelReward, then replaces the list so the same rewards are not
    /// returned twice. The LevelReward objects are those held by the remote entries. With
    /// USE_SERVER off, the rewards are computed locally.
    /// </summary>
    public static List<LevelReward> GetPvPRewardsFromServer()
    {
        List<LevelReward> rewards = new List<LevelReward>();
        if (GameSettings.USE_SERVER)
        {
            Debug.LogWarning("GetPvPRewardsFromServer " + UserDataStorage.RecievedPvP_Rewards.Count);
            rewards = new List<LevelReward>();
            foreach (RemoteRewardData remote_reward in RecievedPvP_Rewards)
            {
                LevelReward reward = remote_reward.reward;
                reward.Pvp_Subtype = remote_reward.subtype;
                rewards.Add(reward);
            }
            RecievedPvP_Rewards = new List<RemoteRewardData>();
        }
        else
        {
            rewards = PvP_Rewards_From_Local();
        }
        return rewards;
    }

    public static List<LevelReward> PvP_Rewards_From_Local()
    {
        List<RemoteRewardData> remoteRewards = PvP_Remote_Rewards_From_Local();
        return remoteRewards.ConvertAll(r_r => r_r.reward);
    }

    /// <summary>
    /// The win reward comes first, then one entry per strike reward for the current pvpStrikes.
    /// </summary>
    public static List<RemoteRewardData> PvP_Remote_Rewards_From_Local()
    {
        List<RemoteRewardData> remoteRewards = new List<RemoteRewardData>();

        int coins_count = GetCoinsCountForPvPWin();
        RemoteRewardData winReward = PvpRewardForWin(coins_count);
        remoteRewards.Add(winReward);
        remoteRewards.AddRange(PvPRewardsForStrike());
        return remoteRewards;
    }

    public static List<RemoteRewardData> PvPRewardsForStrike()
    {
        List<LevelReward> strike_rewards = PvPRewardsDataHelper.GetStrikeRewards(pvpStrikes);
        List<RemoteRewardData> remote_strike_rewards = new List<RemoteRewardData>();
        // Starts at 1 and pre-increments, so strike ids run "2", "3" and on, leaving "1" to the
        // win reward from PvpRewardForWin.
        int i = 1;
        foreach (LevelReward reward in strike_rewards)
        {
            RemoteRewardData rdat = new RemoteRewardData
            {
                id = (++i).ToString(),
                reward = reward,
                type = RemoteRewardType.pvp,
                subtype = PVPRemoteRewardSubtype.strike
            };

            remote_strike_rewards.Add(rdat);
        }
        return remote_strike_rewards;
    }
    public static RemoteRewardData PvpRewardForWin(int coins_count)
    {
        LevelReward winReward = new LevelReward(LevelReward.RewardType.GOLD, coins_count);
        winReward.Pvp_Subtype = PVPRemoteRewardSubtype.win;
        return (new RemoteRewardData { id = "1", reward = winReward, type = RemoteRewardType.pvp, subtype = PVPRemoteRewardSubtype.win });
    }
    /// <summary>
    /// Level raised to 1 / PVP_GOLD_STEAL_POWER, times PVP_GOLD_STEAL_COEFF, truncated to int. With
    /// a power of 2 and a coefficient of 10, level 16 gives 4 * 10 = 40.
    /// </summary>
    public static int GetCoinsCountForPvPWin()
    {
        float gold = Mathf.Pow(Level, 1f / Constants.PVP_GOLD_STEAL_POWER) * Constants.PVP_GOLD_STEAL_COEFF;
        return (int)gold;
    }

    /// <summary>
    /// Builds one custom reward per index of the two parallel arrays, pairing count and id by
    /// position, with ids and localization keys numbered from 1.
    /// </summary>
    private static List<RemoteRewardData> FakeRewards()
    {
        string[] str_rewards = new string[] {"item_resurrect_2"};
        int[] int_rewards = new int[] {4};
        List<RemoteRewardData> rewards = new List<RemoteRewardData>();
        for (int i = 0; i < str_rewards.Length; i++)
        {
            LevelReward rew = new LevelReward(int_rewards[i], str_rewards[i]);

            RemoteRewardData remote_rew = new RemoteRewardData
            {
                id = (i + 1).ToString(),
                date_appeared = System.DateTime.Now,
                title = "#reward_server_" + (i + 1),
                message = "#reward_server_" + (i + 1) + "_descr",
                type = RemoteRewardType.custom,
                reward = rew
            };
            rewards.Add(remote_rew);
        }
        return rewards;
    }

    /// <summary>
    /// Builds one reward per league of the current tournament at a random place; the int overload
    /// of Random.Range excludes its upper bound, so place lies in 0 to players_in_team - 2. League
    /// index i is passed as old league and as day, with i + 1 as new league. No current tournament
    /// gives an empty list.
    /// </summary>
    public static List<RemoteRewardData> FakeTournamentRewards()
    {
        List<RemoteRewardData> rewards = new List<RemoteRewardData>();

        TournamentData tourn = TournamentsDataHelper.GetActualTournament();
        if (tourn != null)
        {
            for (int i = 0; i < tourn.Leagues.Length; i++)
            {
                LeagueData league = tourn.Leagues[i];
                int place = UnityEngine.Random.Range(0, tourn.players_in_team - 1);
                LevelReward reward = tourn.GetRewardByLeagueAndPlace(league.id, place);
                RemoteRewardData remote_data = RemoteRewardData.GetFakeTournamentReward(tourn, reward, i, i + 1, i, place);
                rewards.Add(remote_data);
            }
        }

        return rewards;
    }

    /// <summary>
    /// Uses the previous tournament with old league, new league and place taken from
    /// Initializer.instance; the day passed is two less than the tournament's total day count.
    /// </summary>
    private static RemoteRewardData FakeTournamentReward_1()
    {
        TournamentData prev_tournament = TournamentsDataHelper.GetLastTournament();
        int old_league = Initializer.instance.old_league;
        int new_league = Initializer.instance.new_league;
        LeagueData t_league = prev_tournament.GetLeagueById(old_league);
        int place = Initializer.instance.place;
        int day = prev_tournament.GetTournamentTotalDays() - 2;

        LevelReward reward = prev_tournament.GetRewardByLeagueAndPlace(t_league.id, place);
        RemoteRewardData fake_remote_data = RemoteRewardData.GetFakeTournamentReward
        (
            prev_tournament,
            reward,
            old_league,
            new_league,
            day,
            place
        );
        return fake_remote_data;
    }

    
	#endregion

	#region PVP

    /// <summary>
    /// Wraps the single defence reward in a list.
    /// </summary>
    private static List<RemoteRewardData> FakeDefencePvPRewards()
    {
        RemoteRewardData remote_data = RemoteRewardData.FakeDefencePvPReward();
        return new List<RemoteRewardData> { remote_data };
    }

    #endregion

    #region FRIENDS

    /// <summary>
    /// With USE_SERVER on, returns ids in CurFriends_IDs_List that are absent from the saved
    /// dataobj.friends_ids, compared as ObscuredString; with it off, returns every saved id. After
    /// SaveNewFriends is called with the same friends, the server branch returns an empty list
    /// until another friend is added.
    /// </summary>
    public static List<string> GetNewFriends()
    {
        List<string> _NewFriends = new List<string>();

        if (GameSettings.USE_SERVER)
        {
            _NewFriends =
           CurFriends_IDs_List.FindAll(
               cur_friend_id => dataobj.friends_ids.FindAll(x => x == (ObscuredString)cur_friend_id).Count < 1)
               .ConvertAll(fr => fr);
        }
        else
        {
            _NewFriends = dataobj.friends_ids.ConvertAll(fr => (string)fr);
        }

        return _NewFriends;
    }

    /// <summary>
    /// True when friend.ID is not among the saved ids; CurFriends_IDs_List is not consulted.
    /// </summary>
    public static bool IsNewFriend(LightFriend friend)
    {
        return dataobj.friends_ids.FindAll(x => x == (ObscuredString)friend.ID).Count < 1;
    }

    /// <summary>
    /// Adds to CurFriends_IDs_List only; nothing is saved, and duplicates are not filtered.
    /// </summary>
    public static void AddFriend(LightFriend friend)
    {
        CurFriends_IDs_List.Add(friend.ID);
    }

    public static void AddFriend(Friend friend)
    {
        CurFriends_IDs_List.Add(friend.ID);
    }

    public static void RemoveInvite(string invite_fr_id)
    {
        CurInvites_UserId_InvID_Dic.Remove(invite_fr_id);
    }

    public static void RemoveRequest(string request_fr_id)
    {
        CurRequests_IDs_List.Remove(request_fr_id);        
    }

    /// <summary>
    /// Replaces the saved id list outright with the ids of all_friends; this is the baseline
    /// GetNewFriends and IsNewFriend compare against.
    /// </summary>
    public static void SaveNewFriends(List<LightFriend> all_friends)
    {
        dataobj.friends_ids = all_friends.ConvertAll(fr => (ObscuredString)fr.ID);
    }

    /// <summary>
    /// Removes the friend from the saved list by friend_id, from the wake-up list by
    /// friend_account_id and from CurFriends_IDs_List; the two ids are looked up in different
    /// lists, so both must be supplied.
    /// </summary>
    public static void RemoveFriend(string friend_id, string friend_account_id)
    {
        dataobj.RemoveFriend(friend_id);
        dataobj.RemoveFriendFromWakeUpList(friend_account_id);
        CurFriends_IDs_List.Remove(friend_id);
    }

    /// <summary>
    /// Stamps the wake-up with serverNowTime, the same clock CanWakeUpFriend checks against.
    /// </summary>
    public static void WakeUpFriend(string friend_account_id)
    {
        dataobj.AddFriendToWakeUpList(friend_account_id, serverNowTime);
    }

    public static bool CanWakeUpFriend(string friend_account_id)
    {
        return dataobj.CanWakeUpFriend(friend_account_id, serverNowTime);
    }

    /// <summary>
    /// The count comes from Initializer.instance.fakeFriendsCount; zero or less gives an empty
    /// list.
    /// </summary>
    public static List<Friend> GetFakeFriends()
    {
        List<Friend> friends = new List<Friend>();
        for (int i = 1; i <= Initializer.instance.fakeFriendsCount; i++)
        {
            Friend friend = Friend.GetFakeFriend();
            friends.Add(friend);
        }
        return friends;
    }

    public static List<LightFriend> GetFakeFriendsNew()
    {
        List<LightFriend> friends = new List<LightFriend>();
        for (int i = 1; i <= Initializer.instance.fakeFriendsCount; i++)
        {
            LightFriend friend = LightFriend.GetFakeFriend();
            friends.Add(friend);
        }
        return friends;
    }

    private static List<string> GetFakeFriendsIds()
    {
        return GetFakeFriends().ConvertAll(fr => fr.ID);
    }
    
    public static List<FriendInvitationRequest> GetFakeIncomingFriendsInvites()
    {
        List<FriendInvitationRequest> invites = new List<FriendInvitationRequest>();
        for (int i = 1; i <= Initializer.instance.fakeInvitesCount; i++)
        {
            FriendInvitationRequest invite = FriendInvitationRequest.GetFakeInvitation();
            invites.Add(invite);
        }
        return invites;
    }

    /// <summary>
    /// A fixed ten outgoing requests, unlike the incoming list, whose count comes from Initializer.
    /// </summary>
    public static List<FriendInvitationRequest> GetFakeOutcomingFriendsInvites()
    {
        List<FriendInvitationRequest> invites = new List<FriendInvitationRequest>();
        for (int i = 1; i <= 10; i++)
        {
            FriendInvitationRequest invite = FriendInvitationRequest.GetFakeRequest();
            invites.Add(invite);
        }
        return invites;

    }

    #endregion
}
