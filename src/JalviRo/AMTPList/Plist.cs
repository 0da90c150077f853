/*
 * Serializes a tree of PList elements to a binary stream and parses it back. Write emits an
 * eight-character header, then a 32-bit size that CalcElemAdditionalDataSize computes over the
 * whole tree, then the root through recursive WriteElem. Each element is written as a marker byte
 * followed by its payload, and containers list their children depth-first. Read checks the header,
 * skips the size, and rebuilds the tree in ReadElem using explicit stacks instead of recursion.
 * Both directions must agree on the marker bytes and the payload layouts.
 */
using System;
using System.Text;
using System.IO;
using System.Collections.Generic;
using PList;
using PList.PListPrimitives;
using static PList.PListContainer;

namespace AMTPList
{
	public class Plist
	{
		/// <summary>
		/// Written as raw chars before anything else; Read compares exactly this many chars and
		/// throws on any difference.
		/// </summary>
		private const string Header = "SAS3_PBH";
		/// <summary>
		/// Granularity that _align rounds to for the sizes summed in CalcElemAdditionalDataSize.
		/// </summary>
		private const uint AlignValue = 4;

		// element type codes
		private const int TypeBoolean = 0;
		private const int TypeInteger = 1;
		private const int TypeReal = 2;
		private const int TypeData = 4;
		private const int TypeString = 5;
		/// <summary>
		/// Both string type codes map to the single FormatString marker, so Read always gives back
		/// a plain PListString whichever code was written.
		/// </summary>
		private const int TypeUTF8String = 6;
		private const int TypeArray = 10;
		private const int TypeDict = 13;

		// type markers written to the file
		private const byte FormatBoolean = 0;
		/// <summary>
		/// Markers differ from the type codes above, for example data code 4 is written as marker
		/// 3, so WriteElem and ReadElem switch on different constant sets.
		/// </summary>
		private const byte FormatInteger = 1;
		private const byte FormatReal = 2;
		private const byte FormatData = 3;
		private const byte FormatString = 4;
		private const byte FormatArray = 5;
		private const byte FormatDict = 6;

		public Plist ()
		{
		}

		/// <summary>
		/// Creates or overwrites the file and always reports true; failures surface as exceptions
		/// from File.Open or the writer.
		/// </summary>
		public static bool Write (string fileName, IPListElement root)
		{
			BinaryWriter writer = new BinaryWriter(File.Open(fileName, FileMode.Create));
			Plist.Write(writer, root);
			writer.Flush();
			writer.Close();
			return true;
		}

		public static bool Write (BinaryWriter writer, IPListElement root)
		{
			// write header
			writer.Write(Plist.Header.ToCharArray());

			// write additional data size
			uint elemAdditionalDataSize = Plist.CalcElemAdditionalDataSize(root);
			// Written as a 4-byte uint ahead of the root element; Read reads it only to skip past
			// it.
			writer.Write(elemAdditionalDataSize);

			// write root element
			Plist.WriteElem(writer, root);
			return true;
		}

#region .Read
		public static IPListElement Read (string fileName)
		{
			// The using block disposes the reader, and with it the file, even if parsing throws.
			using (BinaryReader reader = new BinaryReader(File.Open(fileName, FileMode.Open))) {
				IPListElement root = Plist.Read(reader);
				reader.Close();
				return root;
			}
		}

		public static IPListElement Read (BinaryReader reader)
		{
			// read header
			string header = new string(reader.ReadChars(Plist.Header.Length));
			if (!header.Equals(Plist.Header)) {
				throw new Exception("Unknown file header '" + header + "'!!!");
			}

			// read additional data size
			reader.ReadUInt32();

			// read root element
			IPListElement root = Plist.ReadElem(reader);
			return root;
		}
#endregion

		/// <summary>
		/// Rounds up to the next multiple of AlignValue and leaves 0 and exact multiples unchanged:
		/// 13 becomes 16, while 12 stays 12.
		/// </summary>
		private static uint _align (uint size)
		{
			uint alignedSize = size;
			if (alignedSize > 0 && alignedSize % Plist.AlignValue != 0) {
				alignedSize += Plist.AlignValue - alignedSize % Plist.AlignValue;
			}
			return alignedSize;
		}

#region .Write
		/// <summary>
		/// Sums a fixed overhead for each kind of element plus its payload length, recursing into
		/// containers and rounding each element's total with _align; scalars add 0. A 5-byte data
		/// element gives 4 + 5 = 9, aligned to 12. A dict holding key "ab" with an integer gives
		/// align(1*4+8)=12, plus align(1+2+1)=4, plus 0, for 16.
		/// </summary>
		private static uint CalcElemAdditionalDataSize (IPListElement elem)
		{
			uint addEleSize = 0;
			switch (elem.TypeCode)
			{
			case Plist.TypeBoolean: /* format: bool_itf */
				addEleSize = 0;
				break;
			case Plist.TypeInteger: /* format: int_itf */
				addEleSize = 0;
				break;
			case Plist.TypeReal: /* format: float_itf */
				addEleSize = 0;
				break;
			case Plist.TypeData: /* format: byte[]size(4_bytes) + byte[] bytes */
				addEleSize =
					4 + // sizeof(int32)
					(uint)((elem as PListData).Value.Length); // sizeof(byte)[]
				break;
			case Plist.TypeString: /* format: char[]size(4_bytes) + char[] chars */
			case Plist.TypeUTF8String:
				addEleSize =
					4 + // sizeof(int32)
					(uint)((elem as PListString).Value.Length) + // sizeof(char)[]
					1; // NULL-terminator(char)
				break;
			case Plist.TypeArray: /* 1 int32 per element plus 8 bytes, then the elements */
				PListArray arrEle = (elem as PListArray);
				addEleSize =
					(uint)(arrEle.Count * 4 + 8);
				foreach (IPListElement e in arrEle) {
					addEleSize += Plist.CalcElemAdditionalDataSize(e);
				}
				break;
			case Plist.TypeDict: /* 1 int32 per item plus 8 bytes (aligned), then keys and elements */
				PListDict dictEle = (elem as PListDict);
				addEleSize = Plist._align(
					(uint)(dictEle.Values.Count * 4 + 8));
				foreach (var item in dictEle)
				{
					addEleSize += Plist._align(
						(uint)(1 + item.Key.Length + 1)); // size(1_byte) + key bytes(#length) + NULL-terminator(char)
					addEleSize += Plist.CalcElemAdditionalDataSize(item.Value);
				}
				break;
			}
			// Containers are aligned again after their children are added, so every returned total
			// is a multiple of 4.
			addEleSize = Plist._align(addEleSize);
			return addEleSize;
		}

		/// <summary>
		/// Writes one marker byte and the payload for elem, recursing for arrays and dicts so that
		/// children follow their container depth-first. Type codes not handled here write nothing.
		/// </summary>
		private static void WriteElem (BinaryWriter writer, IPListElement elem)
		{
			switch (elem.TypeCode)
			{
			case Plist.TypeBoolean: /* format: bool_itf */
				PListBool boolEle = (elem as PListBool);
				writer.Write(Plist.FormatBoolean);
				// BinaryWriter stores a bool as one byte, which ReadBoolean reads back.
				writer.Write(boolEle.Value);
				break;
			case Plist.TypeInteger: /* format: int_itf */
				PListInteger intEle = (elem as PListInteger);
				writer.Write(Plist.FormatInteger);
				// Cast to int so exactly 4 bytes are written, matching ReadInt32 in ReadElem.
				writer.Write((int)intEle.Value);
				break;
			case Plist.TypeReal: /* format: float_itf */ 
				PListReal realEle = (elem as PListReal);
				writer.Write(Plist.FormatReal);
				// Stored as a 4-byte single, so reading it back yields a value at float precision.
				writer.Write((float)realEle.Value);
				break;
			case Plist.TypeData: /* format: dataBytesSize_itf + data */
				PListData dataEle = (elem as PListData);
				writer.Write(Plist.FormatData);
				writer.Write(dataEle.Value.Length);
				writer.Write(dataEle.Value);
				break;
			case Plist.TypeString: /* format: strBytesSize_itf + strBytes(ascii) */
			case Plist.TypeUTF8String:
				string strValue = (elem as PListString).Value;
				// Converting through Encoding.Convert to ASCII replaces each char outside ASCII
				// with '?', so both string kinds end up as ASCII text.
				if (elem.TypeCode == Plist.TypeUTF8String) // utf-8 encoding
				{
					byte[] utf8Bytes = System.Text.Encoding.UTF8.GetBytes(strValue);
					byte[] asciiBytes = System.Text.Encoding.Convert(System.Text.Encoding.UTF8,
																	 System.Text.Encoding.ASCII, utf8Bytes);
					strValue = System.Text.Encoding.ASCII.GetString(asciiBytes);
				}
				writer.Write(Plist.FormatString);
				byte[] strBytes = System.Text.Encoding.ASCII.GetBytes(strValue);
				// The length prefix counts bytes, and no terminator is written after them.
				writer.Write(strBytes.Length);
				writer.Write(strBytes);
				break;
			case Plist.TypeArray: /* format: count_itf + elems<IPListElement> */
				PListArray arrEle = (elem as PListArray);
				writer.Write(Plist.FormatArray);
				writer.Write(arrEle.Count);
				foreach (IPListElement ele in arrEle) {
					Plist.WriteElem(writer, ele);
				}
				break;
			case Plist.TypeDict: /* format: itemCount_itf + (keyLength_byte + key + itemElement<IPListElement>)... */
				// Copying into a SortedDictionary writes the items in key order under the default
				// string comparer, so the output does not depend on the dict's own enumeration
				// order.
				SortedDictionary<string, IPListElement> dictEleAlpha = new SortedDictionary<string, IPListElement>(elem as PListDict);
				writer.Write(Plist.FormatDict);
				writer.Write(dictEleAlpha.Count);
				foreach (var item in dictEleAlpha)
				{
					// The key's length goes in a single byte, followed by its chars in the
					// writer's encoding with no terminator; ReadElem reads keys back the same way.
					writer.Write((byte)item.Key.Length);
					writer.Write(item.Key.ToCharArray());
					Plist.WriteElem(writer, item.Value);
				}
				break;
			}
		}
#endregion

		/// <summary>
		/// Shrinks a positive size to the bytes left in a seekable stream, so a length prefix that
		/// is too large reads only what is there: 100 with 40 remaining gives 40. Zero, negative
		/// sizes and non-seekable streams pass through unchanged.
		/// </summary>
		private static int _clampToRemaining (BinaryReader reader, int size)
		{
			Stream stream = reader.BaseStream;
			if (size > 0 && stream.CanSeek) {
				long remaining = stream.Length - stream.Position;
				if (remaining < size) {
					size = (int)Math.Max(remaining, 0);
				}
			}
			return size;
		}

		/// <summary>
		/// Pushes each container that has children; attaches each finished element to the top
		/// container; and when a container's last child arrives, pops it and attaches it upward in
		/// turn. When an element completes with no container open, it is returned as the root.
		/// Example: marker 5, count 2, then two integers: the array is pushed, the first int leaves
		/// 1 remaining, the second leaves 0, and the array is popped and returned.
		/// </summary>
		private static IPListElement ReadElem (BinaryReader reader)
		{
			// containers being filled, with the number of children still to read
			// and the key under which each container is stored in its parent
			Stack<IPListElement> containers = new Stack<IPListElement>();
			Stack<int> remainingChildren = new Stack<int>();
			Stack<string> containerKeys = new Stack<string>();
			// Holds the key for the next child of the current dict; keys inside nested dicts
			// overwrite it, which is why containerKeys restores a container's own key when that
			// container completes.
			string key = null;
			while (true)
			{
				IPListElement ele = null;
				int childCount = 0;
				// An unknown marker leaves ele null with no children, so null is attached or
				// returned.
				byte type = reader.ReadByte();
				switch (type)
				{
				case Plist.FormatBoolean: /* format: bool_itf */
					bool boolValue = reader.ReadBoolean();
					ele = new PListBool(boolValue);
					break;
				case Plist.FormatInteger: /* format: int_itf */
					int intValue = reader.ReadInt32();
					ele = new PListInteger(intValue);
					break;
				case Plist.FormatReal: /* format: float_itf */ 
					float floatValue = reader.ReadSingle();
					ele = new PListReal(floatValue);
					break;
				case Plist.FormatData: /* format: dataBytesSize_itf + dataBytes*/
					int dataSize = Plist._clampToRemaining(reader, reader.ReadInt32());
					byte[] dataValue = reader.ReadBytes(dataSize);
					ele = new PListData(dataValue);
					break;
				case Plist.FormatString: /* format: strBytesSize_itf + strBytes(ascii) */
					int strBytesLen = Plist._clampToRemaining(reader, reader.ReadInt32());
					byte[] strBytes = reader.ReadBytes(strBytesLen);
					string strValue = System.Text.Encoding.ASCII.GetString(strBytes);
					ele = new PListString(strValue);
					break;
				case Plist.FormatArray: /* format: count_itf + elems<IPListElement> */
					childCount = reader.ReadInt32();
					ele = new PListArray();
					break;
				case Plist.FormatDict:/* format: itemCount_itf + (keyLength_byte + key + itemElement<IPListElement>)... */
					childCount = reader.ReadInt32();
					ele = new PListDict();
					break;
				}

				// Arrays and dicts with a count of zero or less are treated as finished at once,
				// so they come back empty.
				if (childCount > 0) {
					containers.Push(ele);
					remainingChildren.Push(childCount);
					containerKeys.Push(key);
				} else {
					// attach the finished element and every container it completes
					while (true)
					{
						if (containers.Count == 0) {
							return ele;
						}
						IPListElement parent = containers.Peek();
						if (parent is PListArray) {
							(parent as PListArray).Add(ele);
						} else {
							(parent as PListDict).Add(key, ele);
						}
						int left = remainingChildren.Pop() - 1;
						if (left > 0) {
							remainingChildren.Push(left);
							break;
						}
						ele = containers.Pop();
						key = containerKeys.Pop();
					}
				}

				// Reached only while a container is still open, so Peek has something to return;
				// each child of a dict is preceded by its key, stored as a length byte and that
				// many chars.
				if (containers.Peek() is PListDict) {
					byte keyLen = reader.ReadByte();
					key = new string(reader.ReadChars(keyLen));
				}
			}
		}
	}
}
