/*
 * Builds the text of one guild chat line and measures how much space it takes. Data must be set
 * before Init runs. Init picks a localized template, fills its placeholders, wraps the label to
 * the given width, and stores the widget bounds it measures in ElementRectangle for the caller to
 * read.
 */
using System;
using System.Collections.Generic;
using Unibill.Impl;
using UnityEngine;

public class GuildMessageElement : MonoBehaviourExt
{
    public UILabel Message_TF;
    public Vector2 ElementRectangle;
    public GuildMessageData Data;

    public GuildMessageElement()
    {
    }

    public void Init(float message_width, int index)
    {
        DateTime messageDateTime = this.Data.GetMessageDateTime();
        // The time is converted from server to local time before formatting, and D2 pads each
        // part, so 9:05 becomes "09:05".
        messageDateTime = UserDataStorage.ServerTimeToLocal(messageDateTime);
        string msgTime = string.Format("{0:D2}:{1:D2}", messageDateTime.Hour, messageDateTime.Minute);
        string key = string.Empty;
        // The template is chosen in this order: own message, then guild master, then member
        // messages alternating by index, so index 3 gets "#guild_member_message_odd". The key is
        // ignored for AUTO_MESSAGE entries.
        if (this.Data.profile_id == JalviRo.GetAccountId())
        {
            key = "#guild_my_message";
        }
        else
        {
            if (this.Data.rank == PlayerGuildRank.GM)
            {
                key = "#guild_master_message";
            }
            else
            {
                if (index % 2 == 0)
                {
                    key = "#guild_member_message";
                }
                else
                {
                    key = "#guild_member_message_odd";
                }
            }
        }
        string msg;
        if (this.Data.type_message == "AUTO_MESSAGE")
        {
            msg = Localization.instance.Get("#guild_system_message");
            // For system messages the message field is itself a localization key, not literal
            // text.
            msg = msg.Replace("%message%", Localization.instance.Get(this.Data.message));
            msg = msg.Replace("%time%", msgTime);
            // The extra field is decoded as a JSON object, and each pair replaces "%key%" with the
            // value's text, so {"count":3} turns "%count%" into "3".
            Dictionary<string, object> dictionary = (Dictionary<string, object>)MiniJSON.jsonDecode(this.Data.extra);
            using (Dictionary<string, object>.Enumerator enumerator = dictionary.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    KeyValuePair<string, object> elem = enumerator.Current;
                    msg = msg.Replace("%" + elem.Key + "%", elem.Value.ToString());
                }
            }
            // This runs after the generic loop and adds a lookup of the boss name for the
            // %boss_id% placeholder.
            if (dictionary.ContainsKey("raid_data_id"))
            {
                int raidId = int.Parse(dictionary["raid_data_id"].ToString());
                GuildBossRaidsData data = GuildBossRaidsDataHelper.GetAllBossRaidById(raidId);
                string bossName = data.bossMonster.GetName();
                msg = msg.Replace("%boss_id%", bossName);
            }
        }
        else
        {
            msg = Localization.instance.Get(key);
            // The player's name and message are inserted as they are, and "%time%" is replaced
            // last.
            msg = msg.Replace("%name%", this.Data.player_name);
            msg = msg.Replace("%message%", this.Data.message);
            msg = msg.Replace("%time%", msgTime);
        }
        this.Message_TF.text = msg;
        // The line width is set before measuring so the bounds reflect the wrapped text.
        this.Message_TF.lineWidth = (int)message_width;
        Vector2 size = NGUIMath.CalculateAbsoluteWidgetBounds(this.transform, false).size;
        this.ElementRectangle = new Vector2(size.x, size.y);
    }
}
