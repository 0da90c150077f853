using System;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

/// <summary>
/// Saved form of an owned monster. A backpack save with real_ids stands for several copies with the
/// same id, exp and inborn bonus; otherwise real_id names the one copy.
/// </summary>
[Serializable]
public class MonsterSaveData
{
	public int real_id { get; set; }
	public int[] real_ids { get; set; }
	public int monster_id { get; set; }
	public int exp { get; set; }
	public Vector2 ArmyPlace { get; set; }
	public InbornModifier inbornModificator { get; set; }

	public MonsterSaveDataObscured ToMonsterSaveDataObscured()
	{
		return new MonsterSaveDataObscured
		{
			real_id = real_id,
			real_ids = real_ids == null ? null : (int[])real_ids.Clone(),
			monster_id = monster_id,
			exp = exp,
			ArmyPlace = ArmyPlace,
			inbornModificator = inbornModificator
		};
	}

	public static implicit operator MonsterSaveDataObscured(MonsterSaveData value)
	{
		if (value == null)
			return null;
		return value.ToMonsterSaveDataObscured();
	}
}

/// <summary>
/// Runtime form of MonsterSaveData.
/// </summary>
public class MonsterSaveDataObscured
{
	public ObscuredInt real_id { get; set; }
	public int[] real_ids { get; set; }
	public ObscuredInt monster_id { get; set; }
	public ObscuredInt exp { get; set; }
	public Vector2 ArmyPlace { get; set; }
	public InbornModifierObscured inbornModificator { get; set; }

	public MonsterSaveDataObscured()
	{
		real_id = 0;
	}

	/// <summary>
	/// Copy of the monster's id, exp and inborn bonus; with withIds also real_id and real_ids. The
	/// army place is not copied.
	/// </summary>
	public MonsterSaveDataObscured Clone(bool withIds)
	{
		MonsterSaveDataObscured copy = new MonsterSaveDataObscured
		{
			monster_id = monster_id,
			exp = exp,
			inbornModificator = inbornModificator == null ? null : inbornModificator.Clone()
		};
		if (withIds)
		{
			copy.real_id = real_id;
			copy.real_ids = real_ids == null ? null : (int[])real_ids.Clone();
		}
		return copy;
	}

	public MonsterSaveData ToMonsterSaveData()
	{
		return new MonsterSaveData
		{
			real_id = real_id,
			real_ids = real_ids == null ? null : (int[])real_ids.Clone(),
			monster_id = monster_id,
			exp = exp,
			ArmyPlace = ArmyPlace,
			inbornModificator = inbornModificator
		};
	}

	public static implicit operator MonsterSaveData(MonsterSaveDataObscured value)
	{
		if (value == null)
			return null;
		return value.ToMonsterSaveData();
	}
}

/// <summary>
/// A monster as kept in the level progress save: the saved copy plus its state in the battle.
/// </summary>
[Serializable]
public class MonsterExtendedSaveData : MonsterSaveData
{
	public int level { get; set; }
	public float health { get; set; }
	public MonsterData.OwnerType Owner { get; set; }
	public bool summoned_on_level { get; set; }
	public bool captured_on_level { get; set; }
	public int turns_before_unsummon { get; set; }
}
