/*
 * Holds one data-table row pairing an invite count with the id of the monster given as reward.
 */
using UnityEngine;

public class InviteRewardMonsterData
{
    public int id;
    public int invite_num;
    public int reward_monster_id;

    /// <summary>
    /// Fills fields by column name and ignores unknown columns. int.Parse throws on an empty or
    /// non-numeric cell, and a null cell becomes an empty string.
    /// </summary>
    public InviteRewardMonsterData(MyDataRow row)
    {
        for (int i = 0; i < row.ItemArray.Length; ++i)
        {
            string columnName = row.Columns[i];
            string curAttr = (row.ItemArray[i] != null) ? row.ItemArray[i].ToString() : string.Empty;

            switch (columnName)
            {
                case "id":
                    this.id = int.Parse(curAttr);
                    break;
                case "invite_num":
                    this.invite_num = int.Parse(curAttr);
                    break;
                case "reward_monster_id":
                    this.reward_monster_id = int.Parse(curAttr);
                    break;
            }
        }
    }
}
