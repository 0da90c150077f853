/*
 * A scene-wide tooltip overlay reached through the static instance, which Start assigns. It shows
 * four kinds of popups: a text tip whose delegate is re-read every frame, a row of monster icons
 * cloned from a prefab, enemy monster info, and a rune description. The text and monster popups
 * share one body object and one background, and each layout step positions the background first
 * and then places other widgets from it. A touch with more than one finger hides the text/monster
 * body and the enemy info.
 */
using UnityEngine;
using System.Collections.Generic;

public class DescriptionListener : MonoBehaviourExt {
	
	/// <summary>
	/// Null until Start runs on the scene object.
	/// </summary>
	public static DescriptionListener instance;
	
	/// <summary>
	/// Loaded from Resources once and shared by all instances because the field is static.
	/// </summary>
	private static GameObject _monsterPref;
	private static GameObject monsterPref {
		get {
			if (_monsterPref == null)
				_monsterPref = (GameObject)Resources.Load("Prefabs/DescriptionMonster");
			return _monsterPref;
			}
	}
	
	private EnemyMonsterInfoDescription _EnemyMonsterInfo;
	
	private EnemyMonsterInfoDescription EnemyMonsterInfo {
		get {
			if (_EnemyMonsterInfo == null)
				_EnemyMonsterInfo = transform.Find("EnemyMonsterInfo").GetComponent<EnemyMonsterInfoDescription>();
			return _EnemyMonsterInfo;
			}
	}
	
	private GameObject _descriptionBody;

	private GameObject descriptionBody {
		get {
			if (_descriptionBody == null)
				_descriptionBody = transform.Find("DescriptionBody").gameObject;
			return _descriptionBody;
			}
	}

	
	private UILabel _descriptionText;
	
	private UILabel descriptionText {
		get {
			if (_descriptionText == null)
				_descriptionText = descriptionBody.transform.Find("DescriptionText_TF").GetComponent<UILabel>();
			return _descriptionText;
			}
	}
	
	private UILabel _monsterTitle;
	
	private UILabel monsterTitle {
		get {
			if (_monsterTitle == null)
				_monsterTitle = descriptionBody.transform.Find("MonsterTitle_TF").GetComponent<UILabel>();
			return _monsterTitle;
			}
	}	
	
	/// <summary>
	/// Clones made by ShowMonsterDescription; HideDescription destroys them and starts a new list.
	/// </summary>
	private List<GameObject> monsters = new List<GameObject>();
	
	private UISprite _monsterBG;
	
	private UISprite monsterBG {
		get {
			if (_monsterBG == null)
				_monsterBG = descriptionBody.transform.Find("MonsterDescription_BG").GetComponent<UISprite>();
			return _monsterBG;
			}
	}
	
	private UISprite _monsterFrame;
	
	private UISprite monsterFrame {
		get {
			if (_monsterFrame == null)
				_monsterFrame = descriptionBody.transform.Find("MonsterDescription_Frame").GetComponent<UISprite>();
			return _monsterFrame;
			}
	}	
	
	private Transform _BG;
	
	private Transform BG {
		get {
			if (_BG == null)
				_BG = descriptionBody.transform.Find("Description_BG");
			return _BG;
			}
	}
	
	/// <summary>
	/// Margin kept between the monster popup's background and the bottom and top screen edges.
	/// </summary>
	private static float BOTTOM_DELTA = 80f;
	
	/// <summary>
	/// Horizontal step between monster icons, also the background width added per monster.
	/// </summary>
	private static float X_MONSTER_SHIFT = 100f;
	
	private void Start () {
		instance = this;
		descriptionBody.SetActive(false);
		EnemyMonsterInfo.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Base background size: x is the text popup width, y the monster popup height.
	/// </summary>
	private Vector3 BACK_SIZE = new Vector3(270f, 165f, 1f);
	
	/// <summary>
	/// Set when a text tip opens and cleared in the Update after HideDescription, not immediately.
	/// </summary>
	public static bool isDescrShown;
	private Common.StringDelegate descrDelegate;
	
	/// <summary>
	/// Background size: x = 270 + shift.x + 4, and y = max(textHeight + 25, 150) + shift.y + 4. So
	/// a text height of 100 gives 150 + shift.y + 4, and a height of 200 gives 225 + shift.y + 4.
	/// The text and body are set and activated before the bounds are measured.
	/// </summary>
	public void ShowDescription (Common.StringDelegate description, Vector3 position, Vector2 backSizeShift, int textShift = 0) {
		justHided = false;
		
		// NGUI treats maxLineCount 0 as no line limit, so the height grows with the text.
		descriptionText.maxLineCount = 0;
		descriptionText.lineWidth = 240 + textShift;
		descriptionText.text = description();
		
		descrDelegate = description;
		
		monsterTitle.text = string.Empty;
		descriptionBody.transform.position = position - new Vector3 (0f, 0f, 20f);
		BG.gameObject.SetActive(true);
		monsterBG.enabled = false;
		monsterFrame.enabled = false;
		descriptionBody.SetActive(true);
		
		// With a left pivot the background extends rightward from its position, and the text is
		// then centred at half its width.
		BG.GetComponent<UISprite>().pivot = UIWidget.Pivot.Left;
		float textHeight = NGUIMath.CalculateAbsoluteWidgetBounds(descriptionText.transform).extents.y * 2f;
		BG.localScale = new Vector3(BACK_SIZE.x, Mathf.Max(textHeight + 25f, 150f), BACK_SIZE.z) + new Vector3(backSizeShift.x, backSizeShift.y, 0f) + new Vector3(4f, 4f, 0f);
		// The background's y is placed 15 below the text's y.
		BG.localPosition = new Vector3(BG.localPosition.x, descriptionText.transform.localPosition.y - 15f, BG.localPosition.z);
		descriptionText.transform.localPosition = new Vector3( BG.localScale.x/2f, descriptionText.transform.localPosition.y, descriptionText.transform.localPosition.z );
		
		isDescrShown = true;
	}
	
	/// <summary>
	/// Monster popups set the delegate to null, so their empty text is not overwritten here.
	/// </summary>
	void Update () {
		if (descriptionBody.activeSelf && descrDelegate != null) {
			descriptionText.text = descrDelegate();
		}
		
		if (Input.touchCount > 1) {
			HideDescription();
			HideEnemyMonsterInfo();
		}
		
		// The one-frame delay lets code that runs later in the hiding frame still see isDescrShown
		// as true.
		if (justHided) {
			justHided = false;
			isDescrShown = false;
		}
	}
	
	private bool justHided;

	/// <summary>
	/// Resets the background x to 0 because ShowMonsterDescription shifts it.
	/// </summary>
	public void HideDescription () {
		justHided = true;
		
		descriptionBody.SetActive(false);
		
		for (int i=monsters.Count-1; i>-1; --i)
			Destroy(monsters[i]);
		
		BG.localPosition = new Vector3(0f, BG.localPosition.y, BG.localPosition.z);
		monsters = new List<GameObject>();
	}
	
	/// <summary>
	/// Example width: 3 monsters give 3*100+30 = 330 with x shifted by -15. 2 monsters give 230,
	/// which is under 239, so x becomes (230-239)/2 = -4.5 instead.
	/// </summary>
	public void ShowMonsterDescription (List<int> mnstrs, Vector3 position, string topStr = "") {
		instance.HideDescription();
		
		for (int i=0; i<mnstrs.Count; ++i) {
			var monster = createDescrMonster(mnstrs[i], descriptionBody.transform, i);
			monsters.Add(monster);
		}
		
		BG.localScale = new Vector3(mnstrs.Count * X_MONSTER_SHIFT + 30f, BACK_SIZE.y, BACK_SIZE.z);
		BG.localPosition += new Vector3( -15f, 0f, 0f);
		
		if (BG.localScale.x < 239f) {
			BG.localPosition = new Vector3( (BG.localScale.x - 239f) / 2f, BG.localPosition.y, BG.localPosition.z );
		}
		
		monsterBG.transform.localScale = BG.localScale;
		monsterBG.transform.localPosition = BG.localPosition;
		
		monsterFrame.transform.localScale = BG.localScale + new Vector3(8f, 8f, 0f);
		monsterFrame.transform.localPosition = BG.localPosition + new Vector3(-4f, 4f, 0f);
		
		descriptionText.text = string.Empty;
		descrDelegate = null;
		
		// An empty topStr uses the default title key; any other value is itself used as a
		// localization key.
		monsterTitle.text = (topStr == string.Empty)? Localization.instance.Get("#map_new_recipes") : Localization.instance.Get(topStr);
		
		monsterTitle.transform.localPosition = new Vector3( BG.localScale.x/2f, monsterTitle.transform.localPosition.y, monsterTitle.transform.localPosition.z );
		
		descriptionBody.transform.position = position;
		// Each edge correction is computed from the original position, so a later correction
		// replaces an earlier one rather than adding to it. The left correction also adds a
		// 10-unit gap.
		if( BG.position.y - BG.localScale.y < Initializer.instance.BottomScreenPos() + BOTTOM_DELTA ) {
			descriptionBody.transform.position = position + new Vector3(0, Initializer.instance.BottomScreenPos() + BOTTOM_DELTA - BG.position.y + BG.localScale.y, 0);
		}
		if( BG.position.y + BG.localScale.y > Initializer.instance.TopScreenPos() - BOTTOM_DELTA - 20f ) {
			descriptionBody.transform.position = position + new Vector3(0, Initializer.instance.TopScreenPos() - BOTTOM_DELTA - BG.position.y - BG.localScale.y, 0);
		}
		if( BG.position.x + BG.localScale.x > Initializer.instance.RightScreenPos() ) {
			descriptionBody.transform.position = position + new Vector3(Initializer.instance.RightScreenPos() - BG.position.x - BG.localScale.x, 0, 0);
		}
		if( BG.position.x < Initializer.instance.LeftScreenPos() ) {
			descriptionBody.transform.position = new Vector3( position.x + Mathf.Abs(Initializer.instance.LeftScreenPos() - BG.position.x) + 10f, position.y, position.z);
		}
		// Local z is forced to -8 after the world-space moves.
		descriptionBody.transform.localPosition = new Vector3(descriptionBody.transform.localPosition.x,descriptionBody.transform.localPosition.y, -8f);
		
		monsterTitle.color = new Color(80f/255f,52f/255f, 0f);
		
		BG.gameObject.SetActive(true);
		monsterBG.enabled = false;
		monsterFrame.enabled = false;
		descriptionBody.SetActive(true);
	}
	
	/// <summary>
	/// Icon x = 100*(num+0.5), giving 50, 150 and 250 for the first three; y is -165*5/6 = -137.5
	/// and z is -3.
	/// </summary>
	private GameObject createDescrMonster (int id, Transform parent, int num) {
		var mnstrObj = GameObject.Instantiate(monsterPref) as GameObject;
		var suit = mnstrObj.transform.Find("Suit").GetComponent<UISprite>();
		
		var data = MonsterDataHelper.GetMonsterDataById(id);
		
		suit.atlas = AtlasHandler.GetSmallMonsterAtlas(data.small_atlas_num);
		suit.spriteName = data.image;
		suit.MakePixelPerfect();
		
		mnstrObj.name = "descrMonster_"+id;
		mnstrObj.transform.parent = parent;
		mnstrObj.transform.localPosition = new Vector3( X_MONSTER_SHIFT*(num+0.5f), -BACK_SIZE.y*5f/6f, -3f );
		return mnstrObj;
	}
	
	/// <summary>
	/// The height passed is the image's local y scale times the monster's lossy y scale.
	/// </summary>
	public void ShowEnemyMonsterInfo (Monster monster) {
		EnemyMonsterInfo.InitMonster(monster.Data);
		EnemyMonsterInfo.InitPosition(monster.Image.transform.position, monster.Image.transform.localScale.y*monster.transform.lossyScale.y);
		
		EnemyMonsterInfo.gameObject.SetActive(true);
	}
	
	public void HideEnemyMonsterInfo () {
		EnemyMonsterInfo.gameObject.SetActive(false);
	}
	
	
	#region RUNE DESCRIPTION
	
	private GameObject _RuneDescription;
	
	/// <summary>
	/// Unlike the other getters, a missing child yields null instead of throwing, which
	/// HideRuneDescription checks for.
	/// </summary>
	private GameObject RuneDescription {
		get {
			if (_RuneDescription != null) {
				return _RuneDescription;
			}
			if (transform.Find("RuneDescriptionBody") != null)
				_RuneDescription = transform.Find("RuneDescriptionBody").gameObject;
			return _RuneDescription;
			}
	}	

	private UILabel _RuneDescriptionTitle;
	
	private UILabel RuneDescriptionTitle {
		get {
			if (_RuneDescriptionTitle == null)
				_RuneDescriptionTitle = transform.Find("RuneDescriptionBody/DescriptionTitle_TF").GetComponent<UILabel>();
			return _RuneDescriptionTitle;
			}
	}			

	private UILabel _RuneDescriptionText;
	
	private UILabel RuneDescriptionText {
		get {
			if (_RuneDescriptionText == null)
				_RuneDescriptionText = transform.Find("RuneDescriptionBody/DescriptionText_TF").GetComponent<UILabel>();
			return _RuneDescriptionText;
			}
	}			
	
	private float TOP_SHIFT = 50f;
	
	private float LEFT_SHIFT = 165f;
	
	private float RIGHT_SHIFT = 165f;
	
	/// <summary>
	/// The popup starts 180 above the point. If that passes top minus 50, it is pinned there and
	/// moved 185 left. If it is then left of left+165, a popup that was moved up goes to 185 right
	/// of the point, and otherwise to left+165. Finally it is clamped to right minus 165.
	/// </summary>
	public void ShowRuneDescription (string title, string descr, Vector3 position) {
		RuneDescriptionTitle.text = title;
		RuneDescriptionText.text = descr;
		
		RuneDescription.transform.position = position + new Vector3(0f, 180f, -30f);
		
		bool wasUp = false;
		if (RuneDescription.transform.position.y > Initializer.instance.TopScreenPos() - TOP_SHIFT) {
			wasUp = true;
			RuneDescription.transform.position = new Vector3( RuneDescription.transform.position.x -  RIGHT_SHIFT - 20f , Initializer.instance.TopScreenPos() - TOP_SHIFT, RuneDescription.transform.position.z);
		}
		
		if (RuneDescription.transform.position.x < Initializer.instance.LeftScreenPos() + LEFT_SHIFT) {
			float posX = wasUp ? position.x + LEFT_SHIFT + 20f : Initializer.instance.LeftScreenPos() + LEFT_SHIFT;
			RuneDescription.transform.position = new Vector3( posX, RuneDescription.transform.position.y, RuneDescription.transform.position.z);
		}
		
		if (RuneDescription.transform.position.x > Initializer.instance.RightScreenPos() - RIGHT_SHIFT) {
			RuneDescription.transform.position = new Vector3( Initializer.instance.RightScreenPos() - RIGHT_SHIFT, RuneDescription.transform.position.y, RuneDescription.transform.position.z);
		}
		
		RuneDescription.SetActive(true);
	}
	
	public void HideRuneDescription () {
		if (RuneDescription == null) return;
		
		RuneDescription.SetActive(false);
	}	
	#endregion	
	
}
