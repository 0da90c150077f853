/*
 * Represents a rune on the field that the player drags onto a unit rather than collecting.
 * CreateRune builds it via PrefabCreator, runs InitAndShow to set its sprite, depth, localized
 * hint and pop-in tween, and registers it in both FieldCreator.instance.Runes and FieldItems.
 * Collect removes it from both lists and destroys it. Drag handlers enlarge the rune, make it
 * follow the pointer, and on release hand it to an army unit or a qualifying enemy via ApplyRune,
 * or snap it back. CollectInLevelEnded clears leftover runes and turns some of them into coin
 * rewards.
 */
using Holoville.HOTween;
using Holoville.HOTween.Core;
using UnityEngine;

public class Rune :FieldItem
{
	// the interval of time between collect and disappearing
	private const float ACTIVATION_TIME = 0.2f;
	
	/// <summary>
	/// Supplies the sprite, the id for localization keys, val and isProcent for the hint text, and
	/// parameter and val to decide whether an enemy accepts the rune.
	/// </summary>
	public RuneData Data;
	private UISprite _Image;
	private UILabel _Label;

	/// <summary>
	/// Captured at drag start, before the z shift, so restoring it also undoes that shift.
	/// </summary>
	private Vector3 startPosition;
	
	private UISprite Image
	{
		get
		{
			if (_Image == null)
				_Image = transform.Find("Image").GetComponent<UISprite>();
			return _Image;
		}
	}

	private UILabel Label {
		get {
			if (_Label == null)
				_Label = transform.Find ("Label").GetComponent<UILabel>();
			return _Label;
		}
	}

	
	public static Rune CreateRune(Transform runeParent, Vector3 runeCoords, Vector2 coords, RuneData data)
	{
		Rune r = PrefabCreator.CreateRune(runeParent, runeCoords, coords, data);
		r.InitAndShow();
		FieldCreator.instance.Runes.Add(r);
		FieldCreator.instance.FieldItems.Add(r);
		return r;
	}
	
	public void InitAndShow()
	{
		Image.spriteName = Data.sprite;
		// Depth drops 0.01 per unit of Coords.y. For example, row 5 gives z -0.95, so runes in
		// different rows sit at distinct depths.
		Image.transform.localPosition = new Vector3 (Image.transform.localPosition.x, Image.transform.localPosition.y, -0.9f - Coords.y*0.01f);
		Image.alpha = 0;
		Label.alpha = 0;

		// Starts invisible at 0.4 scale. The tweens below grow it to full size and fade the image
		// in over ACTIVATION_TIME, while the label stays hidden.
		transform.localScale = new Vector3 (0.4f, 0.4f, 1f);

		// The "%val%" placeholder is replaced with the value the battle applies: a percent rune's fraction as a whole percent (0.05 is 5%).
		GetComponent<RuneDescription> ().RuneDescr = Localization.instance.Get ("#rune_hint_"+Data.id+"_descr").Replace ("%val%", Data.isProcent ? Mathf.RoundToInt(Data.val * 100f) + "%" : (int)Data.val + string.Empty);
		GetComponent<RuneDescription> ().RuneTitle = Localization.instance.Get ("#rune_hint_"+Data.id+"_title");
		HOTween.To(Image, ACTIVATION_TIME, new TweenParms().Prop ("alpha", 1));
		HOTween.To(transform, ACTIVATION_TIME, new TweenParms().Prop ("localScale", new Vector3 (1f, 1f, 1f)));
	}
	
	/// <summary>
	/// Removes the rune at once; no animation runs.
	/// </summary>
	public void AnimateAndDestroy()
	{
		Collect();
	}
	
	/// <summary>
	/// Empty because runes are used by dragging, not by the normal collect path.
	/// </summary>
	public override void AnimateAndCollect(float delaytime = 0f)
	{}	

	public void CollectInLevelEnded()
	{
		// Runes with a negative val stay on the field. Those with Coords.x below completedRows - 3
		// are removed with no reward. For example, with 10 completed rows, x below 7 vanishes and
		// x of 7 or more becomes Constants.GOLD_PER_RUNE coins.
		if (Data.val < 0)
			return;
		if (Coords.x < FieldController.instance.completedRows - 3)
		{
			Collect();
			return;
		} else
		{
			LevelReward collectedGold = new LevelReward(LevelReward.RewardType.COIN, Constants.GOLD_PER_RUNE);
			// Removal and crediting wait for the image's flight, so the coins are granted when the
			// animation lands.
			TweenDelegate.TweenCallback onCompleteCollect = delegate
			{
				Collect();
				UserDataStorage.AddCollectedOnLevelReward (collectedGold);
				UserDataStorage.ApplyReward (collectedGold, true);
			};
			
			Vector3 globalEndPos = FlyReward.TakeRewardEndPosition (collectedGold, transform.position);

			
			SkillEffect.EffectType efType =SkillEffect.EffectType.MONEY_PICKUP;
				
			SoundManager.Play ("fight_drop");
				
			GameObject moneyEffect = SkillEffect.CreateEffect(transform, Image.transform.localPosition, efType, true);
				
			float timeShiftPosition = 0.25f;
			
			// The money effect is pulled to z -40 and the target takes its world z, so the image
			// and the effect fly at that depth.
			moneyEffect.transform.localPosition = new Vector3 (moneyEffect.transform.localPosition.x, moneyEffect.transform.localPosition.y, -40);
			
			globalEndPos.z = moneyEffect.transform.position.z;
			
			// The image flies for 0.95s. The effect starts 0.25s later, lasts 0.7s and stops 135
			// units above the target, and the image fades out from 0.2s to 0.7s.
			HOTween.To (Image.transform, 0.7f + timeShiftPosition, new TweenParms ().Prop ("position", globalEndPos).OnComplete (onCompleteCollect).Ease (EaseType.EaseInSine));
			HOTween.To (moneyEffect.transform, 0.7f, new TweenParms().Prop ("position", globalEndPos + new Vector3(0, 135, 0)).Ease (EaseType.EaseInSine).Delay(timeShiftPosition));
			HOTween.To (Image, 0.5f, new TweenParms ().Prop ("color", new Color (1, 1, 1, 0)).Ease (EaseType.Linear).Delay(ACTIVATION_TIME));
		}
	}
	
	/// <summary>
	/// Removes the rune from both field lists before destroying it, matching the registration in
	/// CreateRune.
	/// </summary>
	public override void Collect()
	{
		FieldCreator.instance.Runes.Remove(this);
		FieldCreator.instance.FieldItems.Remove(this);
		Destroy(gameObject);
	}
	
	public override bool AvailableForCollecting(bool firstTimeCheck = true)
	{
		return false;
	}
	
	public override void ProcessCollectRejection()
	{
	}
	
	/// <summary>
	/// Box hit test with half the localScale as the half-size. For example, centre x 100 and scale
	/// 40 accept x from 80 to 120.
	/// </summary>
	public override bool Collided(Vector3 pos)
	{
		if (Image.transform.position.x - Image.transform.localScale.x/2 <= pos.x && Image.transform.position.x + Image.transform.localScale.x/2 >= pos.x) {
			if (Image.transform.position.y - Image.transform.localScale.y/2 <= pos.y && Image.transform.position.y + Image.transform.localScale.y/2 >= pos.y) {
				return true;
			}
		}
		return false;
	}
	
	// Drag'n'drop methods //
	public override bool IsDraggable(bool showRejection = true)
	{
		return true; 
	}

	public override void ProcessDragStarted()
	{
		// Stops the hint timer and hides any open description so that it does not show while
		// dragging.
		GetComponent<RuneDescription>().countTime = false;
		DescriptionListener.instance.HideRuneDescription();
		startPosition = transform.position;
		SetRuneDragged(true);
	}

	public override void ProcessDragEnded (Tile placeTile)
	{
		SetRuneDragged (false);
		// An own unit on the drop tile takes priority. An enemy accepts the rune only if it lowers
		// HP (HP parameter with a negative val); otherwise the rune returns to where the drag
		// began.
		ArmyMonster controlledUnit = FieldArmyController.instance.GetUnitOnTile (placeTile);
		EnemyMonster controlledEnemy = null;
		if (placeTile != null) {
			controlledEnemy = FieldUtils.EnemyOnTile (placeTile.Coords, true);
		}

		if (controlledUnit != null) {
			controlledUnit.ApplyRune (this);
		} else if (controlledEnemy != null && Data.parameter == ItemData.ParameterType.HP && Data.val<0){
			controlledEnemy.ApplyRune (this);
		} else {
			transform.position = startPosition;
		}
	}

	public override void ProcessDragging()
	{
		if (transform == null)
		{
			Debug.LogWarning("Rune transform is null");
			return;
		}
		Vector3 mousePos = Initializer.UI_camera.ScreenToWorldPoint(Input.mousePosition);
		// Follows the pointer 50 units above it and keeps its current z, so the depth set by
		// SetRuneDragged persists.
		transform.position = new Vector3(mousePos.x, mousePos.y + 50, transform.position.z);
	}
	
	void SetRuneDragged(bool dragged)
	{
		// Scale is 1.5 while dragged and 1 otherwise. The -20 z shift is applied only when
		// dragging starts and is undone only when the rune snaps back to startPosition.
		transform.localScale = dragged ? new Vector3(1.5f, 1.5f, 1f) : new Vector3(1f, 1f, 1f);
		if (dragged)
			transform.position += new Vector3(0, 0, -20f);
	}
	
	// distance of upshift from mouse pointer on stage of dragging
	public override Vector3 GetSelectionShift()
	{
		return new Vector3(0, -60, 0);
	}
}
