/*
 * Builds and fills guild reward cells for sector level rewards. The prefab is loaded from
 * Resources once and kept in a static field shared by all instances. Init marks a reward done when
 * the current completion count reaches the one it needs, hides the next arrow on the last reward,
 * and shows progress only while the reward is not done.
 */
using UnityEngine;

public class GuildLevelReward : MonoBehaviourExt
{
    private static GameObject _itemPref;
    private static GameObject itemPref
    {
        get
        {
            if (_itemPref == null)
            {
                _itemPref = (GameObject)Resources.Load("Prefabs/GuildLevelReward");
            }
            return _itemPref;
        }
    }

    public UISprite Image;
    public UISprite Check;
    public UISprite NextArrow;
    public UILabel Count_TF;
    public UILabel Completed_TF;


    /// <summary>
    /// The prefab's local scale is copied back after parenting, so the cell keeps its designed size
    /// under any parent.
    /// </summary>
    public static GuildLevelReward CreateGuildLevelReward(Transform rew_parent, Vector3 localPos)
    {
        GameObject itemGO = (GameObject)Instantiate(itemPref);
        itemGO.transform.parent = rew_parent;
        itemGO.transform.localPosition = localPos;
        itemGO.transform.localScale = itemPref.transform.localScale;
        GuildLevelReward item = itemGO.GetComponent<GuildLevelReward>();
        return item;
    }

    public void Init(LevelReward reward, int cur_completed_times, int reward_completed_times, int max_completed_times)
    {
        // For example, with 3 current completions, a reward needing 5 shows "3 of 5" progress and
        // no check, while one needing 3 shows the check.
        bool completed = cur_completed_times >= reward_completed_times;
        Check.gameObject.SetActive(completed);

        // The reward whose requirement reaches the maximum is last in the chain, so its arrow is
        // hidden.
        bool is_head = reward_completed_times >= max_completed_times;
        NextArrow.gameObject.SetActive(!is_head);

        string img_name = reward.GetSpriteByType();
        UIAtlas img_atl = reward.GetAtlasByType();
        // The atlas is set before the sprite name, since the name is looked up in that atlas, and
        // the sprite is then resized by height.
        Image.atlas = img_atl;
        Image.spriteName = img_name;
        MyUtil.ResizeSpriteByHeight(Image);

        Count_TF.text = Localization.instance.Get("#guild_sector_reward_count").Replace("%val%", reward.quantity.ToString());
        Count_TF.gameObject.SetActive(reward.quantity > 1);

        Completed_TF.text = Localization.instance.Get("#guild_sector_completed_count")
                            .Replace("%count%", cur_completed_times.ToString())
                            .Replace("%maxcount%", reward_completed_times.ToString());
        Completed_TF.gameObject.SetActive(!completed);
    }
}
