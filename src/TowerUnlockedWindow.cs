/*
 * Fills the tower-unlocked popup for a building, fits its sprite into a fixed height band and
 * shows the window. Its button closes the popup and opens the castle window for the stored
 * building id.
 */
using System;
using UnityEngine;
public class TowerUnlockedWindow : WindowScriptCore<TowerUnlockedWindow>
{
	/// <summary>
	/// These static caches are looked up through the singleton instance, so they outlive a single
	/// showing and need the instance to exist.
	/// </summary>
	private static UILabel _TowerName_TF = null;
	private static UILabel TowerName_TF {
		get{
			if(_TowerName_TF == null) {
				_TowerName_TF = TowerUnlockedWindow.instance.transform.Find("Center/TowerContainer/TowerName_TF").GetComponent<UILabel>();
			}
			return _TowerName_TF;
		}
	}

	private static UILabel _TowerDescr_TF = null;
	private static UILabel TowerDescr_TF {
		get{
			if(_TowerDescr_TF == null) {
				_TowerDescr_TF = TowerUnlockedWindow.instance.transform.Find("Center/TowerContainer/Description/TowerDescr_TF").GetComponent<UILabel>();
			}
			return _TowerDescr_TF;
		}
	}

	private static UISprite _TowerSprite = null;
	private static UISprite TowerSprite {
		get{
			if(_TowerSprite == null) {
				_TowerSprite = TowerUnlockedWindow.instance.transform.Find("Center/TowerContainer/TowerSprite").GetComponent<UISprite>();
			}
			return _TowerSprite;
		}
	}

	private GameObject _GreatButton;
	private GameObject GreatButton{
		get{
			if(_GreatButton == null)
			{
				_GreatButton = transform.Find("Center/GreatButton").gameObject;
			}
			return _GreatButton;
		}
	}

	/// <summary>
	/// Marks the lookup as done, so a sprite without the component is searched only once and the
	/// value then stays null.
	/// </summary>
	private static bool _loadPictureInited = false;
	private static LoadFromAtlasChangeable _loadPicture;
	private static LoadFromAtlasChangeable loadPicture {
		get {
			if(_loadPicture == null && !_loadPictureInited){
				_loadPicture = TowerSprite.GetComponent<LoadFromAtlasChangeable>();
				_loadPictureInited = true;
			}
			return _loadPicture;
		}
	}

	/// <summary>
	/// Building id from the last ShowTowerUnlockedWindow call, read when the button is pressed.
	/// </summary>
	private static int castleId = 0;
	
	public static void ShowTowerUnlockedWindow(int buildingId){
	
		CastleBuildinsData building = CastleBuildingsHelper.getLastCastleId(buildingId);
		if (loadPicture != null) {
			loadPicture.setPictureName (building.sprite);
		}
		TowerSprite.spriteName = building.sprite;
		TowerSprite.MakePixelPerfect();

		// The height after MakePixelPerfect is clamped to 200..400 and the width scaled by the
		// same factor; height 100 gives factor 2 and y 200, height 500 gives factor 0.8 and y 400,
		// and heights in between stay as they are.
		float height = TowerSprite.transform.localScale.y;
		float tmpSize = 200f;

		if (height > 400f){
			tmpSize = 400f;
		}

		if (height < 200f || height > 400f) {
			float koef =  tmpSize / height;
			TowerSprite.transform.localScale = new Vector3 (koef * TowerSprite.transform.localScale.x, tmpSize, TowerSprite.transform.localScale.z);
		}
		
		// The name and description keys come from the lower-cased subtype, as #subtype_name and
		// #subtype_description.
		TowerName_TF.text = Localization.instance.Get ("#" + building.subType.ToString().ToLower() + "_name");

		TowerDescr_TF.text = Localization.instance.Get ("#" + building.subType.ToString().ToLower() + "_description");
		castleId = building.id;

		WindowManager.ShowWindow(TowerUnlockedWindow.NAME, null, false, false, false);

		TutorialListener.GetTrigger("TOWER_UNLOCKED_WINDOW_SHOWED");
	}
	
	void Start () {

		ButtonEventListener.AddFunctionToButton(GreatButton, onGreatButton);
	}
	void onGreatButton() {

		Hide();
		CastleWindow.OpenCastelWindow(castleId);
	}
}
