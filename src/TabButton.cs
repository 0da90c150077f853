using UnityEngine;

/// <summary>
/// A tab or toggle button: a background sprite (normal or chosen), an icon and a collider. A chosen tab is not
/// clickable; a disabled one is greyed (and not clickable unless it is only locked by rank, so its click can explain why).
/// </summary>
public class TabButton : MonoBehaviour
{
	public const float CHOSEN_SCALE = 1.1f;
	public const float CHOSEN_BG_SCALE = 1.05f;
	public static Color NORMAL_COLOR = Color.white;
	public static Color DISABLED_COLOR = new Color(0.5f, 0.5f, 0.5f, 1f);

	public string normal_sprite = "tab_normal";
	public string chosen_sprite = "tab_chosen";
	public bool isAvailable = true;

	protected Vector3 backgroundScale;
	private Vector3 iconScale;

	private UISprite _background;
	protected UISprite background
	{
		get
		{
			if (_background == null)
			{
				_background = transform.Find("Background").GetComponent<UISprite>();
				backgroundScale = _background.transform.localScale;
			}
			return _background;
		}
	}

	private UISprite _button_icon;
	protected UISprite button_icon
	{
		get
		{
			if (_button_icon == null)
			{
				_button_icon = transform.Find("button_icon").GetComponent<UISprite>();
				iconScale = _button_icon.transform.localScale;
			}
			return _button_icon;
		}
	}

	protected BoxCollider buttonCollider
	{
		get { return GetComponent<BoxCollider>(); }
	}

	public virtual void SetChosen(bool chosen)
	{
		SetHightlighted(chosen);
		buttonCollider.enabled = !chosen;
	}

	public virtual void SetHightlighted(bool hightlighted)
	{
		background.spriteName = hightlighted ? chosen_sprite : normal_sprite;
		background.transform.localScale = hightlighted ? backgroundScale * CHOSEN_BG_SCALE : backgroundScale;
	}

	public virtual void SetEnabled(bool _enabled, bool isLockByRank = false)
	{
		isAvailable = _enabled;
		buttonCollider.enabled = _enabled || isLockByRank;
		button_icon.color = _enabled ? NORMAL_COLOR : DISABLED_COLOR;
	}

	public virtual void SetButtonIcon(string icon_sprite)
	{
		button_icon.spriteName = icon_sprite;
		button_icon.MakePixelPerfect();
		iconScale = button_icon.transform.localScale;
	}

	/// <summary>
	/// Sets the icon keeping the icon's height.
	/// </summary>
	public void SetButtonIconFixHeight(string icon_sprite)
	{
		button_icon.spriteName = icon_sprite;
		MyUtil.ResizeSpriteByHeight(button_icon);
		iconScale = button_icon.transform.localScale;
	}

	/// <summary>
	/// Stretches the icon's width by the factor.
	/// </summary>
	public void setScaleByX(float scaleX)
	{
		button_icon.transform.localScale = new Vector3(iconScale.x * scaleX, iconScale.y, iconScale.z);
		iconScale = button_icon.transform.localScale;
	}

	/// <summary>
	/// NGUI calls this on press and release: the icon grows while pressed.
	/// </summary>
	void OnPress(bool pressed)
	{
		OnButtonPress(pressed);
	}

	protected virtual void OnButtonPress(bool pressed)
	{
		button_icon.transform.localScale = pressed ? iconScale * CHOSEN_SCALE : iconScale;
	}
}
