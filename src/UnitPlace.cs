/*
 * A backpack slot that shows a monster, a premium chest, an essence reward or nothing. Each Init
 * method kills any frame tween, activates one child image, clears the data of the others and
 * repaints the background through initDecor, so HasMonster, hasChest and hasEssence follow the
 * last call. Collided hit-tests a world-space point against the slot's rectangle.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;

public class UnitPlace : MonoBehaviourExt
{
	public static Color GREY = MyUtil.GetColor(255.0f, 255.0f, 255.0f, 1.00f);
	public static Color GREY_FADED = MyUtil.GetColor(255.0f, 255.0f, 255.0f, 0.33f);
	public static Color YELLOW = MyUtil.GetColor(255.0f, 255.0f, 0.0f, 1.00f);
	public static Color YELLOW_FADED = MyUtil.GetColor(255.0f, 255.0f, 0.0f, 0.33f);
	public static Color GREEN = MyUtil.GetColor(144.00f, 255.0f, 0.0f, 1.00f);
	public static Color GREEN_FADED = MyUtil.GetColor(144.00f, 255.0f, 0.0f, 0.10f);
	public static Color LIGHT_GREEN = MyUtil.GetColor(144.00f, 255.0f, 0.0f, 1.00f);
	public static Color LIGHT_GREEN_FADED = MyUtil.GetColor(144.00f, 255.0f, 0.0f, 0.10f);

	/// <summary>
	/// Multiplies the background shade in initDecor; initEmtyPlace resets it to white.
	/// </summary>
	public Color tintColor = Color.white;

	/// <summary>
	/// Applied to the monster image when fade_img is set: white at half alpha.
	/// </summary>
	private static Color FADED_COLOR = new Color(1f, 1f, 1f, 0.5f);

	ReserveMonster _Monster_Pic; 
	public ReserveMonster Monster_Pic {
		get {
			if (_Monster_Pic == null) {
				_Monster_Pic = transform.Find ("Monster_Img").GetComponent<ReserveMonster>();
			}
			return _Monster_Pic;
		}
	}
	
	PremiumChest _chestPic;
	public PremiumChest chestPic	
	{
		get 
		{
			if(_chestPic == null)
			{
				_chestPic = transform.Find("Chest_Img").GetComponent<PremiumChest>();				
			}
			return _chestPic;
		}
	}

	BackPackEssence _essencePic;
	public BackPackEssence essencePic {
		get {
			if(_essencePic == null)
			{
				_essencePic = transform.Find("Essence_Img").GetComponent<BackPackEssence>();	
			}
			return _essencePic;
		}
	}

	UISprite _unitFrame;
	public UISprite unitFrame {
		get {
			if (_unitFrame == null) {
				_unitFrame =  transform.Find ("Unit_Frame").GetComponent<UISprite> ();
			}
			return _unitFrame;
		}
	}

	UISprite _unitSkull;
	public UISprite unitSkull {
		get {
			if (_unitSkull == null) {
				_unitSkull = transform.Find ("Unit_Skull").GetComponent<UISprite>();
			}
			return _unitSkull;
		}
	}

	UISprite _UnitPlace_BG;
	public UISprite UnitPlace_BG{
		get{
			if(_UnitPlace_BG == null){
				_UnitPlace_BG = transform.Find("UnitPlace_BG").GetComponent<UISprite>();
			}
			return _UnitPlace_BG;
		}
	}

	public int placeInd;

	/// <summary>
	/// These read child data that every Init method clears for the two kinds it does not show, so
	/// after any Init call at most one of them is true.
	/// </summary>
	public bool HasMonster {get {return Monster_Pic.Data != null;} }
	public bool hasChest {get {return chestPic.data != null;} }
	public bool hasEssence {get {return essencePic.count > 0;}}

	/// <summary>
	/// Keeps the background sprite assignment and MakePixelPerfect to the first initDecor call.
	/// </summary>
	private bool decorInited = false;

	/// <summary>
	/// When show_frame is set, the frame blinks between frame_color and faded_frame_color over 0.75
	/// s; default colors are transparent black.
	/// </summary>
	public void InitUnitPlace (MonsterData monster, int index, List<int> realIds, bool fade_img = false, bool show_frame = false,
	                           Color frame_color = default(Color), Color faded_frame_color = default(Color)) {
		unitSkull.enabled = false;
		// Killing the running tween first stops an earlier blink from overwriting the new frame
		// color.
		HOTween.Kill(unitFrame);
		unitFrame.enabled = show_frame;
		bool need_blink = show_frame;
		if (show_frame) {
			unitFrame.color = frame_color;
			if (need_blink) {
				MyUtil.BounceTweenColor(unitFrame, 0.75f, frame_color, faded_frame_color,
				                        null, null, true, EaseType.Linear, EaseType.OutElastic);
			}
		}

		Color colorTint = fade_img ? FADED_COLOR : Color.white;
		Monster_Pic.gameObject.SetActive(true);
		chestPic.gameObject.SetActive (false);
		essencePic.gameObject.SetActive(false);
		// Monster data is reassigned only for a different or non-positive real_id: the same
		// real_id 42 keeps the existing object, while real_id 0 always replaces it.
		if (Monster_Pic.Data == null || Monster_Pic.Data.real_id != monster.real_id || monster.real_id <= 0) {
			Monster_Pic.Data = monster;
		}

		// While the sell window is shown, icons are built without the count of realIds.
		if(WindowScriptCore<SellWindow>.IsInstantiatedAndShown()){
			Monster_Pic.InitIcons();
		}else{
			Monster_Pic.InitIcons(realIds.Count);
		}

		Monster_Pic.applyColorTintWithAlpha(colorTint);
		chestPic.data = null;
		essencePic.count = 0;
		// Depth grows with the slot index, so slot 3 (depth 17) draws over slot 2 (depth 16).
		Monster_Pic.Image.depth = 14 + index;
		initDecor(index);
		Monster_Pic.Label.text = string.Empty;
	}
	/// <summary>
	/// Every Init method hides the skull again, so this must be called after initialization.
	/// </summary>
	public void EnableSkull(bool enabled = true){
		unitSkull.enabled = enabled;
	}
	public void InitChestPlace (PremiumChestData chest, int index) {
		unitSkull.enabled = false;
		HOTween.Kill(unitFrame);
		unitFrame.enabled = false;
		Monster_Pic.gameObject.SetActive(false);
		chestPic.gameObject.SetActive(true);
		essencePic.gameObject.SetActive(false);
		chestPic.data = chest;
		chestPic.init();
		Monster_Pic.Data = null;
		essencePic.count = 0;
		initDecor(index);
	}

	public void InitEssencePlace(LevelReward.RewardType type, int count, int index) {
		unitSkull.enabled = false;
		HOTween.Kill(unitFrame);
		unitFrame.enabled = false;
		Monster_Pic.gameObject.SetActive(false);
		chestPic.gameObject.SetActive (false);
		essencePic.gameObject.SetActive(true);
		Monster_Pic.Data = null;
		chestPic.data = null;
		essencePic.count = count;
		essencePic.EssenceType = type;
		essencePic.init();
		initDecor(index);
	}

	public void initEmtyPlace (int index) {
		unitSkull.enabled = false;
		HOTween.Kill(unitFrame);
		unitFrame.enabled = false;
		Monster_Pic.gameObject.SetActive(false);
		chestPic.gameObject.SetActive (false);
		essencePic.gameObject.SetActive(false);
		Monster_Pic.Data = null;
		chestPic.data = null;
		essencePic.count = 0;
		tintColor = UnityEngine.Color.white;
		initDecor(index);
	}


	private void initDecor(int index) {
		// The shade repeats every five slots: index 0 or 5 gives 0.65 and index 4 gives 0.93. The
		// three-argument Color keeps alpha at 1.
		float scale = 1f - 0.07f * (5 - (index % 5));
		UnitPlace_BG.color = new Color(scale * tintColor.r, scale * tintColor.g, scale * tintColor.b);
		if (!decorInited) {
			decorInited = true;
			UnitPlace_BG.spriteName = DecorDataHelper.getTileByName("castle");
			UnitPlace_BG.MakePixelPerfect();
		}
	}

	public bool Collided(Vector3 globalPos)
	{
		Vector3 myPos = transform.position;
		// Both half-extents are scaled by the x component of lossyScale. Example: PLACE_RECT (100,
		// 80) at scale 0.5 accepts points within 25 by 20 of the centre, edges included.
		Vector2 scaledRect = BackpackUnitsController.PLACE_RECT * transform.lossyScale.x;
		float dx = Mathf.Abs(myPos.x - globalPos.x);
		float dy = Mathf.Abs(myPos.y - globalPos.y);
		bool result = dx <= scaledRect.x / 2 && dy <= scaledRect.y / 2;
		return result;
	}
}
