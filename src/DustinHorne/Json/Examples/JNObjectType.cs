/*
 * A single enum that tells a base-class object from a subclass one.
 */
namespace DustinHorne.Json.Examples
{
	public enum JNObjectType
	{
		BaseClass = 0,
		SubClass = 1
	}
}
