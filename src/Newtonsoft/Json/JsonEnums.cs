/*
 * Setting enums and a line-info interface for a JSON serializer.
 */
using System;

namespace Newtonsoft.Json
{
	public enum ConstructorHandling
	{
		Default = 0,
		AllowNonPublicDefaultConstructor = 1
	}

	/// <summary>
	/// IgnoreAndPopulate is 3, which is Ignore and Populate combined.
	/// </summary>
	[Flags]
	public enum DefaultValueHandling
	{
		Include = 0,
		Ignore = 1,
		Populate = 2,
		IgnoreAndPopulate = 3
	}

	public enum Formatting
	{
		None = 0,
		Indented = 1
	}

	public interface IJsonLineInfo
	{
		bool HasLineInfo();
		int LineNumber { get; }
		int LinePosition { get; }
	}

	public enum MemberSerialization
	{
		OptOut = 0,
		OptIn = 1
	}

	public enum MissingMemberHandling
	{
		Ignore = 0,
		Error = 1
	}

	public enum NullValueHandling
	{
		Include = 0,
		Ignore = 1
	}

	public enum ObjectCreationHandling
	{
		Auto = 0,
		Reuse = 1,
		Replace = 2
	}

	/// <summary>
	/// All is 3, which is Objects and Arrays combined.
	/// </summary>
	[Flags]
	public enum PreserveReferencesHandling
	{
		None = 0,
		Objects = 1,
		Arrays = 2,
		All = 3
	}

	public enum ReferenceLoopHandling
	{
		Error = 0,
		Ignore = 1,
		Serialize = 2
	}

	public enum Required
	{
		Default = 0,
		AllowNull = 1,
		Always = 2
	}

	/// <summary>
	/// All is 3, which is Objects and Arrays only. Auto (4) is a separate bit outside All, so All
	/// does not include Auto.
	/// </summary>
	[Flags]
	public enum TypeNameHandling
	{
		None = 0,
		Objects = 1,
		Arrays = 2,
		Auto = 4,
		All = 3
	}
}
