/*
 * An EvolvePlace that, after the base picture is set, also passes the monster to the child
 * RarityContainer so the grade label and colour follow it; a null monster leaves the rarity
 * display as it was.
 */
using UnityEngine;

public class RecipeEvolvePlace : EvolvePlace
{
	#region Components
	
    RarityContainer _MonsterRarContainer;
    RarityContainer MonsterRarContainer
    {
        get {
            if (_MonsterRarContainer == null){
				_MonsterRarContainer = transform.Find("RarityContainer").GetComponent<RarityContainer>();
			}
            return _MonsterRarContainer;
        }
    }
	
	#endregion
	
	public override void SetPicture(MonsterData _monster, MonsterState m_state)
	{
		base.SetPicture(_monster, m_state);
		if (_monster != null) {
			MonsterRarContainer.SetMonsterData(_monster);
        }
	}
	
}
