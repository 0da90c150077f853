using UnityEngine;

/// <summary>
/// One square of the battle grid (or of the backpack): its row and column, background and decor
/// sprites, the highlight frame and the level's tile effect drawn on it.
/// </summary>
public class Tile : MonoBehaviour
{
	public enum TileHighlightning
	{
		NOT_HIGHLIGHTED,
		BLANK,
		LIGHT_BLANK,
		GREEN,
		DRAG_MONSTER,
		ENEMY_IN_RANGE,
		NEW_ENEMY,
		BAD_FOR_CONTRACT_MONSTER,
		BACKPACK_TILE_BLINKING
	}

	public const float WIDTH = 99f;
	public const float HEIGHT = 73f;

	private static readonly Color BLANK_COLOR = new Color(1f, 1f, 1f, 0.5f);
	private static readonly Color LIGHT_BLANK_COLOR = new Color(1f, 1f, 1f, 0.25f);
	private static readonly Color GREEN_COLOR = new Color(0.56f, 1f, 0f, 0.6f);
	private static readonly Color RED_COLOR = new Color(1f, 0.2f, 0.2f, 0.6f);
	private static readonly Color YELLOW_COLOR = new Color(1f, 0.9f, 0f, 0.6f);

	public int row;
	public int column;
	public bool isDark;
	public Vector3 FrameNormalScale = Vector3.one;
	public TileHighlightning curHighlightning = TileHighlightning.NOT_HIGHLIGHTED;

	private GameObject _effect;
	private string _effectName;
	private FieldDecor _fieldDecor;

	public Vector2 Coords
	{
		get { return new Vector2(row, column); }
	}

	private UISprite _Frame, _tile_bg, _tile_decor;
	public UISprite Frame { get { return _Frame ?? (_Frame = transform.Find("Frame").GetComponent<UISprite>()); } }
	public UISprite tile_bg { get { return _tile_bg ?? (_tile_bg = transform.Find("BG").GetComponent<UISprite>()); } }
	public UISprite tile_decor { get { return _tile_decor ?? (_tile_decor = transform.Find("Decor").GetComponent<UISprite>()); } }

	/// <summary>
	/// True when the world point lies inside this tile's rectangle.
	/// </summary>
	public bool Collided(Vector3 globalPos)
	{
		Vector3 local = transform.InverseTransformPoint(globalPos);
		return Mathf.Abs(local.x) <= WIDTH / 2f && Mathf.Abs(local.y) <= HEIGHT / 2f;
	}

	/// <summary>
	/// The background sprite of the decor; a field tile also gets the decor's tile decoration
	/// (dimmed while something stands on the tile).
	/// </summary>
	public void GenerateDecorAndBg(string decorName)
	{
		tile_bg.spriteName = DecorDataHelper.getTileByName(decorName);
		SetNotHighlighted();
		if (this is BackpackTile)
			return;
		GameObject decor = (GameObject)Object.Instantiate(Resources.Load("Prefabs/Decors/" + decorName));
		decor.transform.parent = transform;
		decor.transform.localPosition = new Vector3(0f, 0f, -0.1f);
		_fieldDecor = decor.GetComponent<FieldDecor>();
		_fieldDecor.InitPlace(Coords);
	}

	public void applyColorTint(Color tileTint, Color decorTint)
	{
		tile_bg.color = tileTint;
		tile_decor.color = decorTint;
	}

	public void SetTileHighlight(TileHighlightning highlight)
	{
		curHighlightning = highlight;
		switch (highlight)
		{
			case TileHighlightning.NOT_HIGHLIGHTED:
				SetNotHighlighted();
				break;
			case TileHighlightning.BACKPACK_TILE_BLINKING:
				SetBackpackBlinkingHighlighted();
				break;
			default:
				Frame.enabled = true;
				Frame.transform.localScale = FrameNormalScale;
				Frame.color = highlight == TileHighlightning.BLANK ? BLANK_COLOR
					: highlight == TileHighlightning.LIGHT_BLANK ? LIGHT_BLANK_COLOR
					: highlight == TileHighlightning.GREEN || highlight == TileHighlightning.DRAG_MONSTER ? GREEN_COLOR
					: highlight == TileHighlightning.NEW_ENEMY ? YELLOW_COLOR
					: RED_COLOR;
				break;
		}
	}

	protected virtual void SetBackpackBlinkingHighlighted()
	{
		Frame.enabled = true;
		Frame.color = GREEN_COLOR;
	}

	protected virtual void SetNotHighlighted()
	{
		Frame.enabled = false;
		Frame.color = Color.white;
		Frame.transform.localScale = FrameNormalScale;
	}

	public virtual void SetDark(bool _dark)
	{
		Color color = _dark ? new Color(0.7f, 0.7f, 0.7f, 1f) : Color.white;
		tile_bg.color = color;
		tile_decor.color = color;
		isDark = _dark;
	}

	/// <summary>
	/// Refreshes what depends on the tile's occupancy: the decoration's fade and the level's tile
	/// effect ("e&lt;n&gt;" tiles, named in LevelData.tileEffects), shown while no monster stands on it.
	/// </summary>
	public void UpdateEffects()
	{
		if (_fieldDecor != null)
			_fieldDecor.RecountFade();
		if (_effectName == null)
		{
			_effectName = string.Empty;
			TileData data = FieldCreator.instance.GetTileData(Coords);
			LevelData level = UserDataStorage.currentLevel;
			if (data != null && level != null && level.tileEffects.ContainsKey(data.tile_type))
				_effectName = level.tileEffects[data.tile_type];
		}
		if (_effectName == string.Empty)
			return;
		if (_effect == null)
			_effect = PrefabCreator.CreateEffect(transform, new Vector3(0f, 0f, -0.5f), _effectName, 1f);
		_effect.SetActive(!FieldUtils.TileIsOccupied(Coords));
	}
}
