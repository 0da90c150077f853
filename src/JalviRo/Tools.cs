/*
 * Turns the server's JSON answer into PList nodes and reads typed values from them.
 * ReadPListTypeResultFromNetworkBytes parses the bytes with Json.NET and converts the tree through
 * ToPList. It then splits the tree into the result node and an error description. The GetPList*
 * readers fetch fields from a PListDict, and every number goes through its string form and a
 * double parse. UnpackNetworkData and DataToBase64CompressedData turn base64 gzip into bytes and
 * back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Ionic.Zlib;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PList;
using PList.PListPrimitives;
using static PList.PListContainer;

public partial class JalviRo
{
	public enum DataFormat
	{
		Xml,
		Json,
		PlistELREVAN
	}

	public enum BillingProvider
	{
		Android
	}

	/// <summary>
	/// Reading the server's answers and packing data for it. An answer is the JSON envelope
	/// {"error":{"code","title","msg","trace"},"result":...}; a code of -1 or no code is no error.
	/// </summary>
	public static class Tools
	{
		/// <summary>
		/// Keeps an error that came before; otherwise reads the envelope. The result is read even
		/// when the envelope carries an error, since some answers send data with their error.
		/// </summary>
		public static GSErrorDescription ReadPListTypeResultFromNetworkBytes<T>(GSErrorDescription errorDescription, byte[] data, out T result) where T : class, IPListElement
		{
			result = null;
			if (errorDescription.ErrorCode != ErrorCodes.NoError)
				return errorDescription;
			try
			{
				JToken root;
				// DateParseHandling.None keeps date-like strings as strings, so they reach
				// ToPList's default branch with their text unchanged.
				using (var reader = new JsonTextReader(new StreamReader(new MemoryStream(data), Encoding.UTF8)) { DateParseHandling = DateParseHandling.None })
					root = JToken.ReadFrom(reader);
				// A top level that is not an object fails here or on the next lookup and ends in
				// the catch as an exception description.
				var envelope = (PListDict)ToPList(root);
				IPListElement res;
				if (envelope.TryGetValue("result", out res))
					result = res as T;
				var error = GetPlistDict(envelope, "error");
				int code = GetPListInt(error, "code", -1);
				if (code != -1)
					return GSErrorDescription.CreateDescription(code, GetPListString(error, "title"), GetPListString(error, "msg") ?? string.Empty, GetPListString(error, "trace", string.Empty));
				// Only an answer with no error code gets here; a missing time keeps the earlier
				// timestamp, and a real is truncated.
				errorDescription.timestamp = GetPListInt(envelope, "time", errorDescription.timestamp);
				return errorDescription;
			}
			catch (Exception e)
			{
				return new GSErrorDescription(e);
			}
		}

		/// <summary>
		/// Object members that are JSON null are skipped, but a null array item is added as a null
		/// node; any token type not listed, strings included, becomes a PListString.
		/// </summary>
		static IPListElement ToPList(JToken token)
		{
			switch (token.Type)
			{
			case JTokenType.Object:
				var dict = new PListDict();
				foreach (var p in (JObject)token)
					if (p.Value.Type != JTokenType.Null)
						dict[p.Key] = ToPList(p.Value);
				return dict;
			case JTokenType.Array:
				var arr = new PListArray();
				foreach (var t in token)
					arr.Add(ToPList(t));
				return arr;
			case JTokenType.Integer:
				return new PListInteger((long)token);
			case JTokenType.Float:
				return new PListReal((double)token);
			case JTokenType.Boolean:
				return new PListBool((bool)token);
			case JTokenType.Null:
				return null;
			default:
				return new PListString((string)token);
			}
		}

		/// <summary>
		/// Unwraps nodes recursively: dicts become Dictionary&lt;string, object&gt;, arrays become
		/// List&lt;object&gt;, primitives become their Value, and null gives null.
		/// </summary>
		static object ToObject(IPListElement e)
		{
			if (e is PListDict) return PListDictToDictionary((PListDict)e);
			if (e is PListArray) return ((PListArray)e).ConvertAll(ToObject);
			if (e is PListString) return ((PListString)e).Value;
			if (e is PListInteger) return ((PListInteger)e).Value;
			if (e is PListReal) return ((PListReal)e).Value;
			if (e is PListBool) return ((PListBool)e).Value;
			if (e is PListData) return ((PListData)e).Value;
			return null;
		}

		public static Dictionary<string, object> PListDictToDictionary(PListDict dict)
		{
			var result = new Dictionary<string, object>();
			if (dict != null)
				foreach (var kvp in dict)
					result[kvp.Key] = ToObject(kvp.Value);
			return result;
		}

		public static PListDict GetPlistDict(PListDict dict, string key)
		{
			IPListElement e;
			return dict != null && dict.TryGetValue(key, out e) ? e as PListDict : null;
		}

		public static string GetPListString(PListDict dict, string key, string defaultValue = null)
		{
			IPListElement e;
			// Dicts and arrays give the default; scalars are formatted with the invariant culture,
			// so a real 2.5 reads "2.5" and a bool reads "True".
			if (dict == null || !dict.TryGetValue(key, out e) || e is PListDict || e is PListArray)
				return defaultValue;
			return Convert.ToString(ToObject(e), System.Globalization.CultureInfo.InvariantCulture);
		}

		public static int GetPListInt(PListDict dict, string key, int defaultValue = 0)
		{
			// The cast truncates toward zero: "7.9" gives 7 and "-7.9" gives -7.
			return (int)GetPListReal(dict, key, defaultValue);
		}

		public static float GetPListFloat(PListDict dict, string key, float defaultValue = 0f)
		{
			return (float)GetPListReal(dict, key, defaultValue);
		}

		public static bool GetPListBool(PListDict dict, string key, bool defaultValue = false)
		{
			IPListElement e;
			if (dict == null || !dict.TryGetValue(key, out e))
				return defaultValue;
			if (e is PListBool)
				return ((PListBool)e).Value;
			// A non-bool value is true when it parses to a nonzero number, so 1 and "2" are true
			// and 0 is false; text such as "true" doesn't parse and gives the default.
			return GetPListReal(dict, key, defaultValue ? 1 : 0) != 0;
		}

		static double GetPListReal(PListDict dict, string key, double defaultValue)
		{
			string s = GetPListString(dict, key);
			double d;
			if (s == null || !double.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d))
				return defaultValue;
			return d;
		}

		/// <summary> base64 of gzip (the *_b64_gzip_xml_data fields) to the unpacked bytes; null for no data. </summary>
		public static byte[] UnpackNetworkData(string packed)
		{
			// Null or empty input gives null; bad base64 or data that isn't gzip throws to the
			// caller.
			if (string.IsNullOrEmpty(packed))
				return null;
			using (var gz = new GZipStream(new MemoryStream(Convert.FromBase64String(packed)), CompressionMode.Decompress))
			using (var ms = new MemoryStream())
			{
				WriteFullStream(gz, ms);
				return ms.ToArray();
			}
		}

		public static string DataToBase64CompressedData(byte[] data)
		{
			using (var ms = new MemoryStream())
			{
				// The gzip stream is closed before ToArray so its last block and trailer reach ms;
				// ToArray still works on the closed MemoryStream.
				using (var gz = new GZipStream(ms, CompressionMode.Compress))
					gz.Write(data, 0, data.Length);
				return Convert.ToBase64String(ms.ToArray());
			}
		}

		public static void WriteFullStream(Stream from, Stream to)
		{
			from.CopyTo(to);
		}

		public static string GetMD5(string text)
		{
			return GetMD5(Encoding.UTF8.GetBytes(text));
		}

		public static string GetMD5(byte[] data)
		{
			// Lower-case hex of the 16-byte hash, 32 characters.
			return Convert.ToHexStringLower(MD5.HashData(data));
		}

		public static string GSDataFormatName(DataFormat format)
		{
			return format == DataFormat.PlistELREVAN ? "plist" : format.ToString().ToLowerInvariant();
		}

		public static DataFormat GSDataFormat(string name)
		{
			DataFormat format;
			// A case-insensitive parse: "json" gives Json, while "plist" or any unknown name falls
			// back to PlistELREVAN.
			return Enum.TryParse(name, true, out format) ? format : DataFormat.PlistELREVAN;
		}
	}
}
