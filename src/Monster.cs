using Holoville.HOTween;
using UnityEngine;

/// <summary>
/// The view of one monster: its picture ("Image" child), frame, place on the field or in the
/// backpack and its MonsterData. Field, army and backpack monsters derive from it.
/// </summary>
public class Monster : MonoBehaviour
{
	static readonly float BREATH_TIME = 1.2f;
	static readonly float BREATH_SCALE = 1.04f;

	private MonsterData _data = new MonsterData();
	private Vector2 _coords;
	private UISprite _image;
	private UISprite _frame;
	private UISprite _shadow;
	private bool breathing;
	protected bool breathingBlocked;
	protected Vector3 ImageScale = Vector3.one;

	public bool InfoBlocked { get; set; }
	public bool UseShifts { get; set; }
	public bool EvolveRecipeKnown { get; set; }

	public Monster()
	{
		UseShifts = true;
	}

	public virtual MonsterData Data
	{
		get { return _data; }
		set
		{
			_data = value;
			if (value == null) return;
			ShowPicture();
			FieldMonster fieldMonster = this as FieldMonster;
			if (fieldMonster != null)
			{
				if (FieldController.inField) value.fieldView = fieldMonster;
				else value.backpackArmyView = fieldMonster;
			}
			else if (this is BackpackMonster)
			{
				value.backpackPlaceView = (BackpackMonster)this;
			}
		}
	}

	public virtual Vector2 Coords
	{
		get { return _coords; }
		set { _coords = value; }
	}

	public UISprite Image
	{
		get
		{
			if (_image == null)
				_image = transform.Find("Image").GetComponent<UISprite>();
			return _image;
		}
	}

	public UISprite Frame
	{
		get
		{
			if (_frame == null)
				_frame = transform.Find("Frame").GetComponent<UISprite>();
			return _frame;
		}
	}

	public UISprite Shadow
	{
		get
		{
			if (_shadow == null)
				_shadow = transform.Find("Shadow").GetComponent<UISprite>();
			return _shadow;
		}
	}

	/// <summary>
	/// Turns the picture, e.g. to face the enemies' side.
	/// </summary>
	public void ApplyEulerAngles(Vector3 angles)
	{
		Image.transform.localEulerAngles = angles;
	}

	/// <summary>
	/// The monster's big picture (its own atlas) in the monster's tint.
	/// </summary>
	void ShowPicture()
	{
		Image.atlas = NewAtlasHandler.CheckForPictureAndLoadAtlas(Data.image);
		Image.spriteName = Data.image;
		Image.color = Data.color;
	}

	public virtual void Start()
	{
		if (Data == null) return;
		ShowPicture();
		ResizePicture();
		CheckStartBreathing();
	}

	/// <summary>
	/// Sizes the picture by the sprite and the monster's image scale, moved by its shifts.
	/// </summary>
	protected virtual void ResizePicture()
	{
		if (Data == null) return;
		Image.MakePixelPerfect();
		ImageScale = Image.transform.localScale * Data.imageScale;
		Image.transform.localScale = ImageScale;
		if (UseShifts)
			Image.transform.localPosition = new Vector3(Data.image_x_shift, Data.image_y_shift, Image.transform.localPosition.z);
	}

	public void applyMonsterScale(float scale)
	{
		transform.localScale = new Vector3(scale, scale, 1f);
	}

	/// <summary>
	/// Starts the idle breathing (the picture slowly grows and shrinks) unless it runs or is blocked.
	/// </summary>
	public void CheckStartBreathing()
	{
		if (breathing || breathingBlocked || Data == null || Data.IsWall) return;
		breathing = true;
		Breathe(true);
	}

	void Breathe(bool up)
	{
		if (!breathing || breathingBlocked || this == null) { breathing = false; return; }
		Vector3 target = up ? new Vector3(ImageScale.x, ImageScale.y * BREATH_SCALE, ImageScale.z) : ImageScale;
		HOTween.To(Image.transform, BREATH_TIME, new TweenParms().Prop("localScale", target).OnComplete(() => Breathe(!up)));
	}

	public void StopBreathing()
	{
		breathing = false;
		HOTween.Kill(Image.transform);
		Image.transform.localScale = ImageScale;
	}

	public virtual void applyColorTint(Color color)
	{
		Image.color = new Color(color.r, color.g, color.b, Image.color.a);
	}

	public void applyColorTintWithAlpha(Color color)
	{
		Image.color = color;
	}

	public void SwitchShaderToAdditive(bool additive = true)
	{
		Image.color = additive ? new Color(1f, 1f, 1f, 0.5f) : Color.white;
	}

	public void SetChosen(bool chosen)
	{
		Frame.enabled = chosen;
	}

	/// <summary>
	/// Shows the monster, fading in (from transparent) when fade is true, at once when it is false.
	/// </summary>
	public void ShowNewTweened(bool fade = true)
	{
		gameObject.SetActive(true);
		if (!fade) return;
		Color target = Image.color;
		Image.color = new Color(target.r, target.g, target.b, 0f);
		HOTween.To(Image, 0.3f, new TweenParms().Prop("color", target));
	}

	public Rect GetMonsterRect()
	{
		Vector3 size = Image.transform.lossyScale;
		Vector3 center = Image.transform.position;
		return new Rect(center.x - size.x / 2f, center.y - size.y / 2f, size.x, size.y);
	}

	public bool inBackpack()
	{
		return transform.parent != null && transform.parent.GetComponent<UnitPlace>() != null;
	}

	public virtual bool TileCollided(Vector3 globalPos)
	{
		Rect rect = GetMonsterRect();
		return globalPos.x >= rect.x && globalPos.x <= rect.x + rect.width && globalPos.y >= rect.y && globalPos.y <= rect.y + rect.height;
	}

	public virtual bool Collided(Vector3 globalPos)
	{
		return TileCollided(globalPos);
	}
}
