/*
 * Fills the guild rank panel in one of three modes. CURRENT shows the rank's member cap, daily
 * reward and attack count. UPGRADE shows the gains going to the next rank and hides each stat that
 * would not grow. MAX shows the current values with their own texts. Level text is a Roman
 * numeral, and the stats grid is repositioned shortly after containers are switched on or off.
 */
using UnityEngine;

public class GuildInfoPanel : MonoBehaviourExt
{
    public enum InfoState
    {
        CURRENT, UPGRADE, MAX
    }

    InfoState state;

    public GameObject LevelContainer;
    public UILabel Level_TF;
    public UILabel Level_Label;
    public UISprite ArrowSprite;

    public GameObject MembersContainer;
    public UILabel Members_TF;

    public GameObject RewardContainer;
    public UISprite RewardSprite;
    public UILabel Reward_TF;

    public GameObject AttackContainer;
    public UILabel Attack_TF;

    public UIGrid StatsGrid;

	/// <summary>
	/// Current-level static data is always read, even in UPGRADE mode, since both the deltas and
	/// the reward icon depend on it.
	/// </summary>
	public void Init(int guild_level, InfoState _state) {
        GuildStaticData cur_guild_data = GuildsDataHelper.GetGuildDataByLevel(guild_level);

        // Текстовые значения
        string label_key = string.Empty;
        string header_label_key = string.Empty;
        string members_key = string.Empty;
        string reward_key = string.Empty;
        string attack_key = string.Empty;

        // The rank shown is the current one, except in UPGRADE, where it is the next one.
        int guild_level_tmp = guild_level;
        int members_val = 0;
        int reward_val = 0;
        int attack_val = 0;
        bool arrow_shown = true;
        bool members_shown = true;
        bool reward_shown = true;
        bool attack_shown = true;

        switch (_state) {
            case InfoState.CURRENT:
                label_key = "#guild_edit_rank_label";
                header_label_key = "#guild_edit_rank";
                members_key = "#guild_edit_members";
                reward_key = "#guild_edit_reward";
                attack_key = "#guild_edit_attack";
			members_val = cur_guild_data.members_max_count;
			reward_val = cur_guild_data.daily_reward.quantity;
			attack_val = cur_guild_data.attack_count;
                arrow_shown = false;
                break;
            case InfoState.UPGRADE:
                // For example, upgrading from rank 3 shows IV in the labels.
                guild_level_tmp = guild_level + 1;

                label_key = "#guild_edit_rank_label_upgrade";
                header_label_key = "#guild_edit_rank_upgrade";
                members_key = "#guild_edit_members_upgrade";
                reward_key = "#guild_edit_reward_upgrade";
                attack_key = "#guild_edit_attack_upgrade";

                // Values here are differences, e.g. a member cap of 20 at the next rank and 15 now
                // shows +5. With no data for the next level the values stay 0, an error is logged,
                // and all three stat containers end up hidden.
                GuildStaticData next_guild_data = GuildsDataHelper.GetGuildDataByLevel(guild_level + 1);
                if (next_guild_data != null) {
				members_val = next_guild_data.members_max_count - cur_guild_data.members_max_count;
				reward_val = next_guild_data.daily_reward.quantity - cur_guild_data.daily_reward.quantity;
				attack_val = next_guild_data.attack_count - cur_guild_data.attack_count;
                }
                else {
                    Debug.LogError("_state == " + _state + ", but no guild with level == " + (guild_level + 1));
                }
                // In UPGRADE, a stat that stays the same or drops between levels is hidden, not
                // shown as zero or negative.
                arrow_shown = true;
                members_shown = members_val > 0;
                reward_shown = reward_val > 0;
                attack_shown = attack_val > 0;
                break;
            case InfoState.MAX:
                label_key = "#guild_edit_rank_label_max";
                header_label_key = "#guild_edit_rank_max";
                members_key = "#guild_edit_members_max";
                reward_key = "#guild_edit_reward_max";
                attack_key = "#guild_edit_attack_max";
			members_val = cur_guild_data.members_max_count;
			reward_val = cur_guild_data.daily_reward.quantity;
			attack_val = cur_guild_data.attack_count;
                arrow_shown = false;
                break;
        }

        // Проставить сам текст
        string to_replace = MyUtil.Int2Roman(guild_level_tmp, true);
        // The same Roman numeral goes into both the small label and the header, each through its
        // own localized template.
        string level_label_string = to_replace;
        string level_text_string = to_replace;

        Level_Label.text = Localization.instance.Get(label_key).Replace("%val%", level_label_string);
        Level_TF.text = Localization.instance.Get(header_label_key).Replace("%val%", level_text_string);
        Members_TF.text = Localization.instance.Get(members_key).Replace("%val%", members_val.ToString());
        Reward_TF.text = Localization.instance.Get(reward_key).Replace("%val%", reward_val.ToString());
        Attack_TF.text = Localization.instance.Get(attack_key).Replace("%val%", attack_val.ToString());

        // The reward icon always comes from the current level's reward, also in UPGRADE mode.
        RewardSprite.spriteName = cur_guild_data.daily_reward.GetSmallSpriteByType();

        // Загасить и явить соответствующие контейнеры
        ArrowSprite.gameObject.SetActive(arrow_shown);
        // Only UPGRADE can hide a stat container; the other modes keep all three shown and hide
        // only the arrow.
        MembersContainer.SetActive(members_shown);
        RewardContainer.SetActive(reward_shown);
        AttackContainer.SetActive(attack_shown);

        // Поправить Grid
        Initializer.WaitForProcedure(0.05f, StatsGrid.Reposition);
    }
}
