// Stand-in for CodeStage.AntiCheat's ObscuredTypes: plain value holders (nothing is obscured) that convert to and from their value and are written to XML and JSON as that value.
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	[Newtonsoft.Json.JsonConverter(typeof(PlainValueJsonConverter))]
	public struct ObscuredInt : IXmlSerializable
	{
		/// <summary>
		/// The value is held plain here, while CodeStage.AntiCheat keeps it encrypted in memory and
		/// reports a change made from outside to its cheat detector; this stub never reports one.
		/// </summary>
		int value;
		public static implicit operator ObscuredInt(int v) { return new ObscuredInt { value = v }; }
		public static implicit operator int(ObscuredInt v) { return v.value; }
		public static ObscuredInt operator ++(ObscuredInt v) { return v.value + 1; }
		public static ObscuredInt operator --(ObscuredInt v) { return v.value - 1; }
		public override string ToString() { return value.ToString(); }
		public override bool Equals(object o) { return o is ObscuredInt x && x.value == value; }
		public override int GetHashCode() { return value.GetHashCode(); }
		XmlSchema IXmlSerializable.GetSchema() { return null; }
		void IXmlSerializable.ReadXml(XmlReader r) { value = r.ReadElementContentAsInt(); }
		void IXmlSerializable.WriteXml(XmlWriter w) { w.WriteValue(value); }
	}

	[Newtonsoft.Json.JsonConverter(typeof(PlainValueJsonConverter))]
	public struct ObscuredLong : IXmlSerializable
	{
		long value;
		public static implicit operator ObscuredLong(long v) { return new ObscuredLong { value = v }; }
		public static implicit operator long(ObscuredLong v) { return v.value; }
		public override string ToString() { return value.ToString(); }
		public override bool Equals(object o) { return o is ObscuredLong x && x.value == value; }
		public override int GetHashCode() { return value.GetHashCode(); }
		XmlSchema IXmlSerializable.GetSchema() { return null; }
		void IXmlSerializable.ReadXml(XmlReader r) { value = r.ReadElementContentAsLong(); }
		void IXmlSerializable.WriteXml(XmlWriter w) { w.WriteValue(value); }
	}

	[Newtonsoft.Json.JsonConverter(typeof(PlainValueJsonConverter))]
	public struct ObscuredFloat : IXmlSerializable
	{
		float value;
		public static implicit operator ObscuredFloat(float v) { return new ObscuredFloat { value = v }; }
		public static implicit operator float(ObscuredFloat v) { return v.value; }
		public override string ToString() { return value.ToString(); }
		public string ToString(string format) { return value.ToString(format); }
		public override bool Equals(object o) { return o is ObscuredFloat x && x.value.Equals(value); }
		public override int GetHashCode() { return value.GetHashCode(); }
		XmlSchema IXmlSerializable.GetSchema() { return null; }
		void IXmlSerializable.ReadXml(XmlReader r) { value = r.ReadElementContentAsFloat(); }
		void IXmlSerializable.WriteXml(XmlWriter w) { w.WriteValue(value); }
	}

	[Newtonsoft.Json.JsonConverter(typeof(PlainValueJsonConverter))]
	public struct ObscuredDouble : IXmlSerializable
	{
		double value;
		public static implicit operator ObscuredDouble(double v) { return new ObscuredDouble { value = v }; }
		public static implicit operator double(ObscuredDouble v) { return v.value; }
		public override string ToString() { return value.ToString(); }
		public string ToString(string format) { return value.ToString(format); }
		public override bool Equals(object o) { return o is ObscuredDouble x && x.value.Equals(value); }
		public override int GetHashCode() { return value.GetHashCode(); }
		XmlSchema IXmlSerializable.GetSchema() { return null; }
		void IXmlSerializable.ReadXml(XmlReader r) { value = r.ReadElementContentAsDouble(); }
		void IXmlSerializable.WriteXml(XmlWriter w) { w.WriteValue(value); }
	}

	[Newtonsoft.Json.JsonConverter(typeof(PlainValueJsonConverter))]
	public struct ObscuredBool : IXmlSerializable
	{
		bool value;
		public static implicit operator ObscuredBool(bool v) { return new ObscuredBool { value = v }; }
		public static implicit operator bool(ObscuredBool v) { return v.value; }
		public override string ToString() { return value.ToString(); }
		public override bool Equals(object o) { return o is ObscuredBool x && x.value == value; }
		public override int GetHashCode() { return value.GetHashCode(); }
		XmlSchema IXmlSerializable.GetSchema() { return null; }
		void IXmlSerializable.ReadXml(XmlReader r) { value = r.ReadElementContentAsBoolean(); }
		void IXmlSerializable.WriteXml(XmlWriter w) { w.WriteValue(value); }
	}

	/// <summary>Written to XML as x and y elements, like Vector2.</summary>
	public struct ObscuredVector2
	{
		public float x, y;
		public static implicit operator ObscuredVector2(Vector2 v) { return new ObscuredVector2 { x = v.x, y = v.y }; }
		public static implicit operator Vector2(ObscuredVector2 v) { return new Vector2(v.x, v.y); }
		public override string ToString() { return ((Vector2)this).ToString(); }
		public override bool Equals(object o) { return o is ObscuredVector2 v && v.x.Equals(x) && v.y.Equals(y); }
		public override int GetHashCode() { return ((Vector2)this).GetHashCode(); }
	}

	/// <summary>A null string converts to a null ObscuredString and back.</summary>
	[Newtonsoft.Json.JsonConverter(typeof(PlainValueJsonConverter))]
	public class ObscuredString : IXmlSerializable
	{
		string value;
		public static implicit operator ObscuredString(string v) { return v == null ? null : new ObscuredString { value = v }; }
		public static implicit operator string(ObscuredString v) { return v?.value; }
		public static bool operator ==(ObscuredString a, ObscuredString b) { return a?.value == b?.value; }
		public static bool operator !=(ObscuredString a, ObscuredString b) { return a?.value != b?.value; }
		public override string ToString() { return value; }
		public override bool Equals(object o) { return o is ObscuredString s && s.value == value; }
		public override int GetHashCode() { return value?.GetHashCode() ?? 0; }
		XmlSchema IXmlSerializable.GetSchema() { return null; }
		void IXmlSerializable.ReadXml(XmlReader r) { value = r.ReadElementContentAsString(); }
		void IXmlSerializable.WriteXml(XmlWriter w) { w.WriteString(value); }
	}

	/// <summary>Reads and writes an obscured value in JSON as its plain value.</summary>
	public sealed class PlainValueJsonConverter : Newtonsoft.Json.JsonConverter
	{
		static System.Reflection.MethodInfo Cast(System.Type t, bool toObscured)
		{
			return System.Array.Find(t.GetMethods(), m => m.Name == "op_Implicit" && (m.ReturnType == t) == toObscured);
		}
		public override bool CanConvert(System.Type t) { return true; }
		public override object ReadJson(Newtonsoft.Json.JsonReader r, System.Type t, object existing, Newtonsoft.Json.JsonSerializer s)
		{
			System.Reflection.MethodInfo m = Cast(t, true);
			return m.Invoke(null, new[] { s.Deserialize(r, m.GetParameters()[0].ParameterType) });
		}
		public override void WriteJson(Newtonsoft.Json.JsonWriter w, object v, Newtonsoft.Json.JsonSerializer s)
		{
			s.Serialize(w, Cast(v.GetType(), false).Invoke(null, new[] { v }));
		}
	}
}
