// Stand-in for HOTween's Holoville.HOTween.Plugins: reads and builds the tweened value types as lists of numbers.
using System;
using UnityEngine;

namespace Holoville.HOTween.Plugins
{
	public static class PlugValue
	{
		public static float[] Get(object v)
		{
			switch (v)
			{
				case Vector3 a: return new[] { a.x, a.y, a.z };
				case Vector2 a: return new[] { a.x, a.y };
				case Color c: return new[] { c.r, c.g, c.b, c.a };
				case Quaternion q: return new[] { q.x, q.y, q.z, q.w };
				// Other types must be IConvertible here, so a Rect fails, while HOTween tweens a
				// Rect with its PlugRect.
				default: return new[] { Convert.ToSingle(v) };
			}
		}

		public static object Make(Type type, float[] a)
		{
			if (type == typeof(Vector3)) return new Vector3(a[0], a[1], a[2]);
			if (type == typeof(Vector2)) return new Vector2(a[0], a[1]);
			if (type == typeof(Color)) return new Color(a[0], a[1], a[2], a[3]);
			if (type == typeof(Quaternion))
			{
				float n = (float)Math.Sqrt(a[0] * a[0] + a[1] * a[1] + a[2] * a[2] + a[3] * a[3]);
				return new Quaternion(a[0] / n, a[1] / n, a[2] / n, a[3] / n);
			}
			return Convert.ChangeType(a[0], type);
		}
	}
}
