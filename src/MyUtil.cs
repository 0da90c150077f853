using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// The game's helpers: text, numbers, dates, lists, colors, serialization (JSON or XML) and gzip packing.
/// </summary>
public static partial class MyUtil
{
	#region Colors

	public static Color BUTTON_LABEL_GREEN_COLOR = GetColor(38, 77, 0);
	public static Color BUTTON_LABEL_YELLOW_COLOR = GetColor(102, 51, 0);
	public static Color BUTTON_LABEL_BROWN_COLOR = GetColor(77, 38, 13);
	public static Color BUTTON_LABEL_DISABLED = GetColor(64, 64, 64);
	public static Color LIGHT_GREY = GetColor(191, 191, 191);
	public static Color EMERALD_GREEN_COLOR = GetColor(80, 200, 120);

	public static Color NORMAL_NAME_COLOR = GetColor(255, 255, 255);
	public static Color THIS_PLAYER_NAME_COLOR = GetColor(153, 255, 0);
	public static Color NORMAL_BG_COLOR = GetColor(255, 255, 255);
	public static Color NORMAL_FRAME_COLOR = GetColor(140, 110, 80);
	public static Color THIS_PLAYER_BG_COLOR = GetColor(200, 255, 160);
	public static Color GOLD_BG_COLOR = GetColor(255, 230, 120);
	public static Color GOLD_FRAME_COLOR = GetColor(255, 200, 0);
	public static Color SILVER_BG_COLOR = GetColor(225, 230, 240);
	public static Color SILVER_FRAME_COLOR = GetColor(190, 195, 205);
	public static Color BRONZE_BG_COLOR = GetColor(240, 190, 140);
	public static Color BRONZE_FRAME_COLOR = GetColor(205, 127, 50);

	public static Color GUILD_DEFAULT_BG_COLOR = NORMAL_BG_COLOR;
	public static Color GUILD_DEFAULT_FRAME_COLOR = NORMAL_FRAME_COLOR;
	public static Color GUILD_FIRST_BG_COLOR = GOLD_BG_COLOR;
	public static Color GUILD_FIRST_FRAME_COLOR = GOLD_FRAME_COLOR;
	public static Color GUILD_SECOND_BG_COLOR = SILVER_BG_COLOR;
	public static Color GUILD_SECOND_FRAME_COLOR = SILVER_FRAME_COLOR;
	public static Color GUILD_THIRD_BG_COLOR = BRONZE_BG_COLOR;
	public static Color GUILD_THIRD_FRAME_COLOR = BRONZE_FRAME_COLOR;
	public static Color GUILD_MY_BG_COLOR = THIS_PLAYER_BG_COLOR;
	public static Color GUILD_MY_FRAME_COLOR = GetColor(120, 200, 60);
	public static Color GUILD_MASTER_BG_COLOR = GOLD_BG_COLOR;
	public static Color GUILD_MASTER_FRAME_COLOR = GOLD_FRAME_COLOR;
	public static Color GUILD_OFFICER_BG_COLOR = SILVER_BG_COLOR;
	public static Color GUILD_OFFICER_FRAME_COLOR = SILVER_FRAME_COLOR;
	public static Color GUILD_MEMBER_BG_COLOR = NORMAL_BG_COLOR;
	public static Color GUILD_MEMBER_FRAME_COLOR = NORMAL_FRAME_COLOR;
	public static Color GUILD_REQUEST_BG_COLOR = GetColor(200, 220, 255);
	public static Color GUILD_REQUEST_FRAME_COLOR = GetColor(100, 140, 220);

	/// <summary>
	/// A color from 0..255 components and a 0..1 alpha.
	/// </summary>
	public static Color GetColor(float r, float g, float b, float a = 1f)
	{
		return new Color(r / 255f, g / 255f, b / 255f, a);
	}

	/// <summary>
	/// A color from a name ("white", "red" ...), "#rrggbb" or "r,g,b" (0..255).
	/// </summary>
	public static Color ColorByString(string str, float alpha = 1f)
	{
		str = str.Trim().ToLowerInvariant();
		Color color;
		switch (str)
		{
			case "white": color = Color.white; break;
			case "black": color = Color.black; break;
			case "red": color = Color.red; break;
			case "green": color = Color.green; break;
			case "blue": color = Color.blue; break;
			case "yellow": color = Color.yellow; break;
			case "magenta": color = Color.magenta; break;
			case "grey":
			case "gray": color = Color.gray; break;
			default:
				if (str.StartsWith("#"))
				{
					int rgb = int.Parse(str.Substring(1), NumberStyles.HexNumber);
					color = GetColor(rgb >> 16 & 255, rgb >> 8 & 255, rgb & 255);
				}
				else
				{
					Vector3 v = Vector3ByString(str);
					color = GetColor(v.x, v.y, v.z);
				}
				break;
		}
		color.a = alpha;
		return color;
	}

	public static Vector3 Vector3ByString(string str)
	{
		string[] parts = str.Split(new char[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);
		return new Vector3(ParseStringToFloat(parts[0]), ParseStringToFloat(parts[1]), ParseStringToFloat(parts[2]));
	}

	/// <summary>
	/// The color with r, g and b multiplied by tint; alpha is kept.
	/// </summary>
	public static Color applyColorTint(Color color, float tint)
	{
		return new Color(color.r * tint, color.g * tint, color.b * tint, color.a);
	}

	/// <summary>
	/// Removes the "[rrggbb]" and "[-]" color tags of a label text.
	/// </summary>
	public static string DelAllColorsFromString(string str)
	{
		return Regex.Replace(str, @"\[[0-9a-fA-F]{6}\]|\[-\]", string.Empty);
	}

	/// <summary>
	/// Makes every "[rrggbb]" color tag of a label text darker (half the brightness).
	/// </summary>
	public static string ReplaceColorsToDarker(string str)
	{
		return Regex.Replace(str, @"\[([0-9a-fA-F]{6})\]", m =>
		{
			int rgb = int.Parse(m.Groups[1].Value, NumberStyles.HexNumber);
			return "[" + ((rgb >> 17 & 127) << 16 | (rgb >> 9 & 127) << 8 | rgb >> 1 & 127).ToString("x6") + "]";
		});
	}

	#endregion

	#region Numbers and text

	public static float ParseStringToFloat(string str)
	{
		return float.Parse(str.Trim().Replace(',', '.'), CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// A float from a config cell; an empty cell is 0, a percent is a fraction ("10%" gives 0.1).
	/// </summary>
	public static float ValueToFloat(string str)
	{
		if (string.IsNullOrEmpty(str)) return 0f;
		return str.Contains("%") ? ParseStringToFloat(str.Split('%')[0]) / 100f : ParseStringToFloat(str);
	}

	public static string FloatToStr(float value)
	{
		return value.ToString("0.##", CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// 9999 -> "9999", 15500 -> "15.5K", 2000000 -> "2M", 3100000000 -> "3.1B".
	/// </summary>
	public static string GetShortNumberString(long number)
	{
		long abs = Math.Abs(number);
		if (abs >= 1000000000L) return FloatToStr((float)Math.Floor(number / 100000000.0) / 10f) + "B";
		if (abs >= 1000000L) return FloatToStr((float)Math.Floor(number / 100000.0) / 10f) + "M";
		if (abs >= 10000L) return FloatToStr((float)Math.Floor(number / 100.0) / 10f) + "K";
		return number.ToString(CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// A Roman numeral; with emptyForZero, 0 (or less) gives an empty string, else "0".
	/// </summary>
	public static string Int2Roman(int number, bool emptyForZero = false)
	{
		if (number <= 0) return emptyForZero ? string.Empty : number.ToString();
		int[] values = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
		string[] numerals = { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };
		StringBuilder result = new StringBuilder();
		for (int i = 0; i < values.Length; i++)
		{
			for (; number >= values[i]; number -= values[i])
			{
				result.Append(numerals[i]);
			}
		}
		return result.ToString();
	}

	/// <summary>
	/// The y of the point at x on the line through p1 and p2.
	/// </summary>
	public static float GetYpointOnLine(Vector2 p1, Vector2 p2, float x)
	{
		return p1.y + (x - p1.x) * (p2.y - p1.y) / (p2.x - p1.x);
	}

	/// <summary>
	/// The value modulo m, never negative: -1.IntMod(5) is 4.
	/// </summary>
	public static int IntMod(this int value, int m)
	{
		return (value % m + m) % m;
	}

	public static int GlobalRandomInt(int min, int max)
	{
		return UnityEngine.Random.Range(min, max);
	}

	public static float RandomFloat(System.Random random, float min, float max)
	{
		return min + (float)random.NextDouble() * (max - min);
	}

	public static string RandomString(int length = 8)
	{
		const string chars = "abcdefghijklmnopqrstuvwxyz0123456789";
		StringBuilder result = new StringBuilder();
		for (int i = 0; i < length; i++)
		{
			result.Append(chars[UnityEngine.Random.Range(0, chars.Length)]);
		}
		return result.ToString();
	}

	public static string GetRandomGuestName()
	{
		return "Guest" + UnityEngine.Random.Range(100000, 1000000);
	}

	public static string GetNewGuidString()
	{
		return Guid.NewGuid().ToString();
	}

	public static bool StringIsLatin(string str)
	{
		return Regex.IsMatch(str, "^[a-zA-Z]*$");
	}

	public static bool StringIsLatinOrDigits(string str)
	{
		return Regex.IsMatch(str, "^[a-zA-Z0-9]*$");
	}

	public static bool StringIsLatinOrDigitsWithExrtaChars(string str, List<char> extraChars)
	{
		foreach (char c in str)
		{
			if (!(c < 128 && char.IsLetterOrDigit(c)) && !extraChars.Contains(c)) return false;
		}
		return true;
	}

	/// <summary>
	/// True when every letter of the string is Latin or Cyrillic (other characters are allowed).
	/// </summary>
	public static bool StringHasLatinOrCirillicOnlyLetters(string str)
	{
		foreach (char c in str)
		{
			if (char.IsLetter(c) && !(c < 128 || (c >= '\u0400' && c <= '\u04FF'))) return false;
		}
		return true;
	}

	public static bool StringHasTwoSpacesInRow(string str)
	{
		return str.Contains("  ");
	}

	public static string EncodeTo64(string str)
	{
		return Convert.ToBase64String(GetBytes(str));
	}

	public static string DecodeFrom64(string str)
	{
		return GetString(Convert.FromBase64String(str));
	}

	/// <summary>
	/// The path without its ".xlsx" extension.
	/// </summary>
	public static string StripFromXlsxExt(this string path)
	{
		return path.EndsWith(".xlsx") ? path.Substring(0, path.Length - 5) : path;
	}

	public static byte[] GetBytes(string str)
	{
		return Encoding.UTF8.GetBytes(str);
	}

	public static string GetString(byte[] bytes)
	{
		return Encoding.UTF8.GetString(bytes);
	}

	#endregion

	#region Lists

	public static List<int> StringToIntList(string str, char separator = ',')
	{
		return StringToStringList(str, separator).ConvertAll(s => int.Parse(s.Trim(), CultureInfo.InvariantCulture));
	}

	public static List<int> IntListFromString(string str)
	{
		return StringToIntList(str);
	}

	public static List<string> StringToStringList(string str, char separator = ',')
	{
		return new List<string>(str.Split(new char[] { separator }, StringSplitOptions.RemoveEmptyEntries));
	}

	public static string ListToString<T>(IEnumerable<T> list)
	{
		return string.Join(",", list);
	}

	public static string IntListToString(List<int> list)
	{
		return ListToString(list);
	}

	public static string StringListToString(List<string> list)
	{
		return ListToString(list);
	}

	public static List<T> CopyList<T>(List<T> list)
	{
		return new List<T>(list);
	}

	public static List<T> RemoveEquals<T>(List<T> list)
	{
		List<T> result = new List<T>();
		foreach (T item in list)
		{
			if (!result.Contains(item)) result.Add(item);
		}
		return result;
	}

	public static List<T> ToList<T>(this ArrayList list)
	{
		List<T> result = new List<T>();
		foreach (object item in list)
		{
			result.Add((T)item);
		}
		return result;
	}

	/// <summary>
	/// Picks an element at random, each with the chance of its weight among all weights.
	/// </summary>
	public static T GetRandomElementByWeight<T>(this List<KeyValuePair<T, float>> list, System.Random random)
	{
		float total = 0f;
		foreach (KeyValuePair<T, float> kvp in list) total += kvp.Value;
		float roll = RandomFloat(random, 0f, total);
		foreach (KeyValuePair<T, float> kvp in list)
		{
			roll -= kvp.Value;
			if (roll < 0f) return kvp.Key;
		}
		return list[list.Count - 1].Key;
	}

	public static Dictionary<int, int> GetDictionaryFromPairsArray(Pair[] pairs)
	{
		Dictionary<int, int> result = new Dictionary<int, int>();
		if (pairs != null)
		{
			foreach (Pair pair in pairs) result[pair.a] = pair.b;
		}
		return result;
	}

	public static Pair[] GetPairsArrayFromDictionary(Dictionary<int, int> dict)
	{
		List<Pair> result = new List<Pair>();
		foreach (KeyValuePair<int, int> kvp in dict) result.Add(new Pair(kvp.Key, kvp.Value));
		return result.ToArray();
	}

	#endregion

	#region Dates and times

	private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	private static readonly string[] DateFormats = { "yyyy-MM-dd'T'HH:mm:ss", "yyyy-MM-dd'T'HH:mm:ss.FFFFFFFK", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd", "dd.MM.yyyy HH:mm:ss", "dd.MM.yyyy HH:mm", "dd.MM.yyyy" };

	public static int DateToTimestamp(DateTime date)
	{
		return (int)(date - Epoch).TotalSeconds;
	}

	public static DateTime TimestampToDateTime(double timestamp)
	{
		return Epoch.AddSeconds(timestamp);
	}

	/// <summary>
	/// Reads "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-dd", "dd.MM.yyyy" (with or without the time).
	/// </summary>
	public static DateTime ParseDateTimeFromString(string str)
	{
		return DateTime.ParseExact(str.Trim(), DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None);
	}

	public static DateTime ParseDateFromString(string str)
	{
		return ParseDateTimeFromString(str);
	}

	public static string ParseStringFromDate(DateTime date)
	{
		return date.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
	}

	public static string GetDateFormat(DateTime date)
	{
		return date.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
	}

	public static string GetISO8601DateFormat(DateTime date)
	{
		return date.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss.fffK", CultureInfo.InvariantCulture);
	}

	public static DateTime GetDateFromISO8601StringFormat(string str)
	{
		return DateTime.Parse(str, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
	}

	/// <summary>
	/// The first date from 'from' (itself included) that falls on the day of week.
	/// </summary>
	public static DateTime Next(DateTime from, DayOfWeek day)
	{
		return from.AddDays(((int)day - (int)from.DayOfWeek + 7) % 7);
	}

	public static DateTime RandomDate(DateTime from, DateTime to)
	{
		return from.AddTicks((long)(UnityEngine.Random.value * (to - from).Ticks));
	}

	/// <summary>
	/// Day names or numbers (1 = Monday ... 7 = Sunday) separated by ',', ';' or spaces.
	/// </summary>
	public static List<DayOfWeek> ParseDaysOfWeekToArray(string str)
	{
		List<DayOfWeek> result = new List<DayOfWeek>();
		foreach (string part in str.Split(new char[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries))
		{
			int num;
			result.Add(int.TryParse(part, out num) ? (DayOfWeek)(num % 7) : (DayOfWeek)Enum.Parse(typeof(DayOfWeek), part, true));
		}
		return result;
	}

	/// <summary>
	/// "1 d 02:03:04" (the day unit from the texts), or "02:03:04" under a day.
	/// </summary>
	public static string GetShortTimeFormat(int seconds)
	{
		return GetShortTimeFormat(TimeSpan.FromSeconds(seconds));
	}

	public static string GetShortTimeFormat(TimeSpan time)
	{
		string hms = string.Format("{0:00}:{1:00}:{2:00}", time.Hours, time.Minutes, time.Seconds);
		return time.Days > 0 ? DaysText(time) + " " + hms : hms;
	}

	/// <summary> Whole days with the day unit of the texts ("3 d"). </summary>
	static string DaysText(TimeSpan time)
	{
		return Localization.instance.Get("#castle_build_time_days").Replace("%days%", time.Days.ToString());
	}

	public static string GetHoursTimeFormat(TimeSpan time)
	{
		return Localization.instance.Get("#castle_build_time_hours_minutes").Replace("%hours%", ((int)time.TotalHours).ToString()).Replace("%minutes%", time.Minutes.ToString());
	}

	public static string GetMinutesTimeFormat(TimeSpan time)
	{
		return Localization.instance.Get("#time_minutes_seconds").Replace("%minutes%", ((int)time.TotalMinutes).ToString()).Replace("%seconds%", time.Seconds.ToString());
	}

	/// <summary>
	/// Whole days ("3 d") from a number of seconds, or the short time format under a day.
	/// </summary>
	public static string GetTimeFormatDaysOnly(long seconds)
	{
		TimeSpan time = TimeSpan.FromSeconds(seconds);
		return time.Days > 0 ? DaysText(time) : GetShortTimeFormat(time);
	}

	public static string GetDateFromSecondsPassed(int seconds)
	{
		return GetShortTimeFormat(TimeSpan.FromSeconds(seconds));
	}

	#endregion

	#region Serialization

	/// <summary>
	/// An object from bytes of JSON (when json and the text is JSON) or else XML. A JSON field names the
	/// part of the object to read. Errors are logged and give default(T) unless throwOnError.
	/// </summary>
	public static T BytesToObject<T>(byte[] data, bool json = true, bool throwOnError = true, string field = "")
	{
		try
		{
			string str = GetString(data);
			if (json && IsJson(str))
			{
				JToken token = JsonConvert.DeserializeObject<JToken>(str, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
				if (!string.IsNullOrEmpty(field)) token = token[field];
				return token == null ? default(T) : token.ToObject<T>();
			}
			return XmlToObject<T>(str);
		}
		catch (Exception e)
		{
			if (throwOnError) throw;
			Debug.LogError("BytesToObject<" + typeof(T).Name + ">: " + e.Message);
			return default(T);
		}
	}

	/// <summary>
	/// An object as JSON or XML text, optionally under a JSON field, gzipped and in base64.
	/// </summary>
	public static string GetObjectString(object obj, bool json, bool zip = true, bool base64 = true, string field = "")
	{
		if (json && !string.IsNullOrEmpty(field))
		{
			obj = new Dictionary<string, object> { { field, obj } };
		}
		byte[] bytes = GetBytes(ObjectToString(obj, json));
		if (zip) bytes = Zip(bytes);
		return base64 ? Convert.ToBase64String(bytes) : GetString(bytes);
	}

	public static string ObjectToString(object obj, bool json)
	{
		if (json) return ObjectToJsonString(obj);
		XmlSerializer serializer = new XmlSerializer(obj.GetType());
		using (StringWriter writer = new StringWriter(CultureInfo.InvariantCulture))
		{
			serializer.Serialize(writer, obj);
			return writer.ToString();
		}
	}

	/// <summary>
	/// An object from JSON or XML text.
	/// </summary>
	public static T StringToObject<T>(string str)
	{
		return IsJson(str) ? JsonStringToObject<T>(str) : XmlToObject<T>(str);
	}

	public static string ObjectToJsonString(object obj)
	{
		return JsonConvert.SerializeObject(obj);
	}

	public static T JsonStringToObject<T>(string str)
	{
		return JsonConvert.DeserializeObject<T>(str);
	}

	public static T[] JsonFieldToArray<T>(string json, string field)
	{
		JToken token = JObject.Parse(json)[field];
		return token == null ? new T[0] : token.ToObject<T[]>();
	}

	static readonly Dictionary<string, XmlSerializer> xmlSerializers = new Dictionary<string, XmlSerializer>();

	/// <summary>
	/// Reads the object under the document's own root element (the helpers write "DocumentElement").
	/// </summary>
	private static T XmlToObject<T>(string str)
	{
		string root = System.Xml.Linq.XDocument.Parse(str).Root.Name.LocalName;
		string key = typeof(T).FullName + "/" + root;
		XmlSerializer serializer;
		if (!xmlSerializers.TryGetValue(key, out serializer))
			xmlSerializers[key] = serializer = new XmlSerializer(typeof(T), new XmlRootAttribute(root));
		using (StringReader reader = new StringReader(str))
		{
			return (T)serializer.Deserialize(reader);
		}
	}

	private static bool IsJson(string str)
	{
		str = str.TrimStart('\uFEFF', ' ', '\t', '\r', '\n');
		return str.StartsWith("{") || str.StartsWith("[");
	}

	/// <summary>
	/// Drops the empty elements ("&lt;a /&gt;", "&lt;a&gt;&lt;/a&gt;") of an XML text.
	/// </summary>
	public static string RemoveEmptyTagsFromXml(string xml)
	{
		return Regex.Replace(xml, @"<[\w:.-]+\s*/>|<([\w:.-]+)>\s*</\1>", string.Empty);
	}

	/// <summary>
	/// True when a value of type 'from' converts to 'to' by a conversion operator of either type.
	/// </summary>
	public static bool CanConvert(Type from, Type to)
	{
		return GetConversion(from, to) != null;
	}

	public static object ImplicitCast(Type from, object value, Type to)
	{
		if (to.IsAssignableFrom(from)) return value;
		return GetConversion(from, to).Invoke(null, new object[] { value });
	}

	private static MethodInfo GetConversion(Type from, Type to)
	{
		foreach (Type type in new Type[] { from, to })
		{
			foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Static))
			{
				if ((method.Name == "op_Implicit" || method.Name == "op_Explicit") && method.ReturnType == to
					&& method.GetParameters()[0].ParameterType == from)
				{
					return method;
				}
			}
		}
		return null;
	}

	#endregion

	#region Packing

	/// <summary>
	/// The request body: the form fields as a JSON object, gzipped when zip.
	/// </summary>
	public static byte[] GetPlainFormData(NameValueCollection formData, bool zip)
	{
		Dictionary<string, string> fields = new Dictionary<string, string>();
		foreach (string key in formData.AllKeys)
		{
			fields[key] = formData[key];
		}
		byte[] bytes = GetBytes(ObjectToJsonString(fields));
		return zip ? Zip(bytes) : bytes;
	}

	/// <summary>
	/// The text of gzipped bytes (bytes that are not gzipped are read as they are).
	/// </summary>
	public static string GetUnzipString(byte[] data)
	{
		if (data.Length < 2 || data[0] != 0x1f || data[1] != 0x8b) return GetString(data);
		using (GZipStream gzip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
		using (MemoryStream result = new MemoryStream())
		{
			gzip.CopyTo(result);
			return GetString(result.ToArray());
		}
	}

	public static string GetUnzipStringFromBytesArray(byte[] data)
	{
		return GetUnzipString(data);
	}

	public static string GetUnzippedFromBase64(string str)
	{
		return GetUnzipString(Convert.FromBase64String(str));
	}

	private static byte[] Zip(byte[] data)
	{
		using (MemoryStream result = new MemoryStream())
		{
			using (GZipStream gzip = new GZipStream(result, CompressionMode.Compress))
			{
				gzip.Write(data, 0, data.Length);
			}
			return result.ToArray();
		}
	}

	#endregion

	public static void OpenUrlFunction(string url)
	{
		Application.OpenURL(url);
	}

	public static void SetLayerRecursively(GameObject obj, int layer)
	{
		obj.layer = layer;
		foreach (Transform child in obj.transform)
		{
			SetLayerRecursively(child.gameObject, layer);
		}
	}
}
