/*
 * Node types for a parsed server answer: PListDict and PListArray hold further nodes, and each
 * primitive wraps one bool, long, double, byte array or string in a public Value field. TypeCode
 * gives each type a fixed number: 13 dict, 10 array, 0 bool, 1 integer, 2 real, 4 data, 5 string.
 */
using System.Collections.Generic;

namespace PList
{
	/// <summary> One node of a server answer; TypeCode is the node's code in the binary format (AMTPList). </summary>
	public interface IPListElement
	{
		int TypeCode { get; }
	}

	public class PListContainer
	{
		/// <summary>
		/// Tools.ToPList leaves out object members whose JSON value is null, so a null member and a
		/// missing key read the same here.
		/// </summary>
		public class PListDict : Dictionary<string, IPListElement>, IPListElement
		{
			public int TypeCode { get { return 13; } }
		}

		public class PListArray : List<IPListElement>, IPListElement
		{
			public int TypeCode { get { return 10; } }
		}
	}
}

namespace PList.PListPrimitives
{
	public class PListBool : IPListElement
	{
		public bool Value;
		public PListBool(bool value) { Value = value; }
		public int TypeCode { get { return 0; } }
	}

	public class PListInteger : IPListElement
	{
		public long Value;
		public PListInteger(long value) { Value = value; }
		public int TypeCode { get { return 1; } }
	}

	public class PListReal : IPListElement
	{
		public double Value;
		public PListReal(double value) { Value = value; }
		public int TypeCode { get { return 2; } }
	}

	public class PListData : IPListElement
	{
		public byte[] Value;
		public PListData(byte[] value) { Value = value; }
		public int TypeCode { get { return 4; } }
	}

	public class PListString : IPListElement
	{
		public string Value;
		public PListString(string value) { Value = value; }
		public int TypeCode { get { return 5; } }
	}
}

