/*
 * Spells each Cyrillic letter in Latin by finding it, case-insensitively, in a 33-letter string
 * and taking the spelling at the same index in a parallel array; every other character passes
 * through unchanged.
 */
using System.Text;

namespace Transliteration
{
	public enum TransliterationType
	{
		ISO
	}

	/// <summary>
	/// Writes Cyrillic (Russian) text in Latin letters, for labels whose font has no Cyrillic.
	/// </summary>
	public static class Transliteration
	{
		private const string Cyrillic = "абвгдеёжзийклмнопрстуфхцчшщъыьэюя";
		/// <summary>
		/// Latin[i] spells Cyrillic[i]; the two empty entries make their letters vanish.
		/// </summary>
		private static readonly string[] Latin = { "a", "b", "v", "g", "d", "e", "yo", "zh", "z", "i", "j", "k", "l", "m", "n", "o", "p", "r", "s", "t",
			"u", "f", "x", "cz", "ch", "sh", "shh", "", "y", "", "e", "yu", "ya" };

		public static string Front(string text, TransliterationType type)
		{
			StringBuilder result = new StringBuilder();
			foreach (char c in text)
			{
				int i = Cyrillic.IndexOf(char.ToLowerInvariant(c));
				if (i < 0)
				{
					result.Append(c);
				}
				else if (char.IsUpper(c) && Latin[i].Length > 0)
				{
					// Only the first Latin letter is capitalised, so a two-letter spelling "zh"
					// becomes "Zh".
					result.Append(char.ToUpperInvariant(Latin[i][0])).Append(Latin[i].Substring(1));
				}
				else
				{
					result.Append(Latin[i]);
				}
			}
			return result.ToString();
		}
	}
}
