/*
 * Inventory-view monster icon whose indicator sprites follow its MonsterData. Assigning Data
 * reruns InitIcons, which hides the object for empty data and sets both indicator sprites. The
 * right indicator shows a race sprite in fuse places and a max-level marker elsewhere; the left
 * one shows the inborn modifier's sprite and color. Coords is fixed at zero, and TileCollided
 * hit-tests a point against a box around the monster image.
 */
using UnityEngine;

public class BackpackMonster : Monster
{
	public bool fuse_place_monster;
	
	private UISprite _rightPictureIndicator;
	/// <summary>
	/// Looks up the TopLevelIndicator child the first time it is read and caches its sprite.
	/// </summary>
	public UISprite rightPictureIndicator 
	{ 
		get 
		{
			if (_rightPictureIndicator == null)
				_rightPictureIndicator = transform.Find("TopLevelIndicator").GetComponent<UISprite>();
			return _rightPictureIndicator; 
		} 
	}
	
	private UISprite _leftPictureIndicator;
	private UISprite leftPictureIndicator
	{ 
		get 
		{
			if (_leftPictureIndicator == null)
				_leftPictureIndicator = transform.Find("LeftPictureIndicator").GetComponent<UISprite>();
			return _leftPictureIndicator; 
		} 
	}
	public bool ShowTopLevelIndicator = true;

	public override MonsterData Data
	{
		get
		{
			return base.Data;
		}
		set
		{
			base.Data = value;
			InitIcons ();
		}
	}
	
	public override Vector2 Coords
	{
		get
		{
			return Vector2.zero;
		}
		set
		{
		}
	}
	
	public override bool TileCollided(Vector3 globalPos)
	{
		// Fuse-place icons scaled above 1 and no longer parented to a FusePlace get a hit box 1.4
		// times larger, shifted down 60 units.
		float scale = (fuse_place_monster && this.transform.parent.GetComponent<FusePlace>() == null 
			&& this.transform.localScale.x > 1f) ? 1.4f : 1f;

		float ypos = (fuse_place_monster && this.transform.parent.GetComponent<FusePlace>() == null 
			&& this.transform.localScale.x > 1f) ? -60 : 0;

		float monImageYPos = -transform.localPosition.y + Image.transform.localPosition.y * transform.localScale.y + ypos;
		
		// Half-extents of the hit box are 60 by 25 units scaled by world scale. A point hits only
		// when it lies strictly inside on both axes.
		float rgnWidth = 60 * transform.lossyScale.x * scale;
		float rgnHeight = 25 * transform.lossyScale.y * scale;
		
		if (
			transform.position.y + monImageYPos + rgnHeight > globalPos.y
			&& transform.position.y + monImageYPos - rgnHeight < globalPos.y 
			&& transform.position.x + rgnWidth > globalPos.x
			&& transform.position.x - rgnWidth < globalPos.x 
			)
			return true;
		
		return false;
	}

	public virtual void InitIcons ()
	{
		// Data with monster_id 0 hides the object; null data also returns before the indicators
		// are touched.
		bool active = Data != null && Data.monster_id != 0;
		gameObject.SetActive(active);
		
		if (Data == null) 
			return;

		if (fuse_place_monster) {
			rightPictureIndicator.enabled = true;
			rightPictureIndicator.spriteName = MonsterData.GetRaceSpriteByType (Data.race);
		} else {
			// Outside fuse places, the top indicator marks max level unless ShowTopLevelIndicator
			// is off.
			rightPictureIndicator.enabled = Data.level == Data.max_level && ShowTopLevelIndicator;
		}

		leftPictureIndicator.enabled = Data.inbornModificator != null &&
		                                Data.inbornModificator.HasInbornBonus();

		if(leftPictureIndicator.enabled) {
			leftPictureIndicator.spriteName = InbornModifierObscured.GetSpriteByType(Data.inbornModificator.modifierType);
			leftPictureIndicator.color = InbornModifierObscured.GetColorByType(Data.inbornModificator.modifierType);
		}
	}
}
