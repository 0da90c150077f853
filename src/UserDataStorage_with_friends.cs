/*
 * Lets a friend's warlord join the player's army and takes it out again, keeping four places in
 * step: dataobj army data, ArmyShallowCopy, ArmyInBeginLevel and friend_warlord_id.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
#pragma warning disable 618

public partial class UserDataStorage {

    
    /// <summary>
    /// The monster gets a fresh id from dataobj, remembered in friend_warlord_id, and a copy in
    /// ArmyInBeginLevel so loss and experience checks include it.
    /// </summary>
    public static MonsterData AddFriendWarlordToArmy(MonsterSaveDataObscured friend_warlord, Vector2 place)
    {
        MonsterData mon =  MonsterData.ApplySaveData(friend_warlord);
        mon.real_id =   UserDataStorage.dataobj.AssignNewId();
        friend_warlord_id = mon.real_id;
        UserDataStorage.dataobj.AddArmyMonster( place, mon);
        ArmyShallowCopy.Add(mon);

        MonsterData beginLevelMon = mon.Clone(true, false);
        beginLevelMon.ArmyPlace = mon.ArmyPlace;
        beginLevelMon.level = mon.level;
        beginLevelMon.Exp = mon.Exp;
        beginLevelMon.real_id = mon.real_id;
        ArmyInBeginLevel.Add(beginLevelMon);

        return mon;
    }



    /// <summary>
    /// Clears friend_warlord_id first, then drops the matching entry from each list; dataobj army
    /// monsters are searched first and the backpack only if absent, which also flags the backpack
    /// for recount.
    /// </summary>
    public static void RemoveFriendWarlordFromArmy()
    {
        if (HasFriendWarlord)
        {
            int realId = friend_warlord_id;
            friend_warlord_id = -1;

            for (int i = 0; i < ArmyShallowCopy.Count; i++)
            {
                if (ArmyShallowCopy[i].real_id == realId)
                {
                    ArmyShallowCopy.RemoveAt(i);
                    break;
                }
            }

            for (int i = 0; i < ArmyInBeginLevel.Count; i++)
            {
                if (ArmyInBeginLevel[i].real_id == realId)
                {
                    ArmyInBeginLevel.RemoveAt(i);                    
                    break;
                }
            }

            for (int i = 0; i < UserDataStorage.dataobj.army_monsters.Count; i++)
            {
                if (UserDataStorage.dataobj.army_monsters[i].real_id == realId)
                {
                    UserDataStorage.dataobj.army_monsters.RemoveAt(i);
                    return;
                }
            }

            for (int i = 0; i < UserDataStorage.dataobj.backpack_monsters.Count; i++)
            {
                if (UserDataStorage.dataobj.backpack_monsters[i].real_id == realId)
                {
                    UserDataStorage.dataobj.backpack_monsters.RemoveAt(i);
                    ShouldRecountBackPack = true;
                    return;
                }
            }
        }        
    }   
    


}
