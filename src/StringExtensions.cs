using System.Collections.Generic;

namespace StringExtensions
{
	/// <summary>
	/// MyUtil's text forms of objects and lists, as extension methods.
	/// </summary>
	public static class ObjectStringExtensions
	{
		public static string GetObjectString(this object obj, bool json, bool zip, bool base64, string field)
		{
			return MyUtil.GetObjectString(obj, json, zip, base64, field);
		}

		public static string ListToString<T>(this IEnumerable<T> list)
		{
			return MyUtil.ListToString(list);
		}
	}
}
