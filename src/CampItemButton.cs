/*
 * Shows one camp item choice as a button with a title, a description and a sprite scaled to a
 * fixed height. Clicking uses the item and tells CampWindow a choice was made. The static
 * itemChosen flag, shared by every button, lets only the first click across all buttons count
 * until the next Init resets it. Energy and rage items also fly a "+value" label toward the top
 * panel energy bar, then destroy it.
 */
using UnityEngine;
using System;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using CodeStage.AntiCheat.ObscuredTypes;

public class CampItemButton : MonoBehaviourExt
{
	private const float NORMAL_IMAGE_HEIGHT = 100.0f; 
	private UILabel _Text_TF;
	private UILabel _ItemDescr_TF;
	private UISprite _Item_Sprite;
	private GameObject _ItemButton;

	private UILabel Text_TF
	{
		get
		{
			if (_Text_TF == null)
			{
				_Text_TF = transform.Find("ItemButton/Text_TF").GetComponent<UILabel>();
			}
			return _Text_TF;
		}
	}

	private UILabel ItemDescr_TF
	{
		get
		{
			if (_ItemDescr_TF == null)
			{
				_ItemDescr_TF = transform.Find("ItemDescr_TF").GetComponent<UILabel>();
			}
			return _ItemDescr_TF;
		}
	}

	private UISprite Item_Sprite
	{
		get
		{
			if (_Item_Sprite == null)
			{
				_Item_Sprite = transform.Find("Item_Sprite").GetComponent<UISprite>();
			}
			return _Item_Sprite;
		}
	}

	private GameObject ItemButton
	{
		get
		{
			if (_ItemButton == null)
			{
				_ItemButton = transform.Find("ItemButton").gameObject;
			}
			return _ItemButton;
		}
	}

	CampItem campItem;
	/// <summary>
	/// Static, so a single Init call reopens choosing for every button.
	/// </summary>
	private static bool itemChosen;

	void Start ()
	{
		ButtonEventListener.AddFunctionToButton(ItemButton, OnButtonClick);
	}

	public void Init (CampItem camp_item)
	{
		campItem = camp_item;
		itemChosen = false;

		Text_TF.text = campItem.GetTitle();
		ItemDescr_TF.text = campItem.GetDescription();
		Item_Sprite.spriteName = campItem.item_sprite;
		Item_Sprite.MakePixelPerfect();
		// Scales the sprite to a height of 100 while keeping its proportions: a pixel-perfect
		// height of 50 gives a scale of 2.
		float scale = NORMAL_IMAGE_HEIGHT / Item_Sprite.transform.localScale.y;
		Item_Sprite.transform.localScale *= scale;
	}

	private void OnButtonClick ()
	{
		if (itemChosen) {
			return;
		}
		itemChosen = true;
		campItem.UseCampItem();

		CampWindow.OnCampItemChosen();

		if (campItem.itemType == CampItem.CampItemType.ENERGY || campItem.itemType == CampItem.CampItemType.RAGE) {
			ShowFlyEffect();
		}

	}

	private void ShowFlyEffect() {
		string text = string.Empty;
		Vector3 moveTo = Vector3.zero;

		// Percent items show the value times 100, so 0.25 shows "25%"; other items show the raw
		// value.
		string itemStr = campItem.is_procent ? campItem.itemValue * 100 + "%" : campItem.itemValue + String.Empty;

		if (campItem.itemType == CampItem.CampItemType.ENERGY) {
			moveTo = TopPanel.energyBarPosition + new Vector3(0, 0, -10);
			text += ("+" + itemStr + "[energy]");
		} else if (campItem.itemType == CampItem.CampItemType.RAGE) {
			// Rage items also fly to the energy bar position.
			moveTo = TopPanel.energyBarPosition + new Vector3(0, 0, -10);
			text += ("+" + itemStr + "[rage]");
		}

		GameObject label = new GameObject("FILL_ITEM_USED");
		// Placed beside the window manager with its own UIPanel, on this button's layer and 5
		// units closer on z.
		label.transform.parent = WindowManager.instance.transform.parent;
		label.transform.position = new Vector3(0.0f, 0.0f, transform.position.z - 5);
		label.AddComponent<UIPanel>();
		label.layer = gameObject.layer;

		UILabel flyLabel = label.AddComponent<UILabel>();
		flyLabel.font = TopPanel.energyFont;
		flyLabel.transform.localScale = new Vector3(110, 110f, 1);
		flyLabel.text = text;

		TweenDelegate.TweenCallback onComplete = delegate {
			Destroy(label);
		};

		// Three tweens run together. First the label grows to 120 over 0.3 s. After about 0.3 s it
		// moves to the target and shrinks to 40 over 0.55 s, and the move's completion destroys
		// it.
		HOTween.To(flyLabel.transform, 0.55f, new TweenParms().Prop("position", moveTo).OnComplete(onComplete).Delay(0.3f).Ease(EaseType.EaseInCubic));
		HOTween.To(flyLabel.transform, 0.55f, new TweenParms().Prop("localScale", new Vector3(40.0f, 40.0f, 1.0f)).Delay(0.31f).Ease(EaseType.EaseInCubic));
		HOTween.To(flyLabel.transform, 0.3f, new TweenParms().Prop("localScale", new Vector3(120.0f, 120.0f, 1.0f)).Ease(EaseType.EaseOutCubic));



	}
}
