using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The monsters given for inviting friends, in invite order (children Monster_1 ... N), each
/// with the number of friends it takes and a check once the player has that many.
/// </summary>
public class InviteMonstersController : MonoBehaviour
{
    const int SLOTS = 5;

    public void Init()
    {
        List<InviteRewardMonsterData> rewards = InviteRewardMonstersHelper.RewardMonsters.FindAll(x => x.invite_num > 0);
        rewards.Sort((a, b) => a.invite_num.CompareTo(b.invite_num));
        int friends = JalviRo.cachedFriends != null ? JalviRo.cachedFriends.Count : 0;
        for (int i = 0; i < SLOTS; i++)
        {
            Transform slot = transform.Find("Monster_" + (i + 1));
            slot.gameObject.SetActive(i < rewards.Count);
            if (i >= rewards.Count)
                continue;
            slot.Find("Monster").GetComponent<Monster>().Data = MonsterDataHelper.GetMonsterDataById(rewards[i].reward_monster_id, true);
            slot.Find("Count_TF").GetComponent<UILabel>().text = rewards[i].invite_num.ToString();
            slot.Find("Check").gameObject.SetActive(friends >= rewards[i].invite_num);
        }
    }
}
