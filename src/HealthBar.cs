using UnityEngine;

/// <summary>
/// The health bar over a field monster: a fill sprite scaled to the health share, with one
/// segment mark per 84 max health, as wide as the monster.
/// </summary>
public class HealthBar : MonoBehaviour
{
	const float WIDTH = 60f;

	private UISprite _fill, _back, _segments;
	UISprite Fill { get { return _fill ?? (_fill = transform.Find("Fill").GetComponent<UISprite>()); } }
	UISprite Back { get { return _back ?? (_back = transform.Find("Back").GetComponent<UISprite>()); } }
	UISprite Segments { get { return _segments ?? (_segments = transform.Find("Segments").GetComponent<UISprite>()); } }

	public float value = 1f;
	private float width = WIDTH;

	public void Init(int segments, int size)
	{
		width = WIDTH * Mathf.Max(1, size);
		Back.transform.localScale = new Vector3(width, Back.transform.localScale.y, 1f);
		Segments.transform.localScale = new Vector3(width, Segments.transform.localScale.y, 1f);
		Segments.enabled = segments > 1;
		Set(1f);
	}

	public void Set(float multiplier)
	{
		value = Mathf.Clamp01(multiplier);
		Fill.transform.localScale = new Vector3(width * value, Fill.transform.localScale.y, 1f);
		Fill.transform.localPosition = new Vector3(-width * (1f - value) / 2f, Fill.transform.localPosition.y, Fill.transform.localPosition.z);
		Fill.color = value > 0.5f ? Color.green : value > 0.25f ? Color.yellow : Color.red;
	}

	public void depthUp(int delta)
	{
		Back.depth += delta;
		Fill.depth += delta;
		Segments.depth += delta;
	}
}
