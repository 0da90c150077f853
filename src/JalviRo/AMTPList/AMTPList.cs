/*
 * Two byte-sized type-code enums; after StringUTF = 6, PListTypeCode jumps to 10 and 13.
 */
using System;

namespace AMTPList
{
	public enum PListTypeCode : byte
	{
		Bool = 0,
		Integer,
		Real,
		Date,
		Data,
		StringAnsi,
		StringUTF,
		Array = 10,
		Dict = 13
	}

	public enum ElemTypeCode : byte
	{
		Bool = 0,
		Int,
		Float,
		Data,
		String,
		Array,
		Dict
	}

}
