// Stand-in for NGUI's UIAtlas and UIFont: the art assets behind sprites and labels (their images are not in this build).
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
	public class Sprite
	{
		public string name;
	}

	public List<Sprite> spriteList = new List<Sprite>();

	/// <summary>The atlas's sprite of that name, or null if the atlas has none.</summary>
	public Sprite GetSprite(string name)
	{
		return spriteList.Find(s => s.name == name);
	}
}

public class UIFont : MonoBehaviour
{
	public enum SymbolStyle { None, Uncolored, Colored }

	/// <summary>Width of a character, in lines (a line is one unit high).</summary>
	internal const float CharWidth = 0.5f;

	/// <summary>Size of the text in font units: widest line by number of lines.</summary>
	public Vector2 CalculatePrintedSize(string text, bool encoding, SymbolStyle symbolStyle)
	{
		string[] lines = text.Split('\n');
		int widest = 0;
		foreach (string l in lines)
			widest = Math.Max(widest, l.Length);
		return new Vector2(widest * CharWidth, lines.Length);
	}
}
