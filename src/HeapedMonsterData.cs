/*
 * Groups monster records into display stacks. Records with zero experience merge when they share
 * monster id, inborn modifier type and rounded modifier percent; each record with experience gets
 * its own entry. Each stack keeps its first record as the shown data and collects the real ids of
 * all merged records in input order.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class HeapedMonsterData
{
	public MonsterData data;

	public List<int> realIds = new List<int>();

	public static List<HeapedMonsterData> GetHeapedMonsterData(List<MonsterData> monsterDatas)
	{
		List<HeapedMonsterData> list = new List<HeapedMonsterData>();
		// Maps the composite key to its stack so later matching records join it, while the list
		// keeps first-seen order.
		Dictionary<string, HeapedMonsterData> dictionary = new Dictionary<string, HeapedMonsterData>();
		foreach (MonsterData current in monsterDatas)
		{
			if (current.Exp == 0)
			{
				// The modifier is rounded to a whole percent, so 0.104 and 0.096 both give 10 and
				// stack together.
				int modifierPercent = Mathf.RoundToInt((current.HasInbornModifier ? current.inbornModificator.modifier : 0f) * 100f);
				string modifierType = (!current.HasInbornModifier) ? "no_modifier" : (string.Empty + current.inbornModificator.modifierType);
				string key = string.Concat(new object[]
				{
					current.monster_id,
					"-_-",
					current.Exp,
					"-_-",
					modifierType,
					"-_-",
					modifierPercent
				});
				HeapedMonsterData heapedMonsterData = null;
				if (dictionary.ContainsKey(key))
				{
					heapedMonsterData = dictionary[key];
				}
				if (heapedMonsterData != null)
				{
					heapedMonsterData.realIds.Add(current.real_id);
				}
				else
				{
					heapedMonsterData = new HeapedMonsterData
					{
						data = current
					};
					heapedMonsterData.realIds.Add(current.real_id);
					list.Add(heapedMonsterData);
					dictionary[key] = heapedMonsterData;
				}
			}
			else
			{
				HeapedMonsterData ownEntry = new HeapedMonsterData();
				ownEntry.data = current;
				ownEntry.realIds.Add(current.real_id);
				list.Add(ownEntry);
			}
		}
		return list;
	}
}
