/*
 * Captured-monster record; GetSaveData copies id, army place, inborn modifier and experience into
 * an obscured save object, dropping capture-only fields.
 */
using UnityEngine;

public class MonsterCapturedSaveData : MonsterSaveData
{
	public bool isEasyCapturable;

	public bool isDead;

	public Vector2 initialMonsterCoords;

	public MonsterSaveDataObscured GetSaveData()
	{
		return new MonsterSaveDataObscured
		{
			real_id = this.real_id,
			monster_id = this.monster_id,
			ArmyPlace = this.ArmyPlace,
			inbornModificator = (InbornModifierObscured)this.inbornModificator,
			exp = this.exp
		};
	}
}
