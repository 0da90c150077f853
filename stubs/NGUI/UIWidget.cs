// Stand-in for NGUI's widgets (UIWidget, UISprite, UISlicedSprite, UILabel): components that keep their colour, alpha, depth, sprite and text, and know their size for NGUIMath.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

	public Color color = Color.white;
	public int depth;
	public Pivot pivot = Pivot.Center;

	public float alpha
	{
		get { return color.a; }
		set { color.a = value; }
	}

	/// <summary>Size in the widget's own units, scaled by its transform.</summary>
	internal virtual Vector2 relativeSize { get { return Vector2.one; } }

	/// <summary>Puts the widget on whole pixels.</summary>
	public virtual void MakePixelPerfect()
	{
		Transform t = transform;
		Vector3 s = t.localScale, p = t.localPosition;
		t.localScale = new Vector3(Mathf.Round(s.x), Mathf.Round(s.y), s.z);
		t.localPosition = new Vector3(Mathf.Round(p.x), Mathf.Round(p.y), p.z);
	}
}

public class UISprite : UIWidget
{
	public string spriteName;
	public float fillAmount = 1f;
	UIAtlas mAtlas;

	/// <summary>A sprite whose atlas art is missing gets a blank atlas.</summary>
	public UIAtlas atlas
	{
		get { return mAtlas ?? (mAtlas = new UIAtlas()); }
		set { mAtlas = value; }
	}
}

public class UISlicedSprite : UISprite
{
}

public class UILabel : UIWidget
{
	string mText = "";
	UIFont mFont;
	public int lineWidth;
	public int maxLineCount;

	public string text
	{
		get { return mText; }
		set { mText = value ?? ""; }
	}

	/// <summary>A label whose font art is missing gets a blank font.</summary>
	public UIFont font
	{
		get { return mFont ?? (mFont = new UIFont()); }
		set { mFont = value; }
	}

	public UIFont.SymbolStyle symbolStyle { get { return UIFont.SymbolStyle.Uncolored; } }

	/// <summary>The text wrapped at lineWidth (in pixels; 0 wraps only at line breaks) and cut to maxLineCount lines (0: all).</summary>
	public string processedText
	{
		get
		{
			float scale = transform.localScale.x;
			int perLine = lineWidth > 0 && scale > 0 ? Math.Max(1, (int)(lineWidth / scale / UIFont.CharWidth)) : int.MaxValue;
			List<string> lines = new List<string>();
			foreach (string para in mText.Split('\n'))
			{
				string line = null;
				foreach (string word in para.Split(' '))
				{
					if (line == null) line = word;
					else if (line.Length + 1 + word.Length <= perLine) line += " " + word;
					else { lines.Add(line); line = word; }
				}
				lines.Add(line);
			}
			if (maxLineCount > 0 && lines.Count > maxLineCount)
				lines.RemoveRange(maxLineCount, lines.Count - maxLineCount);
			return string.Join("\n", lines);
		}
	}

	internal override Vector2 relativeSize { get { return font.CalculatePrintedSize(processedText, false, symbolStyle); } }
}
